using System;
using System.Collections.Generic;
using System.IO;
using Compute;
using CTG_Signal_RDC;
using CTG_Tube_RDC;
using Xunit;

namespace EldaTec.Tests
{
    /// <summary>Compensation, custom signals and the memory limits of a tube.</summary>
    public class ComputeJobTests
    {
        /// <summary>
        /// Raw events as the acquisition hands them to a tube: one section with all signals of the
        /// tube, every value 1 except FL1-A and FL2-A.
        /// </summary>
        private static VListEventSection Events(ITube tube, float[] fl1, float[] fl2)
        {
            EventSection section = new EventSection(tube.TubeInfo.ListSignal.Count);
            section.Count = fl1.Length;
            for (int e = 0; e < fl1.Length; e++)
            {
                for (int s = 0; s < section.SignalCount; s++)
                {
                    section[e, s] = 1;
                }
                section[e, tube.FindSignalIndex("FL1-A")] = fl1[e];
                section[e, tube.FindSignalIndex("FL2-A")] = fl2[e];
            }
            return new VListEventSection { section };
        }

        /// <summary>A tube that was acquired up to count full sections gets a further acquisition appended.</summary>
        private static void AppendAfterFullSections(ITube tube, int count)
        {
            VListEventSection full = new VListEventSection();
            for (int i = 0; i < count; i++)
            {
                EventSection section = new EventSection(tube.TubeInfo.ListSignal.Count);
                section.Count = section.Capacity;
                full.Add(section);
            }
            tube.TubeInfo.ListEventSection = full;
            tube.BackupEventSectionOrigin();
        }

        private static float[] Values(ITube tube, string signal)
        {
            return tube.GetListSignalValue(tube.FindSignalIndex(signal))[0];
        }

        /// <summary>
        /// 20 % of the FL1 dye is seen in FL2: true (FL1, FL2) = (100, 50) and (200, 40) are measured
        /// as (100, 70) and (200, 80), and compensation gives the true values back.
        /// </summary>
        [Fact]
        public void CompensationRemovesSpilloverFromAddedEvents()
        {
            ITube tube = TestTubes.AddTube(TestTubes.Manager());
            tube.CompensationInfoArea.CompensationMatrix[0, 1] = 0.2f;
            tube.CompensationInfoArea.CalcCompensationData();
            tube.UseCompensation = true;

            Assert.True(tube.AddSignalValue(Events(tube, new float[] { 100, 200 }, new float[] { 70, 80 }), new VListEventSection()));

            Assert.Equal(2, tube.EventCount);
            Assert.Equal(new float[] { 100, 200 }, Values(tube, "FL1-A"));
            Assert.Equal(new[] { 50.0, 40.0 }, Array.ConvertAll(Values(tube, "FL2-A"), v => Math.Round(v, 3)));
            // Raw data stays as measured.
            Assert.Equal(80f, tube.TubeInfo.ListEventSection[0][1, tube.FindSignalIndex("FL2-A")]);

            // New matrices on a tube holding events recompensate them: identity gives the raw values.
            List<string> channels = new List<string> { "FL1", "FL2" };
            Assert.True(tube.CompensationSignalValue(new CompensationInfo(channels), new CompensationInfo(channels)));
            Assert.Equal(new float[] { 70, 80 }, Values(tube, "FL2-A"));
        }

