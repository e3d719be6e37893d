using System;
using System.Collections.Generic;
using System.Linq;
using CMN_Patterns.Observer;
using CTG_AuditTrail_EDC;
using Xunit;

namespace EldaTec.Tests
{
    public class TubeListJobTests
    {
        private class Recorder : IObserver
        {
            public List<KeyValuePair<int, object>> Messages = new List<KeyValuePair<int, object>>();

            public void Update(object subject, int nMsgNotify, object parameter)
            {
                Messages.Add(new KeyValuePair<int, object>(nMsgNotify, parameter));
            }
        }

        private static ITube AddNamed(ITubeManage manage, string name)
        {
            ICommand_AddTube_Name add = CommandFactory.CreateAddTube_Name();
            add.TubeManage = manage;
            add.TubeName = name;
            add.CytometerInfo = TestTubes.Cytometer();
            add.Do();
            return manage.Current;
        }

        private static void Prepare(ICommand_AddTube add, ITubeManage manage)
        {
            add.TubeManage = manage;
            add.CytometerInfo = TestTubes.Cytometer();
            add.CompensationInfoArea = new CTG_Tube_RDC.CompensationInfo(new List<string> { "FL1", "FL2" });
            add.CompensationInfoHeight = new CTG_Tube_RDC.CompensationInfo(new List<string> { "FL1", "FL2" });
        }

        private static List<string> Names(ITubeManage manage)
        {
            List<string> names = new List<string>();
            for (int i = 0; i < manage.DataCount; i++)
            {
                names.Add(manage.GetDatabyIndex(i).Name);
            }
            return names;
        }

        [Fact]
        public void RenameIsAuditedWithOldAndNewNameAndObserversOfTheManagerHearIt()
        {
            ITubeManage manage = TestTubes.Manager();
            ITube tube = AddNamed(manage, "Tube A");
            Recorder recorder = new Recorder();
            manage.Attach(recorder);
            EldaTec_Factory.Operator = "Ann";

            ICommand_ModifyTubeName rename = CommandFactory.CreateModifyTubeName();
            rename.Tube = tube;
            rename.TubeManage = manage;
            rename.TubeName = "Tube B";
            rename.IsAuditTrail = true;
            rename.Do();

            Assert.Equal("Tube B", tube.Name);
            IAuditTrailLog log = CTG_AuditTrail_EDC_Factory.AuditTrailManage.GetAuditTrailLogs().Last();
            Assert.Equal(EnumOperateID.ModifyTubeName, log.OperateID);
            Assert.Equal("Ann", log.Operator);
            Assert.Equal("Tube A", ((CTG_AuditTrail_EDC.RecordInfo.RecordValueSingleValue<string>)log.OldValue).Value);
            Assert.Equal("Tube B", ((CTG_AuditTrail_EDC.RecordInfo.RecordValueSingleValue<string>)log.NewValue).Value);
            Assert.Contains(recorder.Messages, m => m.Key == (int)EnumSubjectMessage.NameChanged);
        }

        [Fact]
        public void AddMultipleTubesSkipsNamesTakenInTheGroupAndReservedNames()
        {
            ITubeManage manage = TestTubes.Manager();
            AddNamed(manage, "S02");
            ICommandAddMultipleTubes add = CommandFactory.CreateAddMultipleTubse();
            Prepare(add, manage);
            add.NamePrefix = "S";
            add.StartIndex = 1;
            add.Count = 2;
            add.IndexFormatStyle = "00";
            add.Do();
            Assert.Equal(new[] { "S02", "S01", "S03" }, Names(manage));

            add = CommandFactory.CreateAddMultipleTubse();
            Prepare(add, manage);
            add.NamePrefix = "COM";
            add.StartIndex = 8;
            add.Count = 1;
            add.IndexFormatStyle = "0";
            add.Do();
            Assert.Equal("COM10", manage.GetDatabyIndex(3).Name);
        }

