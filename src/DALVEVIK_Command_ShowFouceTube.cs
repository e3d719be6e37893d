/*
 * Sends a ShowFocus event through TubeManage with the chosen tube as the event argument. No tube
 * data changes. The command cannot be undone and is flagged to block user input. Unlike most of
 * these commands, it does not set IsUserModify.
 */
using CMN_Command;
using System.IO;
using System.Runtime.Serialization;
using CMN_Patterns.Observer;
namespace EldaTec
{
    class CTG_Command_ShowFouceTube : CMN_Command.CMN_Command, ICommand_ShowFouceTube
    {
        /// <summary>
        /// Backing fields for TubeManage and Tube, which must be assigned before Do.
        /// </summary>
        ITubeManage m_TubeManage;
        ITube m_Tube;

        public CTG_Command_ShowFouceTube()
            : base()
        {        
            //命令是否可以撤销
            this.IsCanUndo = false;
            //需要阻止用户输入
            this.IsNeedBlockUserInput = true;
        }

        /// <summary>
        /// TubeManage
        /// </summary>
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
        /// Tube
        /// </summary>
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

        /// <summary>
        /// 执行
        /// </summary>
        public override void Do()
        {
            // There is no null check: an unset TubeManage throws NullReferenceException, while a
            // null Tube is passed on as the event argument.
            m_TubeManage.Notify((int)EnumTubeEvent.ShowFocus, m_Tube);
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
        public override void Serialize(IFormatter formatter, Stream stream)
        {
        }

        /// <summary>
        /// 反序列化
        /// </summary>
        /// <param name="formatter"></param>
        /// <param name="stream"></param>
        public override void Deserialize(IFormatter formatter, Stream stream)
        {
        }

    }
}
