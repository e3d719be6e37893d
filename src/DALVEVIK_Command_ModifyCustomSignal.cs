/*
 * Renames one custom signal on a tube and replaces its formula, then sets the tube's text-changed
 * flag through the tube manager. Tube, SignalNameOld, SignalName and Formula must all be set
 * before Do. Undo, Serialize and Deserialize have empty bodies.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using CMN_Patterns.Observer;
using CTG_Cytometer_RDC;
using CTG_Signal_RDC;
using CTG_Tube_RDC.ParamRelation;

namespace EldaTec
{
    class CTG_Command_ModifyCustomSignal : CMN_Command.CMN_Command, ICommand_ModifyCustomSignal
    {
        private string m_SignalNameOld = string.Empty;
        private string m_SignalName = string.Empty;
        private string m_Formula = string.Empty;
        private ITube m_Tube;
        private ITubeManage m_TubeManage;

        public ITubeManage TubeManage
        {
            get { return m_TubeManage; }
            set { m_TubeManage = value; }
        }

        public ITube Tube
        {
            get { return m_Tube; }
            set { m_Tube = value; }
        }

        public string SignalNameOld
        {
            get { return m_SignalNameOld; }
            set { m_SignalNameOld = value; }
        }

        public string SignalName
        {
            get { return m_SignalName; }
            set { m_SignalName = value; }
        }

        public string Formula
        {
            get { return m_Formula; }
            set { m_Formula = value; }
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        public CTG_Command_ModifyCustomSignal()
        {
            this.IsUserModify = true;
        }
        /// <summary>
        /// 命令执行函数
        /// </summary>
        public override void Do()
        {
            // Every required input is checked before anything is touched, so a missing value
            // throws without changing the tube. An empty string is treated the same as null.
            if (m_Tube == null)
            {
                throw new Exception("Command need prepare Tube!");
            }

            if (string.IsNullOrEmpty(m_SignalName))
            {
                throw new Exception("Command need prepare SignalName!");
            }

            if (string.IsNullOrEmpty(m_SignalNameOld))
            {
                throw new Exception("Command need prepare SignalNameOld!");
            }

            if (string.IsNullOrEmpty(m_Formula))
            {
                throw new Exception("Command need prepare Formula!");
            }

            // The old name picks the signal to update, and the new name and formula become its new
            // info.
            m_Tube.ModifyCustomSignalInfo(m_SignalNameOld, m_SignalName, m_Formula);
            // TubeManage is not among the checks above, so it must also be set or this call throws
            // after the tube is already changed.
            m_TubeManage.SetTubeTextChangedFlag(m_Tube);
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
