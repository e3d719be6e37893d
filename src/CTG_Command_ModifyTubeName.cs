/*
 * Renames a tube when the new name differs from the current one. It logs the old and new names in
 * the audit trail, writes the changed name to file through the tube manager and sends a
 * NameChanged notification. Tube must be set. The manager is not checked but is used for the save.
 * Undo does nothing.
 */
using System.Runtime.Serialization;
using System.IO;
using CTG_AuditTrail_EDC;
using CMN_Command;
using CMN_Patterns.Observer;

namespace EldaTec
{
    internal class CTG_Command_ModifyTubeName : CMN_Command.CMN_Command, ICommand_ModifyTubeName
    {
        private ITube m_Tube = null;
        private ITubeManage m_TubeManage = null;
        private string m_strTubeName;
        public CTG_Command_ModifyTubeName()
        {
            this.IsUserModify = true;
            IsAuditTrail = true;
        }
        public string TubeName
        {
            get
            {
                return this.m_strTubeName;
            }
            set
            {
                this.m_strTubeName = value;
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

            // string.Equals is ordinal and case-sensitive, so renaming "Tube1" to "tube1" counts
            // as a change; equal names, including two nulls, skip everything.
            if (string.Equals(m_Tube.Name, this.m_strTubeName) == false)
            {
                string oldTubeName = m_Tube.Name;
                // The name is set on the tube before logging and saving, so both see the new name.
                this.m_Tube.Name = this.m_strTubeName;

                if (this.IsAuditTrail)
                {
                    IAuditTrailLog tmp = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.ModifyTubeName);

                    tmp.Index.Add(this.m_Tube.UID);

                    RecordInfo.RecordKeySingleString tmpKey = tmp.RecordKey as RecordInfo.RecordKeySingleString;
                    if (tmpKey != null)
                    {
                        // The record key is the old name; the sample ID command keys on the tube's
                        // name instead.
                        tmpKey.Key = oldTubeName;
                    }

                    RecordInfo.RecordValueSingleValue<string> tmpOldValue = tmp.OldValue as RecordInfo.RecordValueSingleValue<string>;
                    if (tmpOldValue != null)
                    {
                        tmpOldValue.Value = oldTubeName;
                    }

                    RecordInfo.RecordValueSingleValue<string> tmpNewValue = tmp.NewValue as RecordInfo.RecordValueSingleValue<string>;
                    if (tmpNewValue != null)
                    {
                        tmpNewValue.Value = this.m_strTubeName;
                    }

                    CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLog(tmp);
                }
                // The file is saved after the audit entry is added, and observers are told last,
                // once the file holds the new name.
                this.m_TubeManage.SaveTubeNameChangedToFile(m_Tube);


                m_Tube.Notify((int)EnumSubjectMessage.NameChanged);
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
