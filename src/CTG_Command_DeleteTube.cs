/*
 * Deletes one tube from the tube manager and logs the deletion in the audit trail with the tube's
 * UID and name. TubeManage and Tube must be set before Do. If the manager does not hold the tube,
 * nothing is deleted and nothing is logged. Undo does nothing.
 */
using System.Runtime.Serialization;
using System.IO;
using CTG_MessageNotify;
using CTG_AuditTrail_EDC;
using CMN_Patterns.Observer;

namespace EldaTec
{
    internal class CTG_Command_DeleteTube : CMN_Command.CMN_Command, ICommand_DeleteTube
    {
        private ITube m_Tube = null;
        private ITubeManage m_TubeManage = null;

        /// <summary>
        /// An audited user edit that blocks input.
        /// </summary>
        public CTG_Command_DeleteTube()
        {
            this.IsUserModify = true;
            this.IsNeedBlockUserInput = true;
            this.IsAuditTrail = true;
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
            if (this.m_TubeManage == null)
            {
                throw new System.Exception("Command need prepare TubeManage!");
            }

            if (this.m_Tube == null)
            {
                throw new System.Exception("Command need prepare Tube!");
            }

            // Because existence is checked first, a repeated Do or a tube already removed passes
            // without error.
            if (this.m_TubeManage.IsExist(m_Tube))
            {
                this.m_TubeManage.Delete(m_Tube);

                if (this.IsAuditTrail)
                {
                    IAuditTrailLog tmp = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.DeleteTube);

                    // The tube object is still read after Delete, so the log uses the removed
                    // tube's UID and name.
                    tmp.Index.Add(this.m_Tube.UID);

                    RecordInfo.RecordKeySingleString tmpKey = tmp.RecordKey as RecordInfo.RecordKeySingleString;
                    if (tmpKey != null)
                    {
                        tmpKey.Key = this.m_Tube.Name;
                    }

                    CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLog(tmp);
                }
            }
        }

        /// <summary>
        /// Empty: a deleted tube is not restored.
        /// </summary>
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
