/*
 * Changes one channel's detector gain in the current tube's area and height compensation matrices
 * and recomputes compensation, but only when the tube follows gain changes. The current tube is
 * taken from the manager at each call. Both Do and Undo first require that both matrices contain
 * the channel.
 */
using System;
using CMN_Command;
using CTG_MessageNotify;

namespace EldaTec
{
    internal class CTG_Command_SetGain : CMN_Command.CMN_Command, ICommand_SetGain
    {
        private String m_ChannelName = String.Empty;
        private int m_GainBefore;
        private int m_GainAfter;

        private ITubeManage m_TubeManage;

        public CTG_Command_SetGain()
        {
            this.IsUserModify = true;
            this.m_IsCanUndo = false;
        }

        public string ChannelName
        {
            get { return m_ChannelName; }
            set { m_ChannelName = value; }
        }

        public int GainBefore
        {
            get { return m_GainBefore; }
            set { m_GainBefore = value; }
        }

        public int GainAfter
        {
            get { return m_GainAfter; }
            set { m_GainAfter = value; }
        }

        public ITubeManage TubeManage
        {
            set { m_TubeManage = value; }
        }

        /// <summary>
        /// With no current tube it does nothing; if either matrix lacks the channel it only marks
        /// the tube's text as changed.
        /// </summary>
        public override void Do()
        {
            ITube CurTube = this.CurrentTube;
            if (CurTube == null)
            {
                return;
            }

            if (false == this.CheckParam())
            {
                m_TubeManage.SetTubeTextChangedFlag(CurTube);
                return;
            }

            CurTube.CheckCompensationInfo();

            // Tubes whose IsFollow is false are left untouched and are not marked.
            if (CurTube.TubeInfo.IsFollow)
            {
                // The caller's GainBefore is replaced by the gain the area matrix holds, which
                // Undo later restores. For example, with 500 stored and GainAfter 520 both
                // matrices move to 520, while with GainAfter 500 Do returns without any change.
                m_GainBefore = CurTube.CompensationInfoArea.FindGain(m_ChannelName);

                if (m_GainAfter == m_GainBefore)
                {
                    return;
                }

                CurTube.CompensationInfoArea.SetGainAndUpdateCompensation(m_ChannelName, m_GainAfter);
                CurTube.CompensationInfoHeight.SetGainAndUpdateCompensation(m_ChannelName, m_GainAfter);
                // Both matrices get the new gain before either is recomputed, and the change is
                // announced only after both are recomputed.
                CurTube.CompensationInfoHeight.CalcCompensationData();
                CurTube.CompensationInfoArea.CalcCompensationData();

                //等待界面接受消息后进行刷新
                CurTube.Notify((int)MessageID.EM_TUBE_COMPENSATION_CHANGED);

                m_TubeManage.SetTubeTextChangedFlag(CurTube);
            }
        }

        /// <summary>
        /// Reapplies the GainBefore saved by Do to both matrices; unlike Do, it does not mark the
        /// tube's text as changed.
        /// </summary>
        public override void Undo()
        {
            if (false == this.CheckParam())
            {
                return;
            }

            ITube CurTube = this.CurrentTube;
            if (CurTube.TubeInfo.IsFollow)
            {
                if (m_GainAfter == m_GainBefore)
                {
                    return;
                }

                CurTube.CompensationInfoArea.SetGainAndUpdateCompensation(m_ChannelName, m_GainBefore);
                CurTube.CompensationInfoHeight.SetGainAndUpdateCompensation(m_ChannelName, m_GainBefore);
                CurTube.CompensationInfoHeight.CalcCompensationData();
                CurTube.CompensationInfoArea.CalcCompensationData();

                //等待界面接受消息后进行刷新
                CurTube.Notify((int)MessageID.EM_TUBE_COMPENSATION_CHANGED);
            }
        }

        public override void Serialize(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
        }

        public override void Deserialize(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
        }

        /// <summary>
        /// 检查输入参数
        /// </summary>
        /// <returns></returns>
        private bool CheckParam()
        {
            ITube CurTube = this.CurrentTube;
            if (CurTube == null)
            {
                return false;
            }

            if (false == CurTube.CompensationInfoArea.IsMatrixContainChannelName(m_ChannelName))
            {
                return false;
            }

            if (false == CurTube.CompensationInfoHeight.IsMatrixContainChannelName(m_ChannelName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the manager's current tube only when the manager is set, has a current tube, and
        /// its CurrentObject is null or itself a tube; otherwise returns null.
        /// </summary>
        private ITube CurrentTube
        {
            get
            {
                ITubeManage tubeManage = m_TubeManage;
                if (tubeManage != null
                    && tubeManage.Current != null
                    && (null == tubeManage.CurrentObject || tubeManage.CurrentObject is ITube))
                {
                    return tubeManage.Current;
                }
                return null;
            }
        }
    }
}
