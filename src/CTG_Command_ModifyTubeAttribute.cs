/*
 * Applies a new name, remarks and sample ID to one tube, changing only the values that differ from
 * what the tube already holds. Each change gets its own audit-trail entry, keyed by the tube's
 * name before the edit and indexed by its UID. The edits are bracketed by the manager's
 * BeginSaveTubeText and EndSaveTubeText calls. A rename is saved to file through the manager,
 * while other edits only set the tube's text-changed flag. Undo and serialization do nothing.
 */
using System;
using CMN_Command;
using CTG_AuditTrail_EDC;
using static CTG_AuditTrail_EDC.RecordInfo;
using CTG_MessageNotify;

namespace EldaTec
{
    internal class CTG_Command_ModifyTubeAttribute : CMN_Command.CMN_Command, ICommand_ModifyTubeAttribute
    {
        private ITube m_Tube;
        private ITubeManage m_TubeManage;
        private string m_strTubeName;
        private string m_strTubeRemarks;
        /// <summary>
        /// Holds the sample ID to write. If a caller leaves it unset it stays null, and null
        /// differs from any non-null SampleNO, so callers must fill all three values and not only
        /// the one they change.
        /// </summary>
        private string m_SampleID;    

        //样本id
        public string SampleID
        {
            get { return m_SampleID; }
            set { m_SampleID = value; }
        }

        /// <summary>
        /// Turns audit logging on by default; every branch of Do checks IsAuditTrail before writing
        /// an entry.
        /// </summary>
        public CTG_Command_ModifyTubeAttribute()
        {
            IsUserModify = true;
            IsAuditTrail = true;
        }

        /// <summary>
        /// 管名
        /// </summary>
        public string StrTubeName
        {
            get { return m_strTubeName; }
            set { m_strTubeName = value; }
        }

        /// <summary>
        /// 备注
        /// </summary>
        public string StrTubeRemarks
        {
            get { return m_strTubeRemarks; }
            set { m_strTubeRemarks = value; }
        }

        /// <summary>
        /// 要修改的管
        /// </summary>
        public ITube Tube
        {
            get { return m_Tube; }
            set { m_Tube = value; }
        }

        public ITubeManage TubeManage
        {
            get { return m_TubeManage; }
            set { m_TubeManage = value; }
        }

        /// <summary>
        /// Requires Tube to be set and throws otherwise; TubeManage is used without a check and
        /// must also be set.
        /// </summary>
        public override void Do()
        {
            if (m_Tube == null)
            {
                throw new Exception("Command need prepare Tube!");
            }

            // Captured before any edit, so every entry keys on the pre-rename name and the rename
            // entry can use it as the old value.
            string oldTubeName = m_Tube.Name;

            //判断备注是否修改
            if (!string.Equals(m_Tube.TubeInfo.Remarks, m_strTubeRemarks, StringComparison.CurrentCulture))
            {
                //备注是否改变
                string oldValue = m_Tube.TubeInfo.Remarks;

                m_Tube.TubeInfo.Remarks = m_strTubeRemarks;

                //写审计跟踪
                if (IsAuditTrail)
                {
                    IAuditTrailLog log = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.TubeRemarkChange);

                    log.Index.Add(m_Tube.UID);

                    var record = log.RecordKey as RecordKeySingleString;

                    if (record != null)
                    {
                        record.Key = oldTubeName;
                    }

                    var oldCase = log.OldValue as RecordValueSingleValue<String>;

                    if (oldCase != null)
                    {
                        oldCase.Value = oldValue;
                    }

                    var newCase = log.NewValue as RecordValueSingleValue<String>;

                    if (newCase != null)
                    {
                        newCase.Value = m_strTubeRemarks;
                    }

                    CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLog(log);
                }
            }

            //样本编号
            bool isSampleIDChanged = false;
            // isSampleIDChanged records only a sample ID change; it is read only when the name stays the
            // same, to send the sample-ID notification.
            if (!string.Equals(m_Tube.SampleNO, m_SampleID, StringComparison.CurrentCulture))
            {
                string oldValue = m_Tube.SampleNO;

                m_Tube.SampleNO = m_SampleID;

                //写审计跟踪
                if (IsAuditTrail)
                {
                    IAuditTrailLog log = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.SampleIDChange);

                    log.Index.Add(m_Tube.UID);

                    var record = log.RecordKey as RecordKeySingleString;

                    if (record != null)
                    {
                        record.Key = oldTubeName;
                    }

                    var oldCase = log.OldValue as RecordValueSingleValue<String>;

                    if (oldCase != null)
                    {
                        oldCase.Value = oldValue;
                    }

                    var newCase = log.NewValue as RecordValueSingleValue<String>;

                    if (newCase != null)
                    {
                        newCase.Value = m_SampleID;
                    }

                    CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLog(log);
                }

                isSampleIDChanged = true;
            }

            // Remarks and sample ID are already assigned at this point; only the name edit happens
            // inside the save bracket.
            m_TubeManage.BeginSaveTubeText();
            // The name is compared ordinally, while remarks and sample ID use the current
            // culture's comparison.
            if (!string.Equals(m_Tube.Name, m_strTubeName, StringComparison.Ordinal))
            {
                m_Tube.Name = m_strTubeName;

                //写审计跟踪
                if (IsAuditTrail)
                {
                    IAuditTrailLog log = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.TubeAliasChange);

                    log.Index.Add(m_Tube.UID);

                    var record = log.RecordKey as RecordKeySingleString;

                    if (record != null)
                    {
                        record.Key = oldTubeName;
                    }

                    var oldCase = log.OldValue as RecordValueSingleValue<String>;

                    if (oldCase != null)
                    {
                        oldCase.Value = oldTubeName;
                    }

                    var newCase = log.NewValue as RecordValueSingleValue<String>;

                    if (newCase != null)
                    {
                        newCase.Value = m_strTubeName;
                    }

                    CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLog(log);
                }

                // A rename is written to file and announced with EM_TUBE_NAME_CHANGED; in this
                // branch no sample-ID notification is sent, even if the sample ID also changed.
                m_TubeManage.SaveTubeNameChangedToFile(m_Tube);

                m_Tube.Notify((int) MessageID.EM_TUBE_NAME_CHANGED);
            }
            else
            {
                // With the name unchanged the tube is only flagged as changed, and this happens
                // even when nothing differed at all.
                m_TubeManage.SetTubeTextChangedFlag(m_Tube);

                if (isSampleIDChanged)
                {
                    m_Tube.Notify((int) MessageID.EM_TUBE_SAMPLEID_CHANGED);
                }
            }
            m_TubeManage.EndSaveTubeText();
        }

        public override void Undo()
        {
        }

        public override void Serialize(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
        }

        public override void Deserialize(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
        }
    }
}
