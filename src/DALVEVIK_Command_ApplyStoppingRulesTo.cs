/*
 * Copies the stopping rules (event count, time limit and criteria gate) from TubeFrom to every
 * tube in ListTubeTo and audits each setting that actually changed. For each target, the current
 * values are captured in the six fields and then CopyStoppingRules overwrites them. The gate is
 * remapped to the target when CommandFactory supplies a mapper, the tube's text-changed flag is
 * set, and AddAuditTrailLogs compares the captured values with the new ones. A null ListTubeTo or
 * TubeManage throws once the loop uses it.
 */
using System;
using System.Collections.Generic;
using CMN_Command;
using CTG_AuditTrail_EDC;

namespace EldaTec
{
    class CTG_Command_ApplyStoppingRulesTo : CMN_Command.CMN_Command, ICommand_ApplyStoppingRulesTo
    {
        public CTG_Command_ApplyStoppingRulesTo()
        {
            this.IsUserModify = true;
        }
        public ITube TubeFrom { get; set; }
        public List<ITube> ListTubeTo { get; set; }
        public ITubeManage TubeManage { get; set; }

        /// <summary>
        /// These fields hold the current target's stopping rules from before the copy and are
        /// overwritten at the start of every loop pass. AddAuditTrailLogs uses them as the old
        /// values.
        /// </summary>
        int m_eventCount = 0;
        int m_time_Second = 0;
        string m_gateName = string.Empty;
        bool m_useEventCount = true;
        bool m_useTime = true;
        string m_gateID = string.Empty;

        public override void Do()
        {
            // An empty list does nothing: no copy, no flag and no audit entry.
            foreach (ITube tube in ListTubeTo)
            {
                m_eventCount = tube.RecordCriteriaEventCount;
                m_time_Second = tube.RecordCriteriaTime_Second;
                m_gateName = tube.CriteriaGateName;
                m_gateID = tube.CriteriaGateNameUID;
                m_useEventCount=tube.UseRecordCriteriaEventCount;
                m_useTime=tube.UseRecordCriteriaTime;
                // The values must be captured before this call, because it overwrites the same
                // properties on the target tube.
                tube.CopyStoppingRules(TubeFrom);

                //复制样本时，要对门的名称映射
                if (CommandFactory.GetGateNameAndUID != null)
                {
                    // The mapper gets the target tube and the gate name copied from TubeFrom.
                    // Whatever it returns, including empty strings, replaces both the name and the
                    // UID. When no mapper is set, the copied name and UID stay unchanged.
                    string gateNameOut = string.Empty;
                    string gateUIDOut = string.Empty;
                    CommandFactory.GetGateNameAndUID(tube, tube.CriteriaGateName, out gateNameOut, out gateUIDOut);

                    tube.CriteriaGateName = gateNameOut;
                    tube.CriteriaGateNameUID = gateUIDOut;
                }



                // The flag is set and the logs are written only after remapping, so the audit
                // records the gate values the tube will finally keep.
                TubeManage.SetTubeTextChangedFlag(tube);
                AddAuditTrailLogs(tube);
            }
        }

