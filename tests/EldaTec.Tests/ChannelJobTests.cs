/*
 * Tests for the channel, label, width, delay, threshold, gain, apply-to-tubes and reconstruct
 * commands. Each test builds a manager and tubes through TestTubes, gets a command from
 * CommandFactory, sets its properties, calls Do, and then checks the tubes' channels, signals,
 * compensation info or flags. Channel reads a channel from a tube's own cytometer info, so a
 * change made through it changes only that tube. Setting builds the one-entry dictionary the
 * set-channel commands take. Where a test needs to see messages, a Heard observer is attached to
 * the manager before the command runs.
 */
using System.Collections.Generic;
using CMN_Patterns.Observer;
using Compute;
using CTG_Cytometer_RDC;
using CTG_Signal_RDC;
using CTG_Tube_RDC;
using Xunit;

namespace EldaTec.Tests
{
    /// <summary>Channel, label, width, delay, threshold, gain, apply and reconstruct commands.</summary>
    public class ChannelJobTests
    {
        /// <summary>
        /// Looks the channel up by name in the given tube's cytometer info, not in a shared
        /// cytometer, so tests can set up or check one tube at a time.
        /// </summary>
        private static CytometerChannel Channel(ITube tube, string name)
        {
            return tube.TubeInfo.CytometerInfo.FindChannel(name);
        }

        /// <summary>
        /// The value list holds the channel name, the label and the use-fluorescence flag in that
        /// order, which is how these tests pass a channel setting to the commands.
        /// </summary>
        private static Dictionary<EnumChannelDefine, List<object>> Setting(EnumChannelDefine id, string name, string label, bool use)
        {
            return new Dictionary<EnumChannelDefine, List<object>> { { id, new List<object> { name, label, use } } };
        }

        [Fact]
        public void SetChannelReachesEveryEmptyTube_SetChannelLabelOnlyTheCurrentOne()
        {
            ITubeManage manage = TestTubes.Manager();
            ITube first = TestTubes.AddTube(manage);
            // The second tube is added last and is the manager's current tube from here on; the
            // label command further down relies on that.
            ITube second = TestTubes.AddTube(manage);

            ICommand_SetChannel channel = CommandFactory.CreateSetChannel();
            channel.TubeManage = manage;
            // Neither tube holds events yet, and with ApplyToAll set the test expects both of them
            // to take the FITC label and to stop using FL1 as fluorescence.
            channel.ApplyToAll = true;
            channel.DictFluorescent = Setting(EnumChannelDefine.CHANNEL_FL1, "FL1", "FITC", false);
            channel.Do();
            foreach (ITube tube in new[] { first, second })
            {
                Assert.Equal("FITC", Channel(tube, "FL1").Label);
                Assert.False(Channel(tube, "FL1").UseFluorescence);
            }

            // No tube is given to this command, so it works on the current tube: only the second
            // tube is expected to get PE, and the first keeps its FL2 label.
            ICommand_SetChannelLabel label = CommandFactory.CreateSetChannelLabel();
            label.TubeManage = manage;
            label.DictFluorescent = Setting(EnumChannelDefine.CHANNEL_FL2, "FL2", "PE", true);
            label.Do();
            Assert.Equal("PE", Channel(second, "FL2").Label);
            Assert.NotEqual("PE", Channel(first, "FL2").Label);
            // The label change is also expected to mark the current tube's text as changed.
            Assert.True(second.IsTextChanged);
        }

        [Fact]
        public void ChangeChannelNameRenamesTheSignalsOfTheCurrentTubeAndTheCytometer()
        {
            ITubeManage manage = TestTubes.Manager();
            ITube tube = TestTubes.AddTube(manage);
            // A separate cytometer info stands for the system settings; the rename is expected to
            // reach both it and the current tube's signals.
            CytometerInfo system = TestTubes.Cytometer();

            ICommand_ChangeChannelName rename = CommandFactory.CreateChangeChannelName();
            rename.TubeManage = manage;
            rename.CytometerInfo = system;
            rename.DictFluorescent = new Dictionary<EnumChannelDefine, string> { { EnumChannelDefine.CHANNEL_FL1, "Green" } };
            rename.Do();

            // Every signal that belongs to FL1, whichever kind it is, must carry the new channel
            // name.
            Assert.All(tube.TubeInfo.ListSignal.FindAll(s => s.ChannelID == EnumChannelDefine.CHANNEL_FL1), s => Assert.Equal("Green", s.ChannelName));
            Assert.Equal("Green", system.ListChannels.Find(c => c.Channel.ChannelID == EnumChannelDefine.CHANNEL_FL1).Channel.ChannelName);
        }