        [Fact]
        public void NextTubeAddsATubeNamedAfterTheCurrentOne()
        {
            ITubeManage manage = TestTubes.Manager();
            AddNamed(manage, "Tube7");
            ICommand_NextTube next = CommandFactory.CreateNextTube();
            Prepare(next, manage);
            next.Do();
            Assert.Equal(new[] { "Tube7", "Tube8" }, Names(manage));
            Assert.Equal("Tube8", manage.Current.Name);
        }

        [Fact]
        public void CopyTubeAddsACopyAndUndoSelectsTheSourceAgain()
        {
            ITubeManage manage = TestTubes.Manager();
            ITube tube = AddNamed(manage, "Tube A");
            ICommand_CopyTube copy = CommandFactory.CreateCopyTube();
            copy.TubeManage = manage;
            copy.Tube = tube;
            copy.NewTubeName = "Tube A copy";
            copy.Do();
            Assert.Equal(new[] { "Tube A", "Tube A copy" }, Names(manage));
            Assert.Equal(4, manage.GetDatabyIndex(1).TubeInfo.CytometerInfo.ListChannels.Count);
            Assert.Equal("Tube A copy", manage.Current.Name);
            copy.Undo();
            Assert.Same(tube, manage.Current);
        }

        [Fact]
        public void DeleteTubeAndDeleteTubeListRemoveTheirTubes()
        {
            ITubeManage manage = TestTubes.Manager();
            ITube a = AddNamed(manage, "A");
            ITube b = AddNamed(manage, "B");
            ITube c = AddNamed(manage, "C");
            ICommand_DeleteTube delete = CommandFactory.CreateDeleteTube();
            delete.TubeManage = manage;
            delete.Tube = b;
            delete.Do();
            Assert.Equal(new[] { "A", "C" }, Names(manage));

            ICommand_DeleteTubeList deleteList = CommandFactory.CreateDeleteTubeList();
            deleteList.TubeManage = manage;
            deleteList.ListTubeToDelete = new List<ITube> { a, c };
            deleteList.Do();
            Assert.Equal(0, manage.DataCount);
        }

        [Fact]
        public void SampleIdAndAttributesChangeOnTheTube()
        {
            ITubeManage manage = TestTubes.Manager();
            ITube tube = AddNamed(manage, "Tube A");
            ICommand_ModifyTubeSampleID sample = CommandFactory.CreateModifyTubeSampleID();
            sample.TubeManage = manage;
            sample.Tube = tube;
            sample.SampleID = "S-1";
            sample.Do();
            Assert.Equal("S-1", tube.SampleNO);

            ICommand_ModifyTubeAttribute attribute = CommandFactory.CreateModifyTubeAttribute();
            attribute.TubeManage = manage;
            attribute.Tube = tube;
            attribute.StrTubeName = "Tube Z";
            attribute.SampleID = "S-2";
            attribute.StrTubeRemarks = "spun twice";
            attribute.Do();
            Assert.Equal("Tube Z", tube.Name);
            Assert.Equal("S-2", tube.SampleNO);
            Assert.Equal("spun twice", tube.TubeInfo.Remarks);
        }

        [Fact]
        public void SortTubeOrdersTheListByName()
        {
            ITubeManage manage = TestTubes.Manager();
            AddNamed(manage, "A");
            AddNamed(manage, "B");
            AddNamed(manage, "C");
            ICommand_SortTube sort = CommandFactory.CreateSortTube();
            sort.TubeManage = manage;
            sort.ListTubeSort = new List<string> { "C", "A", "B" };
            sort.Do();
            Assert.Equal(new[] { "C", "A", "B" }, Names(manage));
        }

        [Fact]
        public void SetCurrentTubeAndUndo_CollectTubeFollowsTheCurrentOne()
        {
            ITubeManage manage = TestTubes.Manager();
            ITube a = AddNamed(manage, "A");
            ITube b = AddNamed(manage, "B");
            ICommand_SetCurrentTube current = CommandFactory.CreateSetCurrentTube();
            current.TubeManage = manage;
            current.Tube = a;
            current.Do();
            Assert.Same(a, manage.Current);
            current.Undo();
            Assert.Same(b, manage.Current);

            ICommand_SetCollectTube collect = CommandFactory.CreateSetCollectTube();
            collect.TubeManage = manage;
            collect.CollectTube = a;
            collect.Do();
            Assert.Same(a, manage.CollectTube);

            ICommand_SetCollectTubeWithCurrent withCurrent = CommandFactory.CreateSetCollectTubeWithCurrent();
            withCurrent.TubeManage = manage;
            withCurrent.Do();
            Assert.Same(b, manage.CollectTube);
        }

