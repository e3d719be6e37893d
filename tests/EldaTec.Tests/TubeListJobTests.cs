/*
 * Drives the tube-list commands from CommandFactory against a fresh manager built by TestTubes,
 * then checks the tubes left behind, the audit-trail records written and the messages a Heard
 * observer receives. Manager adds the named tubes before it attaches the observer, so Heard only
 * collects what the test itself triggers. The audit trail and the operator are static and shared
 * by every test, so assertions read the last log or skip the logs counted before the command
 * instead of counting from zero. Value unwraps the single-string record values that the commands
 * log as old and new values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CMN_Patterns.Observer;
using CTG_AuditTrail_EDC;
using static CTG_AuditTrail_EDC.RecordInfo;
using CTG_MessageNotify;
using CTG_Tube_RDC;
using Xunit;
using Trail = CTG_AuditTrail_EDC.CTG_AuditTrail_EDC_Factory.AuditTrailManage;

namespace EldaTec.Tests
{
    /// <summary>The tube list commands and the audit trail they write.</summary>
    public class TubeListJobTests
    {
        /// <summary>
        /// The add-tube command makes the new tube the manager's current one. The name is then set
        /// directly on the tube rather than through the rename command.
        /// </summary>
        static ITube Add(ITubeManage manage, string name)
        {
            ITube tube = TestTubes.AddTube(manage);
            tube.Name = name;
            return tube;
        }

        /// <summary>
        /// The observer is attached only after setup, so messages from the setup adds are not
        /// heard. Because each add makes its tube current, the last name passed in is the current
        /// tube when this returns.
        /// </summary>
        static ITubeManage Manager(out Heard heard, params string[] names)
        {
            ITubeManage manage = TestTubes.Manager();
            foreach (string name in names)
            {
                Add(manage, name);
            }
            heard = new Heard();
            manage.Attach(heard);
            return manage;
        }

        /// <summary>
        /// Casts to the single-value string record. A record holding any other value type throws
        /// InvalidCastException here, which fails the test.
        /// </summary>
        static string Value(object recordValue)
        {
            return ((RecordValueSingleValue<string>)recordValue).Value;
        }

        [Fact]
        public void ModifyTubeNameLogsOldAndNewNameAndTellsManagerObservers()
        {
            ITubeManage manage = Manager(out Heard heard, "Old");
            ITube tube = manage.Current;
            // The operator is static, so it is reset to null below and later tests do not log
            // under this operator.
            EldaTec_Factory.Operator = "alice";
            var rename = CommandFactory.CreateModifyTubeName();
            rename.Tube = tube; rename.TubeManage = manage; rename.TubeName = "New";
            rename.Do();

            Assert.Equal("New", tube.Name);
            IAuditTrailLog log = Trail.GetAuditTrailLogs().Last();
            Assert.Equal(EnumOperateID.ModifyTubeName, log.OperateID);
            // The record key is the tube's name before the rename, and the first index is the
            // tube's UID.
            Assert.Equal(("alice", tube.UID, "Old"), (log.Operator, log.Index[0], log.RecordKey.ToString()));
            Assert.Equal(("Old", "New"), (Value(log.OldValue), Value(log.NewValue)));
            Assert.True(heard.Has(EnumSubjectMessage.NameChanged));
            EldaTec_Factory.Operator = null;

            // Running the same command again asks for the name the tube already has. Comparing the
            // log counts and the cleared observer shows that this no-op writes no record and sends
            // no message.
            int count = Trail.GetAuditTrailLogs().Count;
            heard.All.Clear();
            rename.Do(); // same name: nothing logged, nothing sent
            Assert.Equal(count, Trail.GetAuditTrailLogs().Count);
            Assert.Empty(heard.All);
        }

        [Fact]
        public void AddTubeNameAddsNamedCurrentTubeInManagersGroupAndLogsIt()
        {
            ITubeManage manage = TestTubes.Manager();
            // The new tube takes its group from the manager, which the 7u in the assert below
            // checks.
            manage.GroupID = 7;
            var add = CommandFactory.CreateAddTube_Name();
            add.TubeManage = manage; add.CytometerInfo = TestTubes.Cytometer();
            add.TubeName = "Sample A"; add.TubeType = "Cell"; add.Comment = "CD4";
            add.Do();

            ITube tube = manage.Current;
            // The command's TubeType ends up in SampleSource and its Comment ends up in Cells.
            Assert.Equal(("Sample A", 7u, "Cell", "CD4"), (tube.Name, tube.GroupID, tube.TubeInfo.SampleSource, tube.TubeInfo.Cells));
            IAuditTrailLog log = Trail.GetAuditTrailLogs().Last();
            Assert.Equal((EnumOperateID.TubeAdd, "Sample A"), (log.OperateID, log.RecordKey.ToString()));
        }

        [Fact]
        public void AddMultipleTubesNamesFromPrefixSkippingUsedAndReservedNames()
        {
            // S002 already exists. From StartIndex 1 with D3 formatting, the candidates are S001,
            // S002, S003 and so on; S002 is skipped, so three new tubes need the indices 1, 3 and
            // 4.
            ITubeManage manage = Manager(out Heard heard, "S002");
            var add = CommandFactory.CreateAddMultipleTubse();
            TestTubes.Prepare(add, manage);
            add.NamePrefix = "S"; add.StartIndex = 1; add.IndexFormatStyle = "D3"; add.Count = 3;
            add.Do();

            Assert.Equal(new[] { "S002", "S001", "S003", "S004" }, manage.CopyDataList().Select(t => t.Name));
            // The batch sends one message in total, and it carries the list of the three new
            // tubes.
            Assert.Equal(3, ((List<ITube>)heard.Of(1140)).Count);
            Assert.Single(heard.All); // AllowNotify = false kept the adds and current changes silent
            // AllowNotify is static. It has to be true again after the batch, or notifications in
            // later tests would stay suppressed.
            Assert.True(Subject.AllowNotify);

            add = CommandFactory.CreateAddMultipleTubse();
            TestTubes.Prepare(add, manage);
            // Format D adds no padding, so the candidates are COM1, COM2 and so on. The
            // reserved-name regex set in TestTubes matches COM1 through COM9, so COM10 is the
            // first name that can be used.
            add.NamePrefix = "COM"; add.StartIndex = 1; add.IndexFormatStyle = "D"; add.Count = 1;
            add.Do(); // COM1..COM9 are reserved
            Assert.Equal("COM10", manage.Current.Name);

            // A number format the batch cannot use stops it, and notifications come back on.
            add = CommandFactory.CreateAddMultipleTubse();
            TestTubes.Prepare(add, manage);
            add.NamePrefix = "T"; add.StartIndex = 1; add.IndexFormatStyle = "Q"; add.Count = 2;
            // Q is not a standard numeric format for integers, so formatting the index throws. The
            // check that follows shows notifications are restored even when the batch fails this
            // way.
            Assert.Throws<FormatException>(() => add.Do());
            Assert.True(Subject.AllowNotify);
        }

        [Fact]
        public void NextTubeSelectsFollowingTube_AndAtTheEndAddsOneOrWrapsInCompensationMode()
        {
            ITubeManage manage = Manager(out Heard heard, "A", "B");
            ITube a = manage.GetDatabyIndex(0), b = manage.GetDatabyIndex(1);
            manage.Current = a;
            var next = CommandFactory.CreateNextTube();
            next.TubeManage = manage;
            // Starting from A, the next tube is B. Selection moves with it: B is selected and A is
            // no longer selected.
            next.Do();
            Assert.Same(b, manage.Current);
            Assert.True(b.IsSelected && !a.IsSelected);

            next = CommandFactory.CreateNextTube();
            // In compensation mode, moving next from the last tube wraps around to the first tube
            // instead of adding a new one.
            next.TubeManage = manage; next.IsCompensationMode = true;
            next.Do();
            Assert.Same(a, manage.Current);

            manage.Current = b;
            next = CommandFactory.CreateNextTube();
            // Outside compensation mode, moving next from the last tube adds a tube. That is why
            // the command is given the same inputs as add-tube; the new third tube becomes
            // current.
            TestTubes.Prepare(next, manage);
            next.Do();
            Assert.Equal(3, manage.DataCount);
            Assert.Same(manage.GetDatabyIndex(2), manage.Current);
        }

        [Fact]
        public void CopyTubeAddsNamedCopyAndLogsIt_UndoReturnsToPreviousTube()
        {
            ITubeManage manage = Manager(out Heard heard, "A", "B");
            ITube a = manage.GetDatabyIndex(0);
            var copy = CommandFactory.CreateCopyTube();
            copy.TubeManage = manage; copy.Tube = a; copy.NewTubeName = "A copy"; copy.SampleID = "S1";
            // The copy is appended after B at index 2. It takes the new name and the sample ID,
            // and it becomes the current tube.
            copy.Do();

            ITube made = manage.GetDatabyIndex(2);
            Assert.Equal(("A copy", "S1"), (made.Name, made.SampleNO));
            Assert.Same(made, manage.Current);
            Assert.True(heard.Has(EnumSubjectMessage.Add));
            IAuditTrailLog log = Trail.GetAuditTrailLogs().Last();
            // The record key joins the source name and the copy's name with " / ".
            Assert.Equal((EnumOperateID.CopyTube, "A / A copy"), (log.OperateID, log.RecordKey.ToString()));

            // Undo makes the previously current tube, B, current again. The copy stays in the
            // list, so the count remains three.
            copy.Undo();
            Assert.Equal("B", manage.Current.Name);
            Assert.Equal(3, manage.DataCount);
        }

        [Fact]
        public void DeleteTubeRemovesAndLogsIt_DeleteTubeListSendsOneDeleteRange()
        {
            ITubeManage manage = Manager(out Heard heard, "A", "B", "C", "D");
            ITube d = manage.Current;
            var delete = CommandFactory.CreateDeleteTube();
            delete.TubeManage = manage; delete.Tube = d;
            // Deleting the current tube leaves the manager with no current tube at all.
            delete.Do();
            Assert.Equal(3, manage.DataCount);
            Assert.Null(manage.Current);
            // The message the observer hears carries the deleted tube object itself.
            Assert.Same(d, heard.Of(1102));
            Assert.Equal((EnumOperateID.DeleteTube, "D"), (Trail.GetAuditTrailLogs().Last().OperateID, Trail.GetAuditTrailLogs().Last().RecordKey.ToString()));

            var list = CommandFactory.CreateDeleteTubeList();
            List<ITube> gone = new List<ITube> { manage.GetDatabyIndex(0), manage.GetDatabyIndex(2) };
            // From A, B and C, indices 0 and 2 remove A and C. After Do, the manager's own
            // IsNeedSetCurrentTubeAfterDeleteTube reads true, even though the command was given
            // false.
            list.TubeManage = manage; list.ListTubeToDelete = gone; list.IsNeedSetCurrentTube = false;
            list.Do();
            Assert.Equal(new[] { "B" }, manage.CopyDataList().Select(t => t.Name));
            // The DeleteRange message carries the same list instance that was handed to the
            // command, not a copy of it.
            Assert.Same(gone, heard.Of(EnumSubjectMessage.DeleteRange));
            Assert.True(manage.IsNeedSetCurrentTubeAfterDeleteTube);
        }

        [Fact]
        public void ModifyTubeSampleIDLogsOldAndNewIdAndFlagsText()
        {
            ITubeManage manage = Manager(out Heard heard, "A");
            ITube tube = manage.Current;
            // The sample ID is set directly first so the command has a known old value to log.
            tube.SampleNO = "S1";
            var modify = CommandFactory.CreateModifyTubeSampleID();
            modify.Tube = tube; modify.TubeManage = manage; modify.SampleID = "S2";
            modify.Do();

            Assert.Equal("S2", tube.SampleNO);
            Assert.True(tube.IsTextChanged);
            IAuditTrailLog log = Trail.GetAuditTrailLogs().Last();
            Assert.Equal((EnumOperateID.ModifyTubeSampleID, "A", "S1", "S2"), (log.OperateID, log.RecordKey.ToString(), Value(log.OldValue), Value(log.NewValue)));
            Assert.True(heard.Has(EnumSubjectMessage.SampleIDChange));
        }

        [Fact]
        public void ModifyTubeAttributeLogsEachChangedValueUnderTheOldName()
        {
            ITubeManage manage = Manager(out Heard heard, "A");
            ITube tube = manage.Current;
            // Logs are counted before the command so that only this command's records are examined
            // afterwards.
            int before = Trail.GetAuditTrailLogs().Count;
            var modify = CommandFactory.CreateModifyTubeAttribute();
            modify.Tube = tube; modify.TubeManage = manage;
            modify.StrTubeName = "B"; modify.StrTubeRemarks = "note"; modify.SampleID = "S9";
            modify.Do();

            Assert.Equal(("B", "note", "S9"), (tube.Name, tube.TubeInfo.Remarks, tube.SampleNO));
            var logs = Trail.GetAuditTrailLogs().Skip(before).ToList();
            // The command writes three records in this order: remarks, sample ID, then name. All
            // three are keyed under the old name A.
            Assert.Equal(new[] { EnumOperateID.TubeRemarkChange, EnumOperateID.SampleIDChange, EnumOperateID.TubeAliasChange }, logs.Select(l => l.OperateID));
            Assert.All(logs, l => Assert.Equal("A", l.RecordKey.ToString()));
            Assert.Equal(("A", "B"), (Value(logs[2].OldValue), Value(logs[2].NewValue)));
            // The name change is announced through MessageID.EM_TUBE_NAME_CHANGED, whereas the
            // rename command test checks EnumSubjectMessage.NameChanged.
            Assert.True(heard.Has(MessageID.EM_TUBE_NAME_CHANGED));
        }

        [Fact]
        public void SortTubeOrdersByNameList_AndIgnoresAListOfOtherLength()
        {
            ITubeManage manage = Manager(out Heard heard, "A", "B", "C");
            var sort = CommandFactory.CreateSortTube();
            // Names are matched ignoring case, so c, A, b orders the tubes as C, A, B.
            sort.TubeManage = manage; sort.ListTubeSort = new List<string> { "c", "A", "b" };
            sort.Do();
            Assert.Equal(new[] { "C", "A", "B" }, manage.CopyDataList().Select(t => t.Name));
            Assert.True(heard.Has(MSG_DEFINE.MSG_CTG_TUBE_TUBEMANAGE_SORT));

            // A list of two names for three tubes is ignored, and the earlier order stays as it
            // was.
            sort.ListTubeSort = new List<string> { "B", "A" };
            sort.Do();
            Assert.Equal(new[] { "C", "A", "B" }, manage.CopyDataList().Select(t => t.Name));
        }

        [Fact]
        public void SetCurrentTubeSwitchesCurrent_UndoSwitchesBack()
        {
            ITubeManage manage = Manager(out Heard heard, "A", "B");
            ITube a = manage.GetDatabyIndex(0);
            var set = CommandFactory.CreateSetCurrentTube();
            set.TubeManage = manage; set.Tube = a;
            // The current-change message carries the newly selected tube.
            set.Do();
            Assert.Same(a, manage.Current);
            Assert.Same(a, heard.Of(MSG_DEFINE.MSG_CTG_TUBE_CURRENT_CHANGE));

            // Undo restores B, which was the current tube before Do.
            set.Undo();
            Assert.Equal("B", manage.Current.Name);
        }

        [Fact]
        public void SetCollectTubeAndSetCollectTubeWithCurrentSetTheCollectTube()
        {
            ITubeManage manage = Manager(out Heard heard, "A", "B");
            ITube a = manage.GetDatabyIndex(0);
            var collect = CommandFactory.CreateSetCollectTube();
            collect.TubeManage = manage; collect.CollectTube = a;
            collect.Do();
            Assert.Same(a, manage.CollectTube);
            Assert.Same(a, heard.Of(MSG_DEFINE.MSG_CTG_TUBE_SPECIAL_TUBE));

            var withCurrent = CommandFactory.CreateSetCollectTubeWithCurrent();
            withCurrent.TubeManage = manage;
            // This command uses the manager's current tube, B, because B was the last tube added.
            withCurrent.Do();
            Assert.Equal("B", manage.CollectTube.Name);
        }

        [Fact]
        public void AutoNumberingRenamesTheTubesAfterTheEditedOne()
        {
            // Editing X07 at index 1 renumbers the tubes after it, keeping the width of the
            // digits: C becomes X08 and the old X08 becomes X09. A1, which comes before X07, is
            // left alone.
            ITubeManage manage = Manager(out Heard heard, "A1", "X07", "C", "X08");
            var auto = CommandFactory.CreateAutoNumberingTubeName();
            auto.TubeManage = manage; auto.Tube = manage.GetDatabyIndex(1);
            auto.Do();
            Assert.Equal(new[] { "A1", "X07", "X08", "X09" }, manage.CopyDataList().Select(t => t.Name));
            // The message lists only the tubes that were renamed.
            Assert.Equal(new[] { "X08", "X09" }, ((List<ITube>)heard.Of(MSG_DEFINE.MSG_CTG_TUBE_TUBENAME_CHANGE)).Select(t => t.Name));
        }

        [Fact]
        public void ShowFouceTubeSendsShowFocusWithTheTube()
        {
            ITubeManage manage = Manager(out Heard heard, "A");
            var show = CommandFactory.CreateShowFouceTube();
            show.TubeManage = manage; show.Tube = manage.Current;
            show.Do();
            Assert.Same(manage.Current, heard.Of(EnumTubeEvent.ShowFocus));
        }

        [Fact]
        public void ReviewAndCancelReviewSetAndClearSignOff_UndoRestoresIt()
        {
            ITubeManage manage = Manager(out Heard heard, "A", "B");
            var review = CommandFactory.CreateReviewTubes();
            review.TubeManage = manage; review.TubeList.AddRange(manage.CopyDataList());
            // AuditInfo stores the review time as a string in yyyy-MM-dd HH:mm:ss form, as the
            // assert below shows.
            review.Reviewer = "bob"; review.Comment = "ok"; review.ReviewTime = new DateTime(2024, 5, 6, 7, 8, 9);
            review.Do();
            AuditInfo info = manage.GetDatabyIndex(1).AuditInfo;
            Assert.Equal(("bob", "ok", "2024-05-06 07:08:09"), (info.Reviewer, info.ReviewComment, info.ReviewTime));
            // The message parameter lists both reviewed tubes in one message.
            Assert.Equal(2, ((Msg_Tube_ReviewInfoChanged_Parameter)heard.Of(EnumTubeEvent.Tube_ReviewInfoChanged)).TubeList.Count);

            var cancel = CommandFactory.CreateCancelReviewTubes();
            cancel.TubeManage = manage; cancel.TubeList.AddRange(manage.CopyDataList());
            cancel.Do();
            Assert.Equal("", info.Reviewer);
            // Undo runs in reverse order. The cancel's undo brings back the reviewer that the
            // cancel cleared. The review's undo then returns to the empty reviewer that existed
            // before the review.
            cancel.Undo();
            Assert.Equal("bob", info.Reviewer);
            review.Undo();
            Assert.Equal("", info.Reviewer);
        }

        [Fact]
        public void SetAndCancelAnalysisTimeSetAndClearAnalysis_UndoRestoresIt()
        {
            ITubeManage manage = Manager(out Heard heard, "A");
            var set = CommandFactory.CreateSetAnalysisTime();
            set.TubeManage = manage; set.TubeList.Add(manage.Current);
            set.Analyser = "eve"; set.AnalysisTime = new DateTime(2024, 1, 2, 3, 4, 5);
            set.Do();
            AuditInfo info = manage.Current.AuditInfo;
            Assert.Equal(("eve", "2024-01-02 03:04:05"), (info.Analyser, info.AnalysisTime));
            Assert.True(heard.Has(EnumTubeEvent.Tube_AnalysisInfoChanged));

            var cancel = CommandFactory.CreateCancelAnalysisTime();
            cancel.TubeManage = manage; cancel.TubeList.Add(manage.Current);
            cancel.Do();
            // Cancelling clears both the analyser and the time to empty strings, not null.
            Assert.Equal(("", ""), (info.Analyser, info.AnalysisTime));
            cancel.Undo();
            Assert.Equal("eve", info.Analyser);
            set.Undo();
            Assert.Equal("", info.Analyser);
        }

        [Fact]
        public void DeleteTubeCatalogRelationClearsRelationAndNotifiesOnlyWhenThereWasOne()
        {
            ITubeManage manage = Manager(out Heard heard, "A");
            ITube tube = manage.Current;
            tube.ParameterRelation = "rel";
            var delete = CommandFactory.CreateDeleteTubeCatalogRelation();
            delete.TubeManage = manage; delete.Tube = tube;
            delete.Do();
            Assert.False(tube.HaveParameterRelation);
            delete.Do();
            // The second Do finds no relation left and sends nothing, so exactly one
            // ParameterChanged is heard.
            Assert.Single(heard.All, m => m.Id == (int)EnumTubeEvent.ParameterChanged);
        }

        [Fact]
        public void UnstainedNamesMatchIgnoringCase()
        {
            Assert.Equal(("Unstained", "Unstained_Cell", "Unstained_Bead", "Cell", "Bead"), (CTG_Const_TubeName_Define.TubeName_Unstained,
                CTG_Const_TubeName_Define.TubeName_Unstained_Cell, CTG_Const_TubeName_Define.TubeName_Unstained_Bead, CTG_Const_TubeName_Define.TubeType_Cell, CTG_Const_TubeName_Define.TubeType_Bead));
            // Matching ignores case and needs the whole name: a suffix such as " 2" fails, and
            // null returns false instead of throwing.
            Assert.True(CTG_Const_TubeName_Define.IsUnstainedTubeName("unstained_bead"));
            Assert.False(CTG_Const_TubeName_Define.IsUnstainedTubeName("Unstained 2"));
            Assert.False(CTG_Const_TubeName_Define.IsUnstainedTubeName(null));
        }

        [Fact]
        public void TubeNameRules_EmptyAndDuplicateNames()
        {
            ITubeManage manage = Manager(out Heard heard, "Tube7", "Tube8");
            ITube tube7 = manage.GetDatabyIndex(0);
            manage.Current = tube7;
            // With Tube7 as the current tube, the generated name skips the number that is already
            // used.
            Assert.Equal("Tube9", manage.GenerateNewTubeName()); // Tube8 is taken
            // The one-argument check does not find another tube's name: tube8 gives false even
            // though Tube8 exists.
            Assert.False(manage.IsHaveTubeName("tube8"));
            Assert.True(manage.IsHaveTubeName("TUBE7")); // the current tube's own name
            // CopyTube returns null when the new name matches an existing tube's name, ignoring
            // case.
            Assert.Null(manage.CopyTube(tube7, false, "tube8"));

            manage.Current = null;
            // With no current tube, the generated name starts with the resource name format.
            Assert.StartsWith(Properties.Resources.STRING_TUBENAME_FORMATE, manage.GenerateNewTubeName());

            // An empty name on the edited tube makes auto numbering fall back to the resource
            // format, with 1 given to the tube that follows it.
            tube7.Name = "";
            var auto = CommandFactory.CreateAutoNumberingTubeName();
            auto.TubeManage = manage; auto.Tube = tube7;
            auto.Do();
            Assert.Equal(Properties.Resources.STRING_TUBENAME_FORMATE + "1", manage.GetDatabyIndex(1).Name);
        }

        [Fact]
        public void ManagerKeepsGroupsApartAndTracksCurrentTube()
        {
            ITubeManage manage = Manager(out Heard heard, "A");
            manage.GroupID = 2;
            // A second tube named A is allowed because it is in a different group.
            ITube inTwo = Add(manage, "A");
            Assert.Same(inTwo, manage.Current);
            Assert.Equal(2u, inTwo.GroupID);
            Assert.Equal(new[] { inTwo }, manage.FindByGroupID(2));
            // IsExistTube ignores case and works per group: a exists in groups 2 and 0, but not in
            // group 3.
            Assert.True(manage.IsExistTube("a", 2) && manage.IsExistTube("a", 0) && !manage.IsExistTube("a", 3));
            Assert.False(manage.IsHaveTubeName(inTwo.ObjectID, "a")); // the other "A" is in group 0
            // Filtered to these two ids, the observer heard 1101 first and then
            // MSG_CTG_TUBE_CURRENT_CHANGE, each exactly once.
            Assert.Equal(new[] { 1101, (int)MSG_DEFINE.MSG_CTG_TUBE_CURRENT_CHANGE }, heard.All.Select(m => m.Id).Where(id => id == 1101 || id == 1104));

            manage.Current = null;
            Assert.Equal("A", manage.NextTube().Name); // no current tube: the first is next
            manage.Current = inTwo;
            // The current tube is the last one, so NextTube on the manager returns null instead of
            // adding a tube or wrapping around.
            Assert.Null(manage.NextTube());
        }
    }
}
