/*
 * Makes the tube TubeManage currently holds as Current its CollectTube as well. TubeManage must be
 * set, or Do throws a plain Exception. The command sets no user-modification or undo flags of its
 * own, and its Undo, Serialize and Deserialize are empty.
 */
using CMN_Command;
using System;
using System.IO;
using System.Runtime.Serialization;
namespace EldaTec
{
    class CTG_Command_SetCollectTubeWithCurrent : CMN_Command.CMN_Command, ICommand_SetCollectTubeWithCurrent
    {
        //  Tube管理
        ITubeManage m_TubeManage;

        /// <summary>
        /// Tube管理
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
        /// 执行
        /// </summary>
        public override void Do()
        {
            if (m_TubeManage == null)
            {
                throw new Exception("Command need prepare TubeManage!");
            }
            // Copies whatever Current holds, so a null Current makes CollectTube null too.
            m_TubeManage.CollectTube = m_TubeManage.Current;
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
