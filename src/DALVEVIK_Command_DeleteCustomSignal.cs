/*
 * Removes one named custom parameter from a tube and flags the tube as changed through TubeManage.
 * Do checks Tube and SignalName before acting. TubeManage is not checked, so leaving it unset
 * fails only after the deletion has already happened.
 */
using CMN_Command;
using System;

namespace EldaTec
{
    class CTG_Command_DeleteCustomSignal : CMN_Command.CMN_Command, ICommand_DeleteCustomSignal
    {
        //  Tube
        ITube m_Tube;
        //  Tube管理
        ITubeManage m_TubeManage;

        public ITube Tube
        {
            get
            {
                return m_Tube;
            }
            set
            {
                m_Tube = value;
            }
        }

        public ITubeManage TubeManage
        {
            get
            {
                return m_TubeManage;
            }
            set
            {
                m_TubeManage = value;
            }
        }

        /// <summary>
        /// Starts empty, so Do throws until SignalName is given a non-empty name.
        /// </summary>
        string m_SignalName = string.Empty;
        /// <summary>
        /// 构造函数
        /// </summary>
        public CTG_Command_DeleteCustomSignal()
            : base()
        {

            // 是否用户修改
            IsUserModify = true;
        }

        /// <summary>
        /// 参数名称
        /// </summary>
        public string SignalName
        {
            get
            {
                return m_SignalName;
            }
            set
            {
                m_SignalName = value;
            }
        }

        /// <summary>
        /// 执行
        /// </summary>
        public override void Do()
        {
            if (m_Tube == null)
            {
                throw new Exception("Command need prepare Tube!");
            }
            // Both null and the empty string are rejected here.
            if (string.IsNullOrEmpty(m_SignalName))
            {
                throw new Exception("Command need prepare SignalName!");
            }

            // Deletion happens before the change flag is set, and an unset TubeManage then throws
            // NullReferenceException with the deletion already done.
            m_Tube.DeleteCustomSignalInfo(m_SignalName);
            m_TubeManage.SetTubeTextChangedFlag(m_Tube);
        }

        /// <summary>
        /// 撤消
        /// </summary>
        public override void Undo()
        {
        }

        /// <summary>
        /// 序列化
        /// </summary>
        /// <param name="formatter"></param>
        /// <param name="stream"></param>
        public override void Serialize(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
        }

        /// <summary>
        /// 反序列化
        /// </summary>
        /// <param name="formatter"></param>
        /// <param name="stream"></param>
        public override void Deserialize(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
        }
    }
}