        [Fact]
        public void ConvertCompensationSubtractsBackgroundAndLeavesOtherSignalsShared()
        {
            ITube tube = TestTubes.AddTube(TestTubes.Manager());
            tube.CompensationInfoArea.ArrayBackGroundValue = new float[] { 10, 20 };
            tube.CompensationInfoArea.ArrayAutoFluoRadio[0] = 0.5f;
            tube.CompensationInfoArea.ArrayAutoFluoRadio[1] = 1;
            VListEventSection raw = Events(tube, new float[] { 100 }, new float[] { 70 });
            int fsc = tube.FindSignalIndex("FSC-A");

            foreach (bool multiThread in new[] { false, true })
            {
                VListEventSection comp = new VListEventSection();
                Assert.True(CTG_CalcCompensation.ConvertCompensation(tube, raw, comp, multiThread));
                // Identity matrix: value - background x ratio.
                Assert.Equal(95f, comp[0][0, tube.FindSignalIndex("FL1-A")]);
                Assert.Equal(50f, comp[0][0, tube.FindSignalIndex("FL2-A")]);
                Assert.Equal(1f, comp[0][0, fsc]);
                Assert.Equal(100f, raw[0][0, tube.FindSignalIndex("FL1-A")]);
            }

            // Nothing to compute, and a tube whose data is not loaded is refused.
            Assert.True(CTG_CalcCompensation.ConvertCompensation(tube, new VListEventSection(), new VListEventSection(), false));
            tube.IsLoadData = false;
            Assert.False(CTG_CalcCompensation.ConvertCompensation(tube, raw, new VListEventSection(), false));
        }

        [Fact]
        public void CustomSignalCommandsComputeValuesOverTheTubeEvents()
        {
            ITubeManage manage = TestTubes.Manager();
            ITube tube = TestTubes.AddTube(manage);
            tube.AddSignalValue(Events(tube, new float[] { 6, 9 }, new float[] { 2, 3 }), new VListEventSection());

            ICommand_AddCustomSignal add = CommandFactory.CreateAddCustomSignal();
            add.TubeManage = manage;
            add.Tube = tube;
            add.SignalName = "Sum";
            add.Formula = "FL1-A+FL2-A";
            add.Do();
            Assert.Equal(new float[] { 8, 12 }, Values(tube, "Sum"));

            ICommand_ModifyCustomSignal modify = CommandFactory.CreateModifyCustomSignal();
            modify.TubeManage = manage;
            modify.Tube = tube;
            modify.SignalNameOld = "Sum";
            modify.SignalName = "Ratio";
            modify.Formula = "(FL1-A / FL2-A) * 10";
            modify.Do();
            Assert.Equal(-1, tube.FindSignalIndex("Sum"));
            Assert.Equal(new float[] { 30, 30 }, Values(tube, "Ratio"));

            ICommand_DeleteCustomSignal delete = CommandFactory.CreateDeleteCustomSignal();
            delete.TubeManage = manage;
            delete.Tube = tube;
            delete.SignalName = "Ratio";
            delete.Do();
            Assert.Empty(tube.TubeInfo.ListCustomSignal);
            Assert.Equal(tube.TubeInfo.ListSignal.Count, tube.TubeInfo.ListEventSection[0].SignalCount);
        }

        [Fact]
        public void SetCustomSignalAppliesTheListToTheCurrentTube()
        {
            ITubeManage manage = TestTubes.Manager();
            ITube tube = TestTubes.AddTube(manage);
            tube.AddSignalValue(Events(tube, new float[] { 6, 9 }, new float[] { 2, 3 }), new VListEventSection());

            ICommand_SetCustomSignal set = CommandFactory.CreateSetCustomSignal();
            set.TubeManage = manage;
            set.ListCustomSignal = new List<CustomSignalInfo> { new CustomSignalInfo("Diff", "(FL1-A - FL2-A)"), new CustomSignalInfo("Ratio", "(FL1-A / FL2-A)") };
            set.Do();
            Assert.Equal(new float[] { 4, 6 }, Values(tube, "Diff"));
            Assert.Equal(new float[] { 3, 3 }, Values(tube, "Ratio"));

            // A formula over a signal the tube lacks is reported and nothing changes.
            Dictionary<ITube, List<string>> blocked = null;
            set.ListCustomSignal = new List<CustomSignalInfo> { new CustomSignalInfo("Bad", "(FL9-A + FL2-A)") };
            set.ShowSetCustomSignal = (dic, empty) => blocked = dic;
            set.Do();
            Assert.Equal(new[] { "FL9-A" }, blocked[tube]);
            Assert.Equal(2, tube.TubeInfo.ListCustomSignal.Count);

            // An unreadable formula after a valid one is refused too: it keeps no signal of the other.
            blocked = null;
            set.ListCustomSignal = new List<CustomSignalInfo> { new CustomSignalInfo("Total", "(FL1-A + FL2-A)"), new CustomSignalInfo("Junk", "not a formula") };
            set.Do();
            Assert.True(blocked.ContainsKey(tube));
            Assert.Equal(new[] { "Diff", "Ratio" }, tube.TubeInfo.ListCustomSignal.ConvertAll(c => c.SignalName));
        }

