/*
 * Resets a tube's acquisition results and saves the tube. Do zeroes volume, concentration, Abort,
 * Lost, Total and the collecting abort scale. It also resets begin time, append history and signal
 * values, and marks the tube as neither recorded nor FCS-imported. It then saves the tube through
 * TubeManage. Undo is empty, so once SaveTube runs the old values cannot be restored through this
 * command.
 */
using CMN_Command;
using System;
using System.IO;
using System.Runtime.Serialization;
namespace EldaTec
{
    class CTG_Command_ClearEvent : CMN_Command.CMN_Command, ICommand_ClearEvent
    {
        /// <summary>
        /// Tube管理
        /// </summary>
        ITubeManage m_TubeManage;
        /// <summary>
        /// Tube
        /// </summary>
        ITube m_Tube;

        /// <summary>
        /// Marked as a user modification but not undoable here, since Undo does nothing.
        /// </summary>
        public CTG_Command_ClearEvent()
            : base()
        {
            // 是否用户修改
            IsUserModify = true;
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
            // Both dependencies are checked before any field changes, so a missing one leaves the
            // tube untouched.
            if (m_TubeManage == null)
            {
                throw new Exception("Command need prepare TubeManage!");
            }
            if (m_Tube == null)
            {
                throw new Exception("Command need prepare Tube!");
            }

            // All resets happen in memory first; nothing is saved until SaveTube at the end.
            m_Tube.IsLoadData = true;
            m_Tube.IsRecord = false;
            m_Tube.TubeInfo.IsFCSImport = false;
            m_Tube.TubeInfo.Volume = 0;
            m_Tube.TubeInfo.Concentration = 0;
            // Begin time is reset to DateTime.MinValue.
            m_Tube.TubeInfo.BeginTime = DateTime.MinValue;
            m_Tube.TubeInfo.Abort = 0;
            m_Tube.TubeInfo.Lost = 0;
            // Clear empties the existing history list in place rather than replacing it.
            m_Tube.TubeInfo.ListAppendHistory.Clear();
            m_Tube.TubeInfo.Total = 0;
            m_Tube.CollectingAbortScale = 0;
            m_Tube.ClearSignalValue();


            // Saved last, so the stored tube reflects every reset above.
            m_TubeManage.SaveTube(m_Tube);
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
