/*
 * Copies a tube into the tube manager's current group as a new tube, tags it with the operator,
 * group and sample ID, announces it with an Add notification and writes a copy entry to the audit
 * trail. Callers set TubeManage and Tube, and optionally CopyData, NewTubeName, SampleID and
 * CopyTubeForAutoRecord, before calling Do. The first Do creates the copy and remembers which tube
 * was current. A later Do on the same instance reuses that copy and only makes it current again.
 * Undo makes the remembered tube current again and leaves the copy in the manager.
 */
using System.Runtime.Serialization;
using System.IO;
using CMN_Command;
using CMN_Patterns.Observer;
using CTG_MessageNotify;
using CTG_AuditTrail_EDC;


namespace EldaTec
{
    internal class CTG_Command_CopyTube : CMN_Command.CMN_Command, ICommand_CopyTube
    {
        private ITubeManage m_TubeManage = null;
        /// <summary>
        /// current tube 
        /// </summary>
        private ITube m_Tube = null;
        /// <summary>
        /// Passed to ITubeManage.CopyTube to choose whether the source tube's data is copied along
        /// with it.
        /// </summary>
        private bool m_bCopyData = false;
        private string m_sampleID = string.Empty;
        /// <summary>
        /// The tube that was current before the first Do; Undo makes it current again.
        /// </summary>
        private ITube m_preCurrentTube = null;
        //新拷贝得到的Tube
        private ITube m_newTube = null;
        /// <summary>
        /// Left empty, Do asks the tube manager to generate a name for the group; once generated,
        /// the name is kept for this instance.
        /// </summary>
        private string m_NewTubeName = string.Empty;

        /// <summary>
        /// Marks the copy as an audited user edit that blocks input and can be undone; the
        /// auto-record flag starts false.
        /// </summary>
        public CTG_Command_CopyTube()
        {
            this.IsUserModify = true;
            this.IsNeedBlockUserInput = true;
            this.IsAuditTrail = true;
            this.IsCanUndo = true;
            this.CopyTubeForAutoRecord = false;
        }
        public ITubeManage TubeManage
        {
            get
            {
                return this.m_TubeManage;
            }
            set
            {
                this.m_TubeManage = value;
            }
        }

        public ITube Tube
        {
            get
            {
                return this.m_Tube;
            }
            set
            {
                this.m_Tube = value;
            }
        }

        public bool CopyData
        {
            get
            {
                return this.m_bCopyData;
            }
            set
            {
                this.m_bCopyData = value;
            }
        }


        public string NewTubeName
        {
            set
            {
                this.m_NewTubeName = value;
            }
        }
        public bool CopyTubeForAutoRecord { get; set; }
        public string SampleID
        {
            get
            {
                return this.m_sampleID;
            }
            set
            {
                this.m_sampleID = value;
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
            //如果是redo则使用以前创建的m_newTube
            if (this.m_newTube != null)
            {
                // Redo path: m_newTube is set only by a first Do, so a repeated Do makes the
                // existing copy current instead of creating a second tube or a second audit entry.
                Msg_Current_Tube_Parameter parameter = new Msg_Current_Tube_Parameter();
                parameter.Tube = this.m_newTube;
                m_TubeManage.SetCurrentWithPara(this.m_newTube, parameter);
                return;
            }
            // Notifications stay off while the copy is built and tagged, and come back on before
            // the explicit Add message below.
            Subject.AllowNotify = false;
            this.m_preCurrentTube = this.m_TubeManage.Current;

            if (string.IsNullOrEmpty(m_NewTubeName))
                this.m_NewTubeName = m_TubeManage.GenerateNewTubeName(this.m_TubeManage.GroupID);

            this.m_newTube = this.m_TubeManage.CopyTube(this.m_Tube, this.m_bCopyData,this.m_NewTubeName);
            this.m_newTube.TubeInfo.Operator = EldaTec_Factory.Operator;

            this.m_newTube.GroupID = this.m_TubeManage.GroupID;
            this.m_newTube.SampleNO = this.m_sampleID;
            Subject.AllowNotify = true;
            Msg_Tube_Add_Parameter parameterAdd = new Msg_Tube_Add_Parameter();
            parameterAdd.CopyTubeForAutoRecord = CopyTubeForAutoRecord;
            // Observers learn of the new tube through this Add message, which carries the
            // auto-record flag.
            this.m_newTube.Notify((int)EnumSubjectMessage.Add, parameterAdd);


            if (this.IsAuditTrail)
            {
                IAuditTrailLog tmp = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.CopyTube);

                tmp.Index.Add(this.m_Tube.UID);

                RecordInfo.RecordKeyDoubleString tmpKey = tmp.RecordKey as RecordInfo.RecordKeyDoubleString;
                if (tmpKey != null)
                {
                    tmpKey.Key1 = this.m_Tube.Name;
                    // Key2 is read from the last tube in the manager, which is taken to be the
                    // copy that was just added.
                    tmpKey.Key2 = this.m_TubeManage.GetDatabyIndex(this.m_TubeManage.DataCount - 1).Name;
                }

                //工作记录
                CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLog(tmp);
            }
        }

        /// <summary>
        /// If Do never ran past the redo check, no earlier tube was recorded and Undo does nothing.
        /// </summary>
        public override void Undo()
        {
            if (this.m_preCurrentTube != null)
            {
                Msg_Current_Tube_Parameter parameter = new Msg_Current_Tube_Parameter();
                parameter.Tube = this.m_preCurrentTube;
                this.m_TubeManage.SetCurrentWithPara(this.m_preCurrentTube, parameter);
            }
        }

        /// <summary>
        /// Empty: this command writes nothing to a serialized stream and reads nothing back.
        /// </summary>
        public override void Serialize(IFormatter formatter, Stream stream)
        {
        }
        public override void Deserialize(IFormatter formatter, Stream stream)
        {
        }
    }
}
