/*
 * Checks that the add-tube command, prepared by TestTubes with the four-channel cytometer, leaves
 * the manager holding exactly one current tube that has a name, the cytometer's channels in order
 * and an FL1-A signal.
 */
using Xunit;

namespace EldaTec.Tests
{
    /// <summary>The tube the factory makes.</summary>
    public class TubeJobTests
    {
        [Fact]
        public void AddTubeGivesManagerANamedCurrentTubeWithTheCytometerChannels()
        {
            ITubeManage manage = TestTubes.Manager();
            ITube tube = TestTubes.AddTube(manage);
            Assert.NotNull(tube);
            Assert.Equal(1, manage.DataCount);
            Assert.False(string.IsNullOrEmpty(tube.Name));
            Assert.Equal(new[] { "FSC", "SSC", "FL1", "FL2" }, tube.TubeInfo.CytometerInfo.ListChannels.ConvertAll(c => c.Channel.ChannelName));
            Assert.Contains(tube.TubeInfo.ListSignal, s => s.SignalName == "FL1-A");
        }
    }
}
