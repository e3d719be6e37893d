using System.Collections.Generic;
using System.IO;
using CMN_DataManage;
using CMN_FCS;
using CMN_Patterns.Observer;
using Xunit;

namespace EldaTec.Tests
{
    class Item : Subject
    {
    }

    class Recorder : IObserver
    {
        public List<int> Messages = new List<int>();

        public void Update(object subject, int nMsgNotify, object parameter)
        {
            Messages.Add(nMsgNotify);
        }
    }

    class ItemManage : DataManage<Item>
    {
        public override int MsgDataAdd { get { return 1; } }
        public override int MsgDataDelete { get { return 2; } }
        public override int MsgCurrentChange { get { return 3; } }
    }

    public class CoreTests
    {
        [Fact]
        public void DataManageNotifiesAddCurrentAndDelete_AndAllowNotifyStopsIt()
        {
            ItemManage manage = new ItemManage();
            Recorder recorder = new Recorder();
            manage.Attach(recorder);
            Item item = new Item();
            manage.Add(item);
            Assert.Same(item, manage.Current);
            manage.Delete(item);
            Assert.Equal(new List<int> { 1, 3, 2 }, recorder.Messages);
            Assert.Null(manage.Current);

            Subject.AllowNotify = false;
            try
            {
                manage.Add(new Item());
            }
            finally
            {
                Subject.AllowNotify = true;
            }
            Assert.Equal(3, recorder.Messages.Count);
            Assert.Equal(1, manage.DataCount);
        }

        [Fact]
        public void FcsWriteThenReadGivesSameNamesAndValues()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".fcs");
            try
            {
                FCS fcs = new FCS();
                fcs.SetData(new float[] { 1f, 2f, 3f, 4.5f, 5f, 6f }, 3);
                fcs.SetParameterName(1, "FSC-A");
                fcs.SetParameterName(2, "SSC-A");
                fcs.SetParameterName(3, "FL1-A");
                fcs.SetKeyword("$SMNO", "S|1");
                Assert.Equal((int)FCSErrorDefine.FCSError_OK, fcs.WriteFcs(path));

                FCS read = new FCS();
                Assert.Equal((int)FCSErrorDefine.FCSError_OK, read.ReadFCS(path));
                Assert.Equal(3, read.ParameterCount);
                Assert.Equal(2, read.EventCount);
                Assert.Equal("FL1-A", read.GetParameterName(3));
                Assert.Equal("S|1", read.GetKeyword("$SMNO"));
                Assert.Equal(4.5f, read.Data[3]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FcsReadOfTextFileAndOfTruncatedFileGivesErrorCodes()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".fcs");
            try
            {
                File.WriteAllText(path, "not a flow cytometry file");
                Assert.Equal((int)FCSErrorDefine.FCSError_NoValidFile, new FCS().ReadFCS(path));

                FCS fcs = new FCS();
                fcs.SetData(new float[] { 1f, 2f, 3f, 4f }, 2);
                fcs.WriteFcs(path);
                byte[] bytes = File.ReadAllBytes(path);
                File.WriteAllBytes(path, bytes[..(bytes.Length - 16)]);
                Assert.Equal((int)FCSErrorDefine.FCSError_FileDataError, new FCS().ReadFCS(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
