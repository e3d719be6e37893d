/*
 * Copies only channel labels from the source tube's used fluorescence channels onto the matching
 * channels of each target tube. Channel names and enabled flags are left alone. Each changed label
 * is logged before it is overwritten. Each target's signal list and custom parameters are then
 * rebuilt, the tube is flagged as changed, and it is notified with LabelApplyed. Entries collect
 * in m_listAuditTrailLogs and are submitted in one batch after all tubes.
 */
using CMN_Command;
using CTG_AuditTrail_EDC;
using CTG_Cytometer_RDC;
using CTG_MessageNotify;
using CTG_Signal_RDC;
using System.Collections.Generic;
using CMN_Patterns.Observer;


namespace EldaTec
{
    class CTG_Command_ApplyLabelSettingToTubes : CMN_Command.CMN_Command, ICommand_ApplyLabelSettingToTubes
    {
        public CTG_Command_ApplyLabelSettingToTubes()
            : base()
        {
            // With IsAuditTrail true, AddSetChannelLableLog creates entries and the batch is
            // submitted at the end of Do.
            IsAuditTrail = true;
            IsUserModify = true;
        }

        public ITube TubeSource
        {
            get;
            set;
        }

        public List<ITube> ListTargetTubes
        {
            get;
            set;
        }

        public ITubeManage TubeManage
        {
            get;
            set;
        }

        /// <summary>
        /// Filled by AddSetChannelLableLog across all target tubes during Do, and read once at its
        /// end.
        /// </summary>
        List<IAuditTrailLog> m_listAuditTrailLogs = new List<IAuditTrailLog>();

        public override void Do()
        {
            // 获取源Tube中荧光通道对象列表
            List<CytometerChannel> listUsedChannel = CTG_TubeApplyRules.GetUsedFluorescenceChannel(TubeSource.TubeInfo.CytometerInfo);

            // 遍历目标Tube
            foreach (ITube tube in ListTargetTubes)
            {
                // Only channels in the set returned by GetUsedFluorescenceChannel for the source
                // are copied; other source channels are ignored.
                foreach (CytometerChannel channel in listUsedChannel)
                {
                    // 修改目标Tube中对应通道Label状态
                    CytometerChannel cytometerChannel = tube.TubeInfo.CytometerInfo.FindChannel(channel.Channel.ChannelName);                    
                    // The extra check compares names ignoring case, so for example "FL1" and "fl1"
                    // count as the same channel.
                    if (cytometerChannel != null && string.Equals(cytometerChannel.Channel.ChannelName, channel.Channel.ChannelName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // 添加记录通道Label更改用的审计追踪记录
                        AddSetChannelLableLog(tube, cytometerChannel, channel.Label);

                        // Assigned after the log call, because the helper takes the target's
                        // current label as the old value and skips unchanged ones.
                        cytometerChannel.Label = channel.Label;
                    }
                }
                //更新目标Tube的上皮信号状态
                tube.TubeInfo.CytometerInfo.UpdateListSignal();
                // 更新Tube的上皮信号参数
                tube.TubeInfo.ListSignal = tube.TubeInfo.CytometerInfo.ListSignal;

                //检查自定义参数设定是否合法，不合法则删除
                List<CustomSignalInfo> listValidCustomSignal = tube.CheckVaildCustomSignal(tube.TubeInfo.ListCustomSignal);
                // Custom signals are revalidated after the labels change and invalid ones dropped,
                // then parameters are recomposed and compensation is checked.
                tube.TubeInfo.ListCustomSignal = listValidCustomSignal;
                //更新Tube的参数
                tube.ComposeListSignal();
                //检查补偿状态
                tube.CheckCompensationInfo();

                // TubeManage must be set before Do, or this line throws NullReferenceException.
                TubeManage.SetTubeTextChangedFlag(tube);

                //修改通道状态后通知
                tube.Notify((int)EnumTubeEvent.LabelApplyed);
            }

            // 记录审计追踪
            if (IsAuditTrail && m_listAuditTrailLogs.Count > 0)
            {
                // One AddAuditTrailLogs call covers every target tube, and only when at least one
                // label changed.
                CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLogs(m_listAuditTrailLogs);
            }
        }

        #region 内部方法        
        // 添加记录通道Label更改用的审计追踪记录
        private void AddSetChannelLableLog(ITube tube, CytometerChannel channel, string channelLable)
        {
            if (IsAuditTrail)
            {
                // Using object.Equals, two null labels count as equal and log nothing, while null
                // against a string logs an entry.
                if (!Equals(channel.Label, channelLable))
                {
                    IAuditTrailLog auditTrailLog = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.ChangeChannelLabel);

                    auditTrailLog.Index.Add(tube.UID);
                    auditTrailLog.Index.Add(channel.Channel.ChannelID.ToString());

                    if (auditTrailLog.RecordKey is RecordInfo.RecordKeyDoubleString)
                    {
                        (auditTrailLog.RecordKey as RecordInfo.RecordKeyDoubleString).Key1 = tube.Name;
                        (auditTrailLog.RecordKey as RecordInfo.RecordKeyDoubleString).Key2 = channel.Channel.ChannelName;
                    }
                    if (auditTrailLog.OldValue is RecordInfo.RecordValueSingleValue<string>)
                    {
                        (auditTrailLog.OldValue as RecordInfo.RecordValueSingleValue<string>).Value = channel.Label;
                    }
                    if (auditTrailLog.NewValue is RecordInfo.RecordValueSingleValue<string>)
                    {
                        (auditTrailLog.NewValue as RecordInfo.RecordValueSingleValue<string>).Value = channelLable;
                    }

                    m_listAuditTrailLogs.Add(auditTrailLog);
                }
            }
        }
        #endregion
    }
}
