/*
 *  在AutoPMT模式下，设置当前待采集管道电压值使用;
 *  采集过程中，采集器批量回传实际的电压值，更新DPMT模式下的补偿矩阵，供实时界面使用
 */

using System.Collections.Generic;
using CMN_Command;
using CTG_Cytometer_RDC;
using CTG_MessageNotify;

namespace EldaTec
{
    /// <summary>
    /// 设置电压命令
    /// </summary>
    internal class CTG_Command_SetGains : CMN_Command.CMN_Command, ICommand_SetGains
    {
        #region << 成 员 变 量 >>

        /// <summary>
        /// Set through the write-only TubeManage property.
        /// </summary>
        private ITubeManage m_TubeManage;

        #endregion << 成 员 变 量 >>

        #region << 属性 >>
        /// <summary>
        /// 需要修改电压值的管道
        /// </summary>
        public ITube Tube { get; set; }

        /// <summary>
        /// 当管中数据文件被外部应用程序占用打开时，是否需要弹出“保存管中样本信息失败”的提示窗口！
        /// 特例：1. 设置DPMT界面点击确认按钮时，存在需要弹出提示框的情况下，可以在调用该命令时将该属性设置为true
        ///       2. 当管流式数据文件读取过程中有可能发生此异常，将该属性设置为false
        /// </summary>
        public bool NeedShowSaveTubeFailedMessage { get; set; }

        /// <summary>
        /// The command cannot be undone, and NeedShowSaveTubeFailedMessage is true by default.
        /// </summary>
        public CTG_Command_SetGains()
        {
            this.IsUserModify = true;
            this.m_IsCanUndo = false;

            NeedShowSaveTubeFailedMessage = true;
        }

        /// <summary>
        /// 设置数据管理类
        /// </summary>
        public ITubeManage TubeManage
        {
            set { m_TubeManage = value; }
        }

        #endregion << 属性 >>

        /// <summary>
        /// Works on the given Tube, which need not be the current one, and does nothing when it is
        /// null.
        /// </summary>
        public override void Do()
        {
            if (Tube == null)
            {
                return;
            }

            if (!CheckParam())
            {
                m_TubeManage?.SetTubeTextChangedFlag(Tube);
                return;
            }

            Tube.CheckCompensationInfo();

            string channelName;
            int gain;

            CytometerInfo cytometerInfo = Tube.TubeInfo.CytometerInfo; // 当前管设置
            // The gain applied is the Gain stored on each channel of this tube, not a value passed
            // to the command.
            List<CytometerChannel> cytometerChannelList = cytometerInfo.ListChannels;//仪器获取的采样通道通道列表
            // Pushes every channel's gain into each matrix that contains that channel. Channels
            // absent from a matrix are skipped for that matrix, so a channel found only in the
            // area matrix changes only that one.
            for (int index = 0; index < cytometerChannelList.Count; ++index)
            {
                //遍历当前管通道，对比仪器实时设置值
                CytometerChannel cytometerChannel = cytometerChannelList[index];
                channelName = cytometerChannel.Channel.ChannelName;
                gain = cytometerChannel.Gain;
                //根据当前DPMT和实际电压的差异，更新补偿矩阵；
                if (Tube.CompensationInfoArea.IsMatrixContainChannelName(channelName))
                {
                    Tube.CompensationInfoArea.SetGainAndUpdateCompensation(channelName, gain);
                }

                if (Tube.CompensationInfoHeight.IsMatrixContainChannelName(channelName))
                {
                    Tube.CompensationInfoHeight.SetGainAndUpdateCompensation(channelName, gain);
                }
            }

            // Recomputing runs once after all gains are set, height before area, rather than once
            // per channel.
            Tube.CompensationInfoHeight.CalcCompensationData();
            Tube.CompensationInfoArea.CalcCompensationData();

            //等待界面接受消息后进行刷新
            Tube.Notify((int)MessageID.EM_TUBE_COMPENSATION_CHANGED);
            m_TubeManage.SetTubeTextChangedFlag(Tube);
        }

        public override void Undo()
        {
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
            if (m_TubeManage == null)
            {
                return false;
            }

            if (Tube == null)
            {
                return false;
            }

            return true;
        }
    }
}
