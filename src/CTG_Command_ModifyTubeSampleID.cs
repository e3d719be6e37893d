/*
 * Changes a tube's sample ID when it differs from the new value. It logs the old and new IDs under
 * the tube's name, marks the tube's text as changed and sends a SampleIDChange notification. Tube
 * must be set; the manager is used without a null check. Undo does nothing.
 */
using CTG_AuditTrail_EDC;
using CMN_Command;
using CMN_Patterns.Observer;
using System;
using System.Runtime.Serialization;
using System.IO;

namespace EldaTec
{
    internal class CTG_Command_ModifyTubeSampleID : CMN_Command.CMN_Command, ICommand_ModifyTubeSampleID
    {
        private ITube m_Tube = null;
        private ITubeManage m_TubeManage = null;
        private string m_strSampleID;
        public CTG_Command_ModifyTubeSampleID()
        {
            this.IsUserModify = true;
            IsAuditTrail = true;
        }
        public string SampleID
        {
            get
            {
                return this.m_strSampleID;
            }
            set
            {
                m_strSampleID = value;
            }
        }
        public ITube Tube
        {
            set
            {
                this.m_Tube = value;
            }
            get
            {
                return this.m_Tube;
            }
        }

        public ITubeManage TubeManage
        {
            set
            {
                this.m_TubeManage = value;
            }
            get
            {
                return this.m_TubeManage;
            }
        }

        public override void Do()
        {
            if (this.m_Tube == null)
            {
                throw new System.Exception("Command need prepare Tube!");
            }

            // A culture-aware String.Compare returns 0 for equal strings and ranks null below any
            // string, so going from null to "A" counts as a change while null to null does not.
            if (string.Compare(m_Tube.TubeInfo.SampleNo, this.m_strSampleID, StringComparison.CurrentCulture) != 0)
            {
                // The old value is read from the tube's SampleNO property before it is
                // overwritten.
                string oldSampleID = m_Tube.SampleNO;
                this.m_Tube.SampleNO = this.m_strSampleID;
                if (this.IsAuditTrail)
                {
                    IAuditTrailLog tmp = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.ModifyTubeSampleID);

                    tmp.Index.Add(this.m_Tube.UID);

                    RecordInfo.RecordKeySingleString tmpKey = tmp.RecordKey as RecordInfo.RecordKeySingleString;
                    if (tmpKey != null)
                    {
                        // The key is the tube's name, which this command does not change.
                        tmpKey.Key = this.m_Tube.Name;
                    }

                    RecordInfo.RecordValueSingleValue<string> tmpOldValue = tmp.OldValue as RecordInfo.RecordValueSingleValue<string>;
                    if (tmpOldValue != null)
                    {
                        tmpOldValue.Value = oldSampleID;
                    }

                    RecordInfo.RecordValueSingleValue<string> tmpNewValue = tmp.NewValue as RecordInfo.RecordValueSingleValue<string>;
                    if (tmpNewValue != null)
                    {
                        tmpNewValue.Value = this.m_strSampleID;
                    }

                    CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLog(tmp);
                }
                // Nothing is written to file here; the manager only flags the tube's text as
                // changed.
                this.m_TubeManage.SetTubeTextChangedFlag(m_Tube);

                m_Tube.Notify((int)EnumSubjectMessage.SampleIDChange);
            }
        }

        public override void Undo()
        {

        }


        public override void Serialize(IFormatter formatter, Stream stream)
        {
        }

        public override void Deserialize(IFormatter formatter, Stream stream)
        {
        }
    }
}