        [Fact]
        public void WidthChannelDelayAndThresholdCommandsChangeAndTellTheTube()
        {
            ITubeManage manage = TestTubes.Manager();
            ITube tube = TestTubes.AddTube(manage);
            Heard heard = new Heard();
            // Heard records what the manager sends, so the checks below can see messages from
            // commands that do not return anything.
            manage.Attach(heard);

            ICommand_ModifyWidthChannel width = CommandFactory.CreateModifyWidthChannel();
            width.TubeManage = manage;
            width.Tube = tube;
            width.WidthChannelName = "SSC";
            width.Do();
            Assert.Equal("SSC", tube.TubeInfo.CytometerInfo.WidthChannelName);
            Assert.True(heard.Has(EnumSubjectMessage.CytometerInfoChanged));

            ICommand_ChangeChannelDelay delay = CommandFactory.CreateChangeChannelDelay();
            delay.TubeManage = manage;
            // With no tube set, the delay command is still expected to send the tube-level
            // channel-delay message, and the manager passes it on to its observers.
            delay.Do();
            Assert.True(heard.Has(Tube_NotifyType.TUBE_CHANNELDELAY_CHANGED));

            // The flag is cleared first so that the check after the threshold command shows the
            // command itself set it.
            tube.IsTextChanged = false;
            ICommand_SetThreshold threshold = CommandFactory.CreateSetThreshold();
            threshold.TubeManage = manage;
            threshold.Do();
            Assert.True(tube.IsTextChanged);
        }

        [Fact]
        public void SetGainsPutsTheChannelGainsIntoTheCompensation_BatchChangeSetsTheSystemGains()
        {
            ITubeManage manage = TestTubes.Manager();
            ITube tube = TestTubes.AddTube(manage);
            // The gain is set on the tube's channel only; SetGains is expected to copy it into
            // both the area and the height compensation info.
            Channel(tube, "FL2").Gain = 320;

            ICommand_SetGains gains = CommandFactory.CreateSetGains();
            gains.TubeManage = manage;
            gains.Tube = tube;
            gains.Do();
            Assert.Equal(320, tube.CompensationInfoArea.FindGain("FL2"));
            Assert.Equal(320, tube.CompensationInfoHeight.FindGain("FL2"));

            CytometerInfo system = TestTubes.Cytometer();
            // A parameter relation is set first so the test can show that the batch gain change
            // clears it.
            tube.ParameterRelation = "Tube B";
            ICommand_BatchChangeTubeGains batch = CommandFactory.CreateBatchChangeTubeGains();
            batch.Tube = tube;
            batch.CytometerInfo_System = system;
            // Gains are keyed by channel name, and the new value is expected to land in the system
            // cytometer rather than in the tube.
            batch.DicChannelGainMap = new Dictionary<string, int> { { "FL1", 410 } };
            batch.Do();
            Assert.Equal(410, system.ListChannels.Find(c => c.Channel.ChannelName == "FL1").Gain);
            Assert.False(tube.HaveParameterRelation);
        }

        [Fact]
        public void ApplyChannelAndLabelSettingsCopyTheSourceChannelsToTheTargets()
        {
            ITubeManage manage = TestTubes.Manager();
            ITube source = TestTubes.AddTube(manage);
            ITube target = TestTubes.AddTube(manage);
            Channel(source, "FL1").Label = "CD4";
            // The source tube now differs from a new tube in two ways: a label on FL1 and FL2 no
            // longer used as fluorescence.
            Channel(source, "FL2").UseFluorescence = false;

            ICommand_ApplyLabelSettingToTubes labels = CommandFactory.CreateApplyLabelSettingToTubes();
            labels.TubeManage = manage;
            labels.TubeSource = source;
            labels.ListTargetTubes = new List<ITube> { target };
            labels.Do();
            Assert.Equal("CD4", Channel(target, "FL1").Label);
            // The label command copies labels only, so the target's FL2 keeps using fluorescence.
            Assert.True(Channel(target, "FL2").UseFluorescence);

            // A tube added after the cytometer's FL1 was renamed: the settings reach its FL1, with the source's name.
            ICommand_AddTube add = CommandFactory.CreateAddTube();
            TestTubes.Prepare(add, manage);
            // Channel index 2 is FL1 in the test cytometer, whose channel order is FSC, SSC, FL1,
            // FL2.
            add.CytometerInfo.ListChannels[2].Channel.ChannelName = "Green";
            // The cytometer's signal list is rebuilt after the rename, before the tube is built
            // from this cytometer.
            add.CytometerInfo.UpdateListSignal();
            add.Do();
            ITube renamed = manage.Current;

            ICommand_ApplyChannelSettingToTubes channels = CommandFactory.CreateApplyChannelSettingToTubes();
            channels.TubeManage = manage;
            channels.TubeSource = source;
            channels.ListTargetTubes = new List<ITube> { target, renamed };
            channels.Do();
            Assert.False(Channel(target, "FL2").UseFluorescence);
            // The renamed tube is found by the name FL1 again, so the channel settings gave it
            // back the source's channel name along with its use flag and label.
            Assert.True(Channel(renamed, "FL1").UseFluorescence);
            Assert.Equal("CD4", Channel(renamed, "FL1").Label);
        }