        /// <summary>
        /// FSC and SSC count 2 signals each and FL1, FL2 4 each, plus 2: 14 signals x 10000 events x
        /// 4 bytes = 560000 bytes a section; 1 GiB holds 1917 sections.
        /// </summary>
        [Fact]
        public void UpperLimitCountsSectionsThatFitInTheMemoryBudget()
        {
            ITube tube = TestTubes.AddTube(TestTubes.Manager());
            Assert.Equal(1917, CTG_CalcTubeUpperLimit.CalcUpperLimitSectionCount(tube));
            Assert.Equal(19170000, CTG_CalcTubeUpperLimit.CalcUpperLimit(tube));

            tube.TubeInfo.Total = 19170000;
            Assert.True(CTG_CalcTubeUpperLimit.IsCanLoadTubeDataAtMemoryConfig(tube));
            tube.TubeInfo.Total = 19170001;
            Assert.False(CTG_CalcTubeUpperLimit.IsCanLoadTubeDataAtMemoryConfig(tube));

            // A loaded tube is sized by its events in whole sections: 2 events take one.
            tube.AddSignalValue(Events(tube, new float[] { 1, 2 }, new float[] { 1, 2 }), new VListEventSection());
            Assert.Equal(560000, CTG_CalcTubeUpperLimit.CalcTubeMemorySize(tube));

            // An appended acquisition after full sections that alone reach the limit adds nothing.
            AppendAfterFullSections(tube, 1917);
            Assert.False(tube.AddSignalValue(Events(tube, new float[] { 1 }, new float[] { 1 }), new VListEventSection()));

            // After 1900 full sections, 5000 events and then 10000 at a time stop at 1917 sections.
            ITube appended = TestTubes.AddTube(TestTubes.Manager());
            AppendAfterFullSections(appended, 1900);
            appended.AddSignalValue(Events(appended, new float[5000], new float[5000]), new VListEventSection());
            for (int i = 0; i < 20; i++)
            {
                appended.AddSignalValue(Events(appended, new float[10000], new float[10000]), new VListEventSection());
            }
            Assert.Equal(17, appended.TubeInfo.ListEventSection.Count);

            // An unused fluorescence channel is not counted: 10 signals, 2684 sections.
            tube.TubeInfo.CytometerInfo.ListChannels[3].UseFluorescence = false;
            Assert.Equal(2684, CTG_CalcTubeUpperLimit.CalcUpperLimitSectionCount(tube));
        }

        [Fact]
        public void ClearEventEmptiesTheTube()
        {
            string folder = Path.Combine(Path.GetTempPath(), "eldatec-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                ITubeManage manage = TestTubes.Manager();
                manage.TubeSavePath = folder;
                ITube tube = TestTubes.AddTube(manage);
                tube.AddSignalValue(Events(tube, new float[] { 1, 2 }, new float[] { 1, 2 }), new VListEventSection());
                tube.TubeInfo.Total = 2;

                ICommand_ClearEvent clear = CommandFactory.CreateClearEvent();
                clear.TubeManage = manage;
                clear.Tube = tube;
                clear.Do();

                Assert.Equal(0, tube.EventCount);
                Assert.True(tube.IsEmptyEvent);
                Assert.Empty(tube.ListEventSectionCompensation);
                Assert.Equal(0, tube.TubeInfo.Total);
            }
            finally
            {
                // The manager joins folder and file names with '\\': its files and its Backup folder
                // lie beside the folder.
                foreach (string file in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(folder) + "*"))
                {
                    File.Delete(file);
                }
                foreach (string dir in Directory.GetDirectories(Path.GetTempPath(), Path.GetFileName(folder) + "*"))
                {
                    Directory.Delete(dir, true);
                }
            }
        }
    }
}