        [Fact]
        public void AutoNumberingRenamesTheTubesAfterTheEditedOne()
        {
            ITubeManage manage = TestTubes.Manager();
            AddNamed(manage, "A1");
            ITube edited = AddNamed(manage, "X07");
            AddNamed(manage, "C");
            AddNamed(manage, "D");
            ICommand_AutoNumberingTubeName numbering = CommandFactory.CreateAutoNumberingTubeName();
            numbering.TubeManage = manage;
            numbering.Tube = edited;
            numbering.Do();
            Assert.Equal(new[] { "A1", "X07", "X08", "X09" }, Names(manage));
        }

        [Fact]
        public void ShowFocusAndCatalogRelationTellTheManagersObservers()
        {
            ITubeManage manage = TestTubes.Manager();
            ITube tube = AddNamed(manage, "A");
            Recorder recorder = new Recorder();
            manage.Attach(recorder);
            ICommand_ShowFouceTube focus = CommandFactory.CreateShowFouceTube();
            focus.TubeManage = manage;
            focus.Tube = tube;
            focus.Do();
            Assert.Contains(recorder.Messages, m => m.Key == (int)EnumTubeEvent.ShowFocus && m.Value == tube);

            tube.ParameterRelation = "Tube B";
            ICommand_DeleteTubeCatalogRelation relation = CommandFactory.CreateDeleteTubeCatalogRelation();
            relation.TubeManage = manage;
            relation.Tube = tube;
            relation.Do();
            Assert.False(tube.HaveParameterRelation);
            Assert.Contains(recorder.Messages, m => m.Key == (int)EnumTubeEvent.ParameterChanged);
        }

        [Fact]
        public void ReviewAndAnalysisTimeAreSignedAndUndone()
        {
            ITubeManage manage = TestTubes.Manager();
            ITube tube = AddNamed(manage, "A");
            DateTime time = new DateTime(2026, 12, 24, 10, 30, 0);

            ICommand_ReviewTubes review = CommandFactory.CreateReviewTubes();
            review.TubeManage = manage;
            review.TubeList.Add(tube);
            review.Reviewer = "Bob";
            review.Comment = "fine";
            review.ReviewTime = time;
            review.Do();
            Assert.Equal("Bob", tube.AuditInfo.Reviewer);
            Assert.Equal("fine", tube.AuditInfo.ReviewComment);
            review.Undo();
            Assert.True(string.IsNullOrEmpty(tube.AuditInfo.Reviewer));
            review.Do();
            ICommand_CancelReviewTubes cancelReview = CommandFactory.CreateCancelReviewTubes();
            cancelReview.TubeManage = manage;
            cancelReview.TubeList.Add(tube);
            cancelReview.Do();
            Assert.True(string.IsNullOrEmpty(tube.AuditInfo.Reviewer));
            cancelReview.Undo();
            Assert.Equal("Bob", tube.AuditInfo.Reviewer);

            ICommand_SetAnalysisTime analysis = CommandFactory.CreateSetAnalysisTime();
            analysis.TubeManage = manage;
            analysis.TubeList.Add(tube);
            analysis.Analyser = "Cy";
            analysis.AnalysisTime = time;
            analysis.Do();
            Assert.Equal("Cy", tube.AuditInfo.Analyser);

            ICommand_CancelAnalysisTime cancel = CommandFactory.CreateCancelAnalysisTime();
            cancel.TubeManage = manage;
            cancel.TubeList.Add(tube);
            cancel.Do();
            Assert.True(string.IsNullOrEmpty(tube.AuditInfo.Analyser));
            cancel.Undo();
            Assert.Equal("Cy", tube.AuditInfo.Analyser);
        }
    }
}