        [Fact]
        public void ApplyStoppingRulesParametersAndCustomSignalsToOtherTubes()
        {
            ITubeManage manage = TestTubes.Manager();
            ITube source = TestTubes.AddTube(manage);
            ITube target = TestTubes.AddTube(manage);
            source.RecordCriteriaEventCount = 5000;
            source.UseRecordCriteriaEventCount = true;
            Channel(source, "FL1").Gain = 275;
            // Stopping rule, FL1 gain and width channel are set on the source so each apply
            // command below can be checked on its own part.
            source.TubeInfo.CytometerInfo.WidthChannelName = "SSC";

            ICommand_ApplyStoppingRulesTo rules = CommandFactory.CreateApplyStoppingRulesTo();
            rules.TubeManage = manage;
            rules.TubeFrom = source;
            rules.ListTubeTo = new List<ITube> { target };
            rules.Do();
            Assert.Equal(5000, target.RecordCriteriaEventCount);
            Assert.True(target.UseRecordCriteriaEventCount);

            ICommand_ApplyTubeParamTo param = CommandFactory.CreateApplyTubeParamTo();
            param.TubeManage = manage;
            param.Tube = source;
            param.ApplyTubeList = new List<ITube> { target };
            // Applying tube parameters is expected to copy the FL1 gain into the target's channel
            // and its area compensation, together with the width channel.
            param.Do();
            Assert.Equal(275, Channel(target, "FL1").Gain);
            Assert.Equal(275, target.CompensationInfoArea.FindGain("FL1"));
            Assert.Equal("SSC", target.TubeInfo.CytometerInfo.WidthChannelName);
            // Notifications must be switched back on once the command is done, since later code
            // depends on them.
            Assert.True(Subject.AllowNotify);

            source.TubeInfo.ListCustomSignal.Add(new CustomSignalInfo("Sum", "FL1-A+FL2-A"));
            ICommand_ApplyTubeCustomizedParametersTo custom = CommandFactory.CreateApplyTubeCustomizedParametersToCommand();
            custom.Tube = source;
            custom.ApplyTubeList = new List<ITube> { target };
            custom.Do();
            // The target must end up with exactly one custom signal, the one copied from the
            // source.
            Assert.Equal("Sum", Assert.Single(target.TubeInfo.ListCustomSignal).SignalName);
        }

        [Fact]
        public void ReconstructTubeGivesTheTubeTheNewCytometer()
        {
            ITubeManage manage = TestTubes.Manager();
            ITube tube = TestTubes.AddTube(manage);
            EventSection events = new EventSection(tube.TubeInfo.ListSignal.Count);
            events.Count = 2;
            // Two events are added so that the tube holds data before it is rebuilt.
            tube.AddSignalValue(new VListEventSection { events }, new VListEventSection());
            // A custom signal over FL2, which the new cytometer lacks.
            TestTubes.AddCustomSignal(manage, tube, "Sum", "FL2-A+FL1-A");
            CytometerInfo cytometer = TestTubes.Cytometer();
            // Index 3 is FL2, so the new cytometer has only FSC, SSC and FL1, and the custom
            // signal over FL2 no longer has its input.
            cytometer.ListChannels.RemoveAt(3);
            cytometer.UpdateListSignal();

            ICommand_ReconstructTube reconstruct = CommandFactory.CreateReconstructTube();
            reconstruct.Tube = tube;
            reconstruct.CytometerInfo = cytometer;
            reconstruct.Do();
            Assert.Equal(new[] { "FSC", "SSC", "FL1" }, tube.TubeInfo.CytometerInfo.ListChannels.ConvertAll(c => c.Channel.ChannelName));
            Assert.DoesNotContain(tube.TubeInfo.ListSignal, s => s.SignalName == "FL2-A");
            // After the rebuild, the tube is expected to report that it has a file.
            Assert.True(tube.IsHaveFile);
        }
    }
}
