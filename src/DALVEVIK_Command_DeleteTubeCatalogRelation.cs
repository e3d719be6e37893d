/*
 * Removes a tube's parameter relations and, only when there were any, notifies ParameterChanged
 * through TubeManage. Both Tube and TubeManage must be set, or Do throws before changing anything.
 * The command is flagged to block user input, and Undo is empty.
 */
using CMN_Command;
using System.IO;
using System.Runtime.Serialization;
using CMN_Patterns.Observer;

namespace EldaTec
{
    class CTG_Command_DeleteTubeCatalogRelation : CMN_Command.CMN_Command, ICommand_DeleteTubeCatalogRelation
    {
        //  Tube
        ITube m_tube;

        // Tube管理
        ITubeManage m_tubeManage;

        public ITube Tube
        {
            get
            {
                return m_tube;
            }
            set
            {
                m_tube = value;
            }
        }

        public ITubeManage TubeManage
        {
            get
            {
                return m_tubeManage;
            }
            set
            {
                m_tubeManage = value;
            }
        }

        public CTG_Command_DeleteTubeCatalogRelation()
            : base()
        {
            // 是否用户修改
            IsUserModify = true;
            // 需要阻止用户输入
            IsNeedBlockUserInput = true;
        }

        /// <summary>
        /// 执行
        /// </summary>
        public override void Do()
        {
            // Both checks come first, so a missing dependency leaves the tube's relations intact.
            if (m_tube == null)
            {
                throw new System.Exception("Command need prepare Tube!");
            }
            if (m_tubeManage == null)
            {
                throw new System.Exception("Command need prepare TubeManage!");
            }

            // When the tube has no parameter relation, Do does nothing and sends no event, so
            // observers are not refreshed needlessly.
            if (m_tube.HaveParameterRelation)
            {
                m_tube.ClearRelation();

                // Sent after ClearRelation, so observers see the tube without relations.
                m_tubeManage.Notify((int)EnumTubeEvent.ParameterChanged);
            }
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
