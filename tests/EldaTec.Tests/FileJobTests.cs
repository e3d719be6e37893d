/*
 * Tests saving, loading, exporting, importing, locking and deleting tube files. Each test instance
 * gets its own temporary folder, created in the constructor, used as the manager's save path and
 * deleted in Dispose. The helpers build on each other: AddNamed adds a named tube with a fresh
 * test cytometer and FL1/FL2 compensation info, TubeWithEvents adds three known events to it, Save
 * runs the save command, and SavedAndUnloaded saves a tube and then drops its events from memory
 * so tests can load them back from the file. Subject.AllowNotify is static and shared, so every
 * test that turns it off turns it back on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Compute;
using CTG_FCSConvert;
using Xunit;

namespace EldaTec.Tests
{
    /// <summary>Saving, loading, exporting, importing and locking tube files; the load and file managers.</summary>
    public class FileJobTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder; the "N"
        /// GUID format has no hyphens, which keeps the folder name usable as a search prefix in
        /// Dispose.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "eldatec-" + Guid.NewGuid().ToString("N"));

        public FileJobTests()
        {
            Directory.CreateDirectory(m_Folder);
        }

        public void Dispose()
        {
            // The manager joins its folder and file names with '\\', so its files lie beside the folder.
            foreach (string file in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(m_Folder) + "*"))
            {
                File.Delete(file);
            }
            // The prefix pattern also matches m_Folder itself, so it is deleted here with
            // everything in it; a folder a test has already deleted is simply not found.
            foreach (string folder in Directory.GetDirectories(Path.GetTempPath(), Path.GetFileName(m_Folder) + "*"))
            {
                Directory.Delete(folder, true);
            }
        }

        private ITubeManage Manager()
        {
            ITubeManage manage = TestTubes.Manager();
            // Tube files are written under this folder, so each test's files stay apart from the
            // other tests' files.
            manage.TubeSavePath = m_Folder;
            // The program decides, by memory, whether a tube may load.
            manage.AllowLoadTubeCallback = tube => true;
            return manage;
        }

        private static void Save(ITubeManage manage, ITube tube)
        {
            ICommand_SaveTube save = CommandFactory.CreateSaveTube();
            save.TubeManage = manage;
            save.Tube = tube;
            save.Do();
        }

        private static ITube SavedAndUnloaded(ITubeManage manage, string name)
        {
            ITube tube = TubeWithEvents(manage, name);
            Save(manage, tube);
            manage.UnloadTubeData(tube);
            return tube;
        }

        /// <summary>
        /// The export is given the tube's TubeInfo, not the tube itself. The path is returned even
        /// if nothing was written, and an IOException from Do reaches the caller, which the
        /// unloaded-tube test relies on.
        /// </summary>
        private string Export(ITubeManage manage, ITube tube, string name, string version = CMN_FCS.FCSKeyWords.FCS3_0)
        {
            string file = Path.Combine(m_Folder, name);
            ICommand_ExportFCS export = CommandFactory.CreateExportFCS();
            export.TubeManage = manage;
            export.Tube = tube.TubeInfo;
            export.FCSFilePath = file;
            export.FCSConvertConfig = new FCSConvertConfig { Version = version };
            export.Do();
            return file;
        }

        /// <summary>
        /// A tube added by name: a tube file is named after its tube, and the manager's generated
        /// default name holds characters no file name may.
        /// </summary>
        private static ITube AddNamed(ITubeManage manage, string name)
        {
            ICommand_AddTube_Name add = CommandFactory.CreateAddTube_Name();
            add.TubeManage = manage;
            add.TubeName = name;
            // Every tube gets its own new cytometer and its own area and height compensation info,
            // so a change to one tube does not reach another.
            add.CytometerInfo = TestTubes.Cytometer();
            add.CompensationInfoArea = new CTG_Tube_RDC.CompensationInfo(new List<string> { "FL1", "FL2" });
            add.CompensationInfoHeight = new CTG_Tube_RDC.CompensationInfo(new List<string> { "FL1", "FL2" });
            add.Do();
            return manage.Current;
        }

        /// <summary>A tube with three events; event e of signal s has the value 10 * e + s + 1.</summary>
        private static ITube TubeWithEvents(ITubeManage manage, string name)
        {
            ITube tube = AddNamed(manage, name);
            AddEvents(tube);
            return tube;
        }

        private static void AddEvents(ITube tube)
        {
            int signals = tube.TubeInfo.ListSignal.Count;
            EventSection section = new EventSection(signals);
            section.Count = 3;
            for (int e = 0; e < 3; e++)
            {
                for (int s = 0; s < signals; s++)
                {
                    // With this formula, event 2 of signal 0 is 21 and event 1 of signal 1 is 12,
                    // the values the load and export checks look for.
                    section[e, s] = 10 * e + s + 1;
                }
            }
            VListEventSection add = new VListEventSection();
            add.Add(section);
            // The second, empty list means no other sections are given with these events; the add
            // has to be accepted for the later checks to mean anything.
            Assert.True(tube.AddSignalValue(add, new VListEventSection()));
        }

        [Fact]
        public void ExportedFcsImportsIntoAnotherTubeWithTheSameChannelsAndEvents()
        {
            ITubeManage manage = Manager();
            ITube source = TubeWithEvents(manage, "Source");
            string file = Export(manage, source, "export.fcs");
            Assert.True(File.Exists(file));

            ITube target = AddNamed(manage, "Target");
            ICommand_ImportFCSToTube import = CommandFactory.CreateImportFCSToTube();
            import.TubeManage = manage;
            import.TubeTarget = target;
            import.FCSPath = file;
            import.Do();

            Assert.True(target.TubeInfo.IsFCSImport);
            Assert.Equal(source.TubeInfo.ListSignal.ConvertAll(s => s.SignalName), target.TubeInfo.ListSignal.ConvertAll(s => s.SignalName));
            Assert.Equal(3, target.TubeInfo.EventCount);
            EventSection read = target.TubeInfo.ListEventSection[0];
            // Event 2 of signal 0: 10 x 2 + 0 + 1 = 21.
            Assert.Equal(21f, read[2, 0]);
            // For the last signal, index n - 1, event 1 holds 10 x 1 + (n - 1) + 1 = 10 + n, which
            // checks that no signal was lost or shifted at the end.
            Assert.Equal(10f * 1 + source.TubeInfo.ListSignal.Count, read[1, source.TubeInfo.ListSignal.Count - 1]);
        }

        [Fact]
        public void ImportOfAnotherProgramsFcsFileFindsEachChannelByItsName()
        {
            ITubeManage manage = Manager();
            ITube target = AddNamed(manage, "Target");
            List<string> names = target.TubeInfo.ListSignal.ConvertAll(s => s.SignalName);
            // Event e of parameter p has the value 100 * p + e.
            float[] data = new float[6 * names.Count];
            for (int i = 0; i < data.Length; i++)
            {
                // The data is laid out event by event: element i is parameter i % n of event i /
                // n, so with n signals the 6 x n values make 6 events.
                data[i] = 100 * (i % names.Count) + i / names.Count;
            }
            CMN_FCS.FCS fcs = new CMN_FCS.FCS();
            fcs.SetData(data, names.Count);
            for (int p = 0; p < names.Count; p++)
            {
                // FCS parameter numbers start at 1, so parameter p + 1 is named after signal p.
                fcs.SetParameterName(p + 1, names[p]);
            }
            string file = Path.Combine(m_Folder, "other.fcs");
            fcs.WriteFcs(file);

            ICommand_ImportFCSToTube import = CommandFactory.CreateImportFCSToTube();
            import.TubeManage = manage;
            import.TubeTarget = target;
            import.FCSPath = file;
            import.Do();

            Assert.Equal(6, target.TubeInfo.EventCount);
            EventSection read = target.TubeInfo.ListEventSection[0];
            for (int p = 0; p < names.Count; p++)
            {
                // Each value is looked up through the signal's name, so the check holds only if
                // the import matched parameters to signals by name; event 5 of parameter p is 100
                // x p + 5.
                Assert.Equal(100f * p + 5, read[5, target.FindSignalIndex(names[p])]);
            }
        }

        [Fact]
        public void SaveThatCannotBeWrittenIsReportedAndLeavesTheTubeUnsaved()
        {
            ITubeManage manage = Manager();
            // A 300-character tube name gives a file name longer than file systems commonly allow,
            // so writing the tube's file fails.
            ITube tube = TubeWithEvents(manage, new string('x', 300));
            manage.ListTubeSaveError.Clear();
            Save(manage, tube);
            Assert.False(tube.IsSaved);
            Assert.Single(manage.ListTubeSaveError);

            manage.ListTubeSaveError.Clear();
            // Serializing the manager also tries to write the unsaved tube, and the test expects
            // exactly one more recorded error and no change to IsSaved.
            manage.Serialize(new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter(), new MemoryStream());
            Assert.False(tube.IsSaved);
            Assert.Single(manage.ListTubeSaveError);
        }

        [Fact]
        public void ExportOfSomeSignalsDropsTheCustomSignalsOverTheOthers()
        {
            ITubeManage manage = Manager();
            ITube tube = TubeWithEvents(manage, "Source");
            tube.UseCompensation = true;
            // The custom signal uses FL2-A, which the partial export below leaves out.
            TestTubes.AddCustomSignal(manage, tube, "Ratio", "FL1-A/FL2-A");

            List<CTG_Signal_RDC.SignalInfo> signals = tube.TubeInfo.ListSignal.FindAll(s => s.SignalName == "FSC-A" || s.SignalName == "FL1-A");
            VListInt indexes = new VListInt();
            // The indexes are those of the chosen signals within the tube, in the same order as
            // the list of signals.
            indexes.AddRange(signals.ConvertAll(s => tube.FindSignalIndex(s)));
            // The export lets notifications through for its own message only: a batch export runs with them off.
            CMN_Patterns.Observer.Subject.AllowNotify = false;
            manage.ExportTubeToFCSFile(tube, m_Folder, new CMN_FCS.FCS(), signals, indexes, null, new FCSConvertConfig { Version = CMN_FCS.FCSKeyWords.FCS3_0, ExportToOther = true }, true);
            CMN_Patterns.Observer.Subject.AllowNotify = true;

            CTG_Tube_RDC.TubeInfo read = tube.LoadTubeInfo(m_Folder + "\\" + tube.GetTubeFileName(false));
            // Only FSC-A and FL1-A are written, and Ratio is dropped because one of its inputs,
            // FL2-A, is missing from the file.
            Assert.Equal(2, read.ListSignal.Count);
            Assert.Empty(read.ListCustomSignal);
            // Compensated for other programs, FSC-A keeps its values: event 2 of signal 0 is 21.
            CMN_FCS.FCS fcs = new CMN_FCS.FCS();
            Assert.Equal(0, fcs.ReadFCS(m_Folder + "\\" + tube.GetTubeFileName(false)));
            CTG_FCSConvert_Factory.CreateFCSConvert().ConvertFcsToTube(fcs, read);
            // Event 2 of FSC-A, signal 0, is 10 x 2 + 0 + 1 = 21, the value it had before export.
            Assert.Equal(21f, read.ListEventSection[0][2, 0]);

            // A tube without events is refused, and the load manager may release it again.
            ITube empty = AddNamed(manage, "Empty");
            manage.ListTubeSaveError.Clear();
            CMN_Patterns.Observer.Subject.AllowNotify = false;
            manage.ExportTubeToFCSFile(empty, m_Folder, new CMN_FCS.FCS(), signals, indexes, null, new FCSConvertConfig { Version = CMN_FCS.FCSKeyWords.FCS3_0 }, true);
            CMN_Patterns.Observer.Subject.AllowNotify = true;
            // The empty tube is expected to give exactly one save error, and the load manager must
            // no longer hold it as the tube being exported.
            Assert.Single(manage.ListTubeSaveError);
            Assert.Null(manage.TubeLoadManage.TubeExporting);
        }

        [Fact]
        public void ExportOfAnUnloadedTubeThatCannotBeWrittenLeavesNotificationsOn()
        {
            ITubeManage manage = Manager();
            ITube tube = SavedAndUnloaded(manage, "Tube A");
            // The subfolder "missing" does not exist, so writing fails and the IOException comes
            // out of the export command.
            Assert.ThrowsAny<IOException>(() => Export(manage, tube, Path.Combine("missing", "x.fcs")));
            Assert.True(CMN_Patterns.Observer.Subject.AllowNotify);
        }

        [Fact]
        public void SaveOfAChangedTubeWhoseFolderIsGoneReportsItAndReturns()
        {
            ITubeManage manage = Manager();
            ITube tube = TubeWithEvents(manage, "Tube A");
            Save(manage, tube);
            // The tube's text is not in memory and the save folder was removed.
            tube.IsLoadText = false;
            manage.SetTubeTextChangedFlag(tube);
            Directory.Delete(m_Folder, true);
            manage.ListTubeSaveError.Clear();

            // The save runs on a worker thread with a 30-second limit, so if Serialize never
            // returns, the test fails instead of hanging.
            System.Threading.Tasks.Task save = System.Threading.Tasks.Task.Run(() => manage.Serialize(new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter(), new MemoryStream()));
            Assert.True(save.Wait(TimeSpan.FromSeconds(30)));
            // The missing folder must give exactly one recorded error.
            Assert.Single(manage.ListTubeSaveError);
        }

        [Fact]
        public void ExportAsFcs2WritesAnFcs2File()
        {
            ITubeManage manage = Manager();
            string file = Export(manage, TubeWithEvents(manage, "Source"), "old.fcs", CMN_FCS.FCSKeyWords.FCS2_0);
            CMN_FCS.FCS read = new CMN_FCS.FCS();
            // ReadFCS returns 0 when the file was read, as these tests expect.
            Assert.Equal(0, read.ReadFCS(file));
            Assert.Equal(CMN_FCS.FCSKeyWords.FCS2_0, read.Version);
            Assert.Equal(3, read.EventCount);
        }

        [Fact]
        public void ImportOfATextFileOrACutFcsFileReportsItsErrorAndKeepsTheTube()
        {
            ITubeManage manage = Manager();
            ITube target = TestTubes.AddTube(manage);
            string file = Path.Combine(m_Folder, "notes.fcs");
            // A plain text file with an .fcs name is not a valid FCS file.
            File.WriteAllText(file, "not a flow cytometry file");
            Heard heard = new Heard();
            manage.Attach(heard);

            ICommand_ImportFCSToTube import = CommandFactory.CreateImportFCSToTube();
            import.TubeManage = manage;
            import.TubeTarget = target;
            import.FCSPath = file;
            import.Do();

            // Heard stores each message's payload; for an import, the payload is the list of error
            // strings.
            List<string> errors = (List<string>)heard.Of(CMN_Patterns.Observer.EnumSubjectMessage.FCSImportCompleted);
            Assert.Single(errors);
            Assert.Equal(EldaTec.Properties.Resources.STRING_FCSFILE_NOVALIDFILE, errors[0]);
            // A failed import must leave the target tube not marked as imported.
            Assert.False(target.TubeInfo.IsFCSImport);

            // An exported file cut short is an FCS file with damaged data.
            file = Export(manage, TubeWithEvents(manage, "Source"), "cut.fcs");
            byte[] bytes = File.ReadAllBytes(file);
            // The range copies all bytes but the last 16, so the header still reads but the data
            // is short.
            File.WriteAllBytes(file, bytes[..(bytes.Length - 16)]);
            // Earlier messages are cleared so only this second import's errors are checked.
            heard.All.Clear();
            import = CommandFactory.CreateImportFCSToTube();
            import.TubeManage = manage;
            import.TubeTarget = target;
            import.FCSPath = file;
            import.Do();
            errors = (List<string>)heard.Of(CMN_Patterns.Observer.EnumSubjectMessage.FCSImportCompleted);
            Assert.Equal(EldaTec.Properties.Resources.OPEN_FCS_FILE_DATAERROR, Assert.Single(errors));
            Assert.False(target.TubeInfo.IsFCSImport);
        }

        [Fact]
        public void SavedTubeUnloadsAndLoadsItsEventsBackFromItsFile()
        {
            ITubeManage manage = Manager();
            ITube tube = TubeWithEvents(manage, "Tube A");
            // Tube B is added last and is the current tube, which lets the select-and-undo check
            // below see a real change.
            AddNamed(manage, "Tube B");
            Save(manage, tube);
            Assert.True(tube.IsHaveFile);

            manage.UnloadTubeData(tube);
            Assert.False(tube.IsLoadData);

            ICommand_LoadAndUnloadTube load = CommandFactory.CreateLoadAndUnloadTube();
            load.TubeManage = manage;
            // No tube may be released here, so loading Tube A cannot free room by unloading
            // another tube.
            load.CanUnloadedTubes = new List<ITube>();
            load.RequiredLoadedTubes = new List<ITube> { tube };
            load.Do();
            Assert.True(tube.IsLoadData);
            Assert.Equal(3, tube.TubeInfo.EventCount);
            // Event 1 of signal 1 is 10 x 1 + 1 + 1 = 12, read back from the file.
            Assert.Equal(12f, tube.TubeInfo.ListEventSection[0][1, 1]);

            ICommand_LoadTube select = CommandFactory.CreateLoadTube();
            select.TubeManage = manage;
            select.Tube = tube;
            select.IsNeedLoadTube = true;
            // Before selecting, Tube B is current; Undo is expected to make it current again.
            ITube before = manage.Current;
            select.Do();
            Assert.Same(tube, manage.Current);
            select.Undo();
            Assert.Same(before, manage.Current);
        }

        [Fact]
        public void LoadListTubeLoadsEveryUnloadedTube()
        {
            ITubeManage manage = Manager();
            ITube first = SavedAndUnloaded(manage, "Tube A");
            ITube second = SavedAndUnloaded(manage, "Tube B");

            ICommand_LoadListTube load = CommandFactory.CreateLoadListTube();
            load.TubeManage = manage;
            load.ListTube = new List<ITube> { first, second };
            load.Do();
            Assert.True(first.IsLoadData && second.IsLoadData);
            Assert.Equal(3, second.TubeInfo.EventCount);
        }

        [Fact]
        public void SwitchFcsFileSwapsTheTubeFileWithTheChosenOne()
        {
            ITubeManage manage = Manager();
            // other.fcs holds Tube A's three events, while Tube B is saved with none.
            string other = Export(manage, TubeWithEvents(manage, "Tube A"), "other.fcs");
            ITube tube = AddNamed(manage, "Tube B");
            Save(manage, tube);

            ICommand_SwitchFCSFile swap = CommandFactory.CreateSwitchFCSFile();
            swap.TubeManage = manage;
            swap.Tube = tube;
            swap.TubeInfo = tube.LoadTubeInfo(other);
            swap.FileName = other;
            swap.Do();

            Assert.Equal(3, tube.TubeInfo.Total);
            // The two files have traded places: Tube B now has other.fcs's three events, and
            // other.fcs now holds Tube B's empty data.
            Assert.Equal(0, tube.LoadTubeInfo(other).Total);
        }

        [Fact]
        public void SavedTubeListLoadsBackWithEventsGainsAndCustomSignals()
        {
            ITubeManage manage = Manager();
            ITube tube = TubeWithEvents(manage, "Tube A");
            // No tube is given, so the gain goes to the current tube, Tube A, and is expected to
            // reach its area compensation info.
            ICommand_SetGain gain = CommandFactory.CreateSetGain();
            gain.TubeManage = manage;
            gain.ChannelName = "FL1";
            gain.GainAfter = 250;
            gain.Do();
            TestTubes.AddCustomSignal(manage, tube, "Ratio", "FL1-A/FL2-A");
            string listFile = Path.Combine(m_Folder, "tubes.lst");
            using (FileStream stream = File.Create(listFile))
            {
                manage.Serialize(new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter(), stream);
            }

            // A second manager with the same save folder reads the list, so the tube's events come
            // back from the files in that folder.
            ITubeManage loaded = Manager();
            using (FileStream stream = File.OpenRead(listFile))
            {
                loaded.Deserialize(new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter(), stream);
            }
            ITube back = loaded.Current;
            Assert.Equal("Tube A", back.Name);
            Assert.Equal(250, back.CompensationInfoArea.FindGain("FL1"));
            Assert.Equal("Ratio", Assert.Single(back.TubeInfo.ListCustomSignal).SignalName);
            // Total 3 shows that the event count came back along with the tube's settings.
            Assert.Equal(3, back.TubeInfo.Total);
        }

        [Fact]
        public void LoadManagerReleasesALoadedTubeToMakeRoomAndRefusesATubeOverTheLimit()
        {
            ITubeManage manage = Manager();
            ITube first = SavedAndUnloaded(manage, "Tube A");
            ITube second = SavedAndUnloaded(manage, "Tube B");

            ITubeLoadManage load = manage.TubeLoadManage;
            long size = CTG_CalcTubeUpperLimit.CalcTubeMemorySize(first);
            // The limit equals the size of one tube, so two tubes never fit at once.
            load.LimitMemorySize = size;
            load.UsedMemorySize = 0;
            load.UnloadUsedTube = true;
            // Releasing a tube means unloading its events through the manager.
            load.ReleaseTube = tube => manage.UnloadTubeData(tube);
            manage.AllowLoadTubeCallback = load.AllowLoadTube;

            Assert.True(manage.LoadTubeData(first));
            Assert.Equal(size, load.UsedMemorySize);
            Assert.True(manage.LoadTubeData(second));
            // Loading the second tube needs the room the first one uses, so with UnloadUsedTube
            // set the first tube is released and only the second stays loaded.
            Assert.False(first.IsLoadData);
            Assert.Equal(new List<ITube> { second }, load.GetLoadedTube());

            load.LimitMemorySize = size - 1;
            // A tube bigger than the whole limit is refused even when nothing else is loaded.
            Assert.False(load.AllowLoadTube(first));
        }

        [Fact]
        public void FileManagerTellsAChangedTubeAndDeletesTheFileOfADeletedOne()
        {
            ITubeManage manage = Manager();
            ITube tube = TubeWithEvents(manage, "Tube A");
            Save(manage, tube);
            ITubeFileManage files = EldaTec_Factory.CreateTubeFileManage();
            files.RecordTubeTimeStamp(tube);
            // Right after the time stamp is recorded, the saved tube does not need saving.
            Assert.False(files.IsNeedSave(tube));

            AddEvents(tube);
            // Adding events after the time stamp makes the tube need saving again.
            Assert.True(files.IsNeedSave(tube));

            string file = m_Folder + "\\" + tube.GetTubeSummaryFileName();
            Assert.True(File.Exists(file));
            // Saved tube files stay locked, as the rename test shows, so they are unlocked first
            // to let the file manager delete them.
            manage.UnlockAllTubeFiles();
            files.DeleteTube(tube);
            files.DeleteTubeFile(m_Folder);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void LockedTubeFileRefusesAWriterUntilUnlocked()
        {
            string file = Path.Combine(m_Folder, "locked.fcs");
            File.WriteAllText(file, "data");
            // A bare tube from the factory is enough, since only its file handle is used here.
            ITube tube = EldaTec_Factory.CreateTube();

            CTG_LockTube.LockTubeFile(tube, file);
            Assert.False(tube.HandleValue.IsInvalid);
            // While the lock is held, opening the file with FileShare.None fails.
            Assert.Throws<IOException>(() => new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose());

            CTG_LockTube.UnlockTubeFile(tube);
            new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();

            // A lock tried before the file exists holds nothing, and a later one locks it.
            string later = Path.Combine(m_Folder, "later.fcs");
            // The file does not exist yet, so this call locks nothing, and the file can still be
            // created on the next line.
            CTG_LockTube.LockTubeFile(tube, later);
            File.WriteAllText(later, "data");
            CTG_LockTube.LockTubeFile(tube, later);
            Assert.Throws<IOException>(() => new FileStream(later, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose());
        }

        [Fact]
        public void RenamedTubeKeepsItsFileLockedUnderTheNewName()
        {
            ITubeManage manage = Manager();
            ITube tube = TubeWithEvents(manage, "Tube A");
            Save(manage, tube);

            ICommand_ModifyTubeName rename = CommandFactory.CreateModifyTubeName();
            rename.TubeManage = manage;
            rename.Tube = tube;
            rename.TubeName = "Tube B";
            rename.Do();

            // The manager joins folder and file name with a backslash; after the rename, the file
            // carries the new tube name.
            string file = m_Folder + "\\Tube B.fcs";
            Assert.True(File.Exists(file));
            // The renamed file is still locked, so opening it with FileShare.None fails.
            Assert.Throws<IOException>(() => new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose());
        }
    }
}