        /// <summary>
        /// Does nothing unless IsAuditTrail is set. Otherwise it writes up to five separate logs,
        /// in this order: use-count flag, event count, gate, use-time flag, time. A log is written
        /// only for a property whose value differs from the captured one. Each log is indexed by
        /// the tube UID and keyed by the tube name. Old and new values are filled only when the
        /// factory returned the matching record type. Example: event count 10000 becomes 5000 with
        /// nothing else changed, giving one ModifyTubeEventCount log with old 10000 and new 5000.
        /// </summary>
        void AddAuditTrailLogs(ITube tube)
        {

            if (this.IsAuditTrail)
            {

                //UseRecordCriteriaEventCount(bool) UID(string)  User(ITube)
                if (m_useEventCount != tube.UseRecordCriteriaEventCount)
                {
                    IAuditTrailLog log = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.ModifyTubeUseEventCount);
                    log.Index.Add(tube.UID);
                    if (log.RecordKey is RecordInfo.RecordKeySingleString)
                    {
                        (log.RecordKey as RecordInfo.RecordKeySingleString).Key = tube.Name;
                    }
                    if (log.OldValue is RecordInfo.RecordValueSingleValue<bool>)
                    {
                        (log.OldValue as RecordInfo.RecordValueSingleValue<bool>).Value = m_useEventCount;
                    }
                    if (log.NewValue is RecordInfo.RecordValueSingleValue<bool>)
                    {
                        (log.NewValue as RecordInfo.RecordValueSingleValue<bool>).Value = tube.UseRecordCriteriaEventCount;
                    }
                    CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLog(log);
                }


                // RecordCriteriaEventCount(int) UID(string) User(ITube)
                if (m_eventCount != tube.RecordCriteriaEventCount)
                {
                    IAuditTrailLog log = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.ModifyTubeEventCount);
                    log.Index.Add(tube.UID);
                    if (log.RecordKey is RecordInfo.RecordKeySingleString)
                    {
                        (log.RecordKey as RecordInfo.RecordKeySingleString).Key = tube.Name;
                    }
                    if (log.OldValue is RecordInfo.RecordValueSingleValue<int>)
                    {
                        (log.OldValue as RecordInfo.RecordValueSingleValue<int>).Value = m_eventCount;
                    }
                    if (log.NewValue is RecordInfo.RecordValueSingleValue<int>)
                    {
                        (log.NewValue as RecordInfo.RecordValueSingleValue<int>).Value = tube.RecordCriteriaEventCount;
                    }
                    CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLog(log);
                }

                // CriteriaGateName(string) UID(string) User(ITube)
                if (!string.Equals(m_gateID, tube.CriteriaGateNameUID,StringComparison.OrdinalIgnoreCase))
                {

                    IAuditTrailLog log = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.ModifyTubeGateName);

                    log.Index.Add(tube.UID);
                    if (log.RecordKey is RecordInfo.RecordKeySingleString)
                    {
                        (log.RecordKey as RecordInfo.RecordKeySingleString).Key = tube.Name;
                    }
                    if (log.OldValue is RecordInfo.RecordValueSingleValue<string>)
                    {
                        (log.OldValue as RecordInfo.RecordValueSingleValue<string>).Value = m_gateName;
                    }
                    if (log.NewValue is RecordInfo.RecordValueSingleValue<string>)
                    {
                        (log.NewValue as RecordInfo.RecordValueSingleValue<string>).Value = tube.CriteriaGateName;
                    }
                    CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLog(log);
                }

                // UseRecordCriteriaTime(bool) UID(string) User(ITube)
                if (m_useTime != tube.UseRecordCriteriaTime)
                {
                    IAuditTrailLog log = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.ModifyTubeUseTime);
                    log.Index.Add(tube.UID);
                    if (log.RecordKey is RecordInfo.RecordKeySingleString)
                    {
                        (log.RecordKey as RecordInfo.RecordKeySingleString).Key = tube.Name;
                    }
                    if (log.OldValue is RecordInfo.RecordValueSingleValue<bool>)
                    {
                        (log.OldValue as RecordInfo.RecordValueSingleValue<bool>).Value = m_useTime;
                    }
                    if (log.NewValue is RecordInfo.RecordValueSingleValue<bool>)
                    {
                        (log.NewValue as RecordInfo.RecordValueSingleValue<bool>).Value = tube.UseRecordCriteriaTime;
                    }
                    CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLog(log);
                }

                // RecordCriteriaTime_Second(int) UID(string) User(ITube)
                if (m_time_Second != tube.RecordCriteriaTime_Second)
                {
  
                    // Time is compared as whole seconds. For example, 60 becoming 120 logs old 60
                    // and new 120.
                    IAuditTrailLog log = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.ModifyTubeTime);
                    log.Index.Add(tube.UID);
                    if (log.RecordKey is RecordInfo.RecordKeySingleString)
                    {
                        (log.RecordKey as RecordInfo.RecordKeySingleString).Key = tube.Name;
                    }
                    if (log.OldValue is RecordInfo.RecordValueSingleValue<int>)
                    {
                        (log.OldValue as RecordInfo.RecordValueSingleValue<int>).Value = m_time_Second;
                    }
                    if (log.NewValue is RecordInfo.RecordValueSingleValue<int>)
                    {
                        (log.NewValue as RecordInfo.RecordValueSingleValue<int>).Value = tube.RecordCriteriaTime_Second;
                    }
                    CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLog(log);
                }
            }
        }
    }
}
