/*
 * Copies fluorescence channel settings from TubeSource onto every tube in ListTargetTubes. The
 * settings copied are channel name, enabled flag and label. Do first gathers the source's used
 * channels and all its fluorescence channels. It then makes three passes over each target tube,
 * rebuilds that tube's signal and custom-parameter lists, flags it as changed and notifies
 * Applyed. Each Add*Log helper reads the current target value as the old value and skips unchanged
 * values, so it must run before the assignment it records. Entries gather in m_listAuditTrailLogs
 * and are submitted in one batch after the last tube.
 */
using CMN_Command;
using CTG_AuditTrail_EDC;
using CTG_Cytometer_RDC;
using CTG_Signal_RDC;
using System;
using System.Collections.Generic;
using CTG_Tube_RDC;
using CMN_Patterns.Observer;
using CTG_MessageNotify;
namespace EldaTec
{
    class CTG_Command_ApplyChannelSettingToTubes : CMN_Command.CMN_Command, ICommand_ApplyChannelSettingToTubes
    {
        public CTG_Command_ApplyChannelSettingToTubes()
            : base()
        {
            // With IsAuditTrail true the three log helpers create entries; if it is set false, no
            // entries are built and the batch submit at the end of Do is skipped.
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
        /// Shared by the three log helpers for the length of one Do; an entry is added only when a
        /// value actually changes.
        /// </summary>
        List<IAuditTrailLog> m_listAuditTrailLogs = new List<IAuditTrailLog>();

        public override void Do()
        {
            // Cleared first so that running Do again on the same instance does not resubmit
            // entries from an earlier run.
            m_listAuditTrailLogs.Clear();

            //获取源Tube中荧光通道对象列表
            List<CytometerChannel> listChannel = new List<CytometerChannel>();
            // listUsedChannel is the set chosen by GetUsedFluorescenceChannel, while listChannel
            // below holds every fluorescence channel of the source, so the second pass can reach
            // source channels outside that set.
            List<CytometerChannel> listUsedChannel = CTG_TubeApplyRules.GetUsedFluorescenceChannel(TubeSource.TubeInfo.CytometerInfo);
            //收集源Tube中的荧光通道
            foreach (CytometerChannel channel in TubeSource.TubeInfo.CytometerInfo.ListChannels)
            {
                // Only fluorescence channels are collected; other channels of the source are never
                // copied by this command.
                if (channel.IsFluorescence())
                {
                    listChannel.Add(channel);
                }
            }
            //遍历目标Tube
            foreach (ITube tube in ListTargetTubes)
            {
                //获取目标Tube中不使用的通道对象列表
                List<CytometerChannel> listUnusedChannel = CTG_TubeApplyRules.GetExcludeFluorescenceChannel(tube.TubeInfo.CytometerInfo, listUsedChannel);

                #region 应用设置正在使用中的通道
                // First pass: each channel in the source's used set is matched on the target by
                // channel ID, so a target channel under another name takes the source's name; an
                // ID the target lacks gives null and is skipped.
                foreach (CytometerChannel channel in listUsedChannel)
                {
                    //修改对应通道状态
                    CytometerChannel cytometerChannel = tube.TubeInfo.CytometerInfo.FindChannel(channel.Channel.ChannelID);
                    if (cytometerChannel != null)
                    {
                        // signalChannel is the target's own Channel object, renamed in place; each
                        // log call comes before its assignment because the helper compares the
                        // still-unchanged target value with the new one, so swapping them would
                        // log nothing.
                        Channel signalChannel = cytometerChannel.Channel;
                        // 添加记录通道设置更改用的审计追踪记录
                        AddSetChannelNameLog(tube, cytometerChannel, channel.Channel.ChannelName);
                        // 通道名称
                        signalChannel.ChannelName = channel.Channel.ChannelName;
                        // 添加记录使用/停用通道更改用的审计追踪记录
                        AddSetChannelUsedLog(tube, cytometerChannel, channel.UseFluorescence);
                        // 是否启用
                        cytometerChannel.UseFluorescence = channel.UseFluorescence;
                        // 添加记录通道设置更改用的审计追踪记录
                        AddSetChannelLableLog(tube, cytometerChannel, channel.Label);
                        // Label
                        cytometerChannel.Label = channel.Label;

                        // Writes back the same Channel object read at the start of this block,
                        // after its name was changed.
                        cytometerChannel.Channel = signalChannel;
                    }
                }
                #endregion
                #region 应用设置之前停用的通道
                // Second pass: source fluorescence channels outside listUsedChannel are copied
                // only onto target channels that are also in listUnusedChannel; other target
                // channels keep their settings.
                foreach (CytometerChannel channel in listChannel)
                {
                    if (!listUsedChannel.Contains(channel))
                    {
                        //修改对应通道状态
                        CytometerChannel cytometerChannel = tube.TubeInfo.CytometerInfo.FindChannel(channel.Channel.ChannelID);
                        // Both conditions must hold: the target has a channel of that ID, and
                        // that channel is one GetExcludeFluorescenceChannel returned for this
                        // tube.
                        if (cytometerChannel != null && listUnusedChannel.Contains(cytometerChannel))
                        {
                            Channel signalChannel = cytometerChannel.Channel;

                            // Same log-then-assign sequence as the first pass, for name, enabled
                            // flag and label.
                            AddSetChannelNameLog(tube, cytometerChannel, channel.Channel.ChannelName);
                            // 通道名称
                            signalChannel.ChannelName = channel.Channel.ChannelName;
                            // 添加记录使用/停用通道更改用的审计追踪记录
                            AddSetChannelUsedLog(tube, cytometerChannel, channel.UseFluorescence);
                            // 是否启用
                            cytometerChannel.UseFluorescence = channel.UseFluorescence;
                            // 添加记录通道设置更改用的审计追踪记录
                            AddSetChannelLableLog(tube, cytometerChannel, channel.Label);
                            // Label
                            cytometerChannel.Label = channel.Label;

                            cytometerChannel.Channel = signalChannel;
                        }
                    }
                }
                #endregion
                #region 之前启用的但应用设置后停用的通道
                //之前启用的但应用设置后停用的通道
                foreach (CytometerChannel channel in listUnusedChannel)
                {
                    // Third pass: every channel in listUnusedChannel ends disabled, including any
                    // the second pass just gave the source's settings. The helper logs only
                    // channels still enabled here; for example, one set to true in the second pass
                    // is logged true to false and switched off.
                    AddSetChannelUsedLog(tube, channel, false);
                    // 是否启用
                    channel.UseFluorescence = false;
                }
                #endregion
                //更新目标Tube的触发逻辑和宽度
                tube.TubeInfo.CytometerInfo.UpdateTriggerLogicAndWidth();
                // 更新Tube的上皮信号参数
                tube.TubeInfo.CytometerInfo.UpdateListSignal();
                // The tube-level ListSignal is set from the rebuilt CytometerInfo list after
                // UpdateListSignal and before the custom-signal check and ComposeListSignal run.
                tube.TubeInfo.ListSignal = tube.TubeInfo.CytometerInfo.ListSignal;
                //检查自定义参数设定是否合法，不合法则删除
                List<CustomSignalInfo> listValidCustomSignal = tube.CheckVaildCustomSignal(tube.TubeInfo.ListCustomSignal);
                // Custom signals that CheckVaildCustomSignal does not return are dropped by
                // replacing the tube's list with its result.
                tube.TubeInfo.ListCustomSignal = listValidCustomSignal;
                //更新Tube的参数
                tube.ComposeListSignal();
                //检查补偿状态
                tube.CheckCompensationInfo();

                // TubeManage, TubeSource and ListTargetTubes must all be set before Do; a null one
                // throws NullReferenceException when first used.
                TubeManage.SetTubeTextChangedFlag(tube);

                //修改通道状态后通知
                tube.Notify((int)EnumTubeEvent.Applyed);
            }

            // 记录审计追踪
            if (IsAuditTrail && m_listAuditTrailLogs.Count > 0)
            {
                // Entries from all target tubes go out in one AddAuditTrailLogs call, and only
                // when at least one value changed.
                CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLogs(m_listAuditTrailLogs);
            }
        }
        #region 内部方法
        // 添加记录使用/停用通道更改用的审计追踪记录
        private void AddSetChannelUsedLog(ITube tube, CytometerChannel channel, bool used)
        {
            if (IsAuditTrail)
            {
                // An unchanged enabled state produces no entry, so reapplying the same settings
                // leaves the audit trail untouched.
                if (channel.UseFluorescence != used)
                {
                    IAuditTrailLog auditTrailLog = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.ChangeChannelUsed);

                    // Index holds the tube UID and channel ID, and RecordKey holds the tube name
                    // and the channel's current name.
                    auditTrailLog.Index.Add(tube.UID);
                    auditTrailLog.Index.Add(channel.Channel.ChannelID.ToString());

                    // Each type check guards its own assignment; if the factory returns a key or
                    // value of another type, that part stays unset but the entry is still added.
                    if (auditTrailLog.RecordKey is RecordInfo.RecordKeyDoubleString)
                    {
                        (auditTrailLog.RecordKey as RecordInfo.RecordKeyDoubleString).Key1 = tube.Name;
                        (auditTrailLog.RecordKey as RecordInfo.RecordKeyDoubleString).Key2 = channel.Channel.ChannelName;
                    }
                    if (auditTrailLog.OldValue is RecordInfo.RecordValueSingleValue<bool>)
                    {
                        (auditTrailLog.OldValue as RecordInfo.RecordValueSingleValue<bool>).Value = channel.UseFluorescence;
                    }
                    if (auditTrailLog.NewValue is RecordInfo.RecordValueSingleValue<bool>)
                    {
                        (auditTrailLog.NewValue as RecordInfo.RecordValueSingleValue<bool>).Value = used;
                    }

                    m_listAuditTrailLogs.Add(auditTrailLog);
                }
            }
        }
        // 添加记录通道名称更改用的审计追踪记录
        private void AddSetChannelNameLog(ITube tube, CytometerChannel channel, string channelName)
        {
            if (IsAuditTrail)
            {
                // The static object.Equals treats two null names as equal and null against a
                // string as different, so a null name stays unlogged only when the new name is
                // also null.
                if (!Equals(channel.Channel.ChannelName, channelName))
                {
                    IAuditTrailLog auditTrailLog = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.ChangeChannelName);

                    auditTrailLog.Index.Add(tube.UID);
                    auditTrailLog.Index.Add(channel.Channel.ChannelID.ToString());

                    // Key2 gets the name the channel has before the rename, because the caller
                    // logs before assigning.
                    if (auditTrailLog.RecordKey is RecordInfo.RecordKeyDoubleString)
                    {
                        (auditTrailLog.RecordKey as RecordInfo.RecordKeyDoubleString).Key1 = tube.Name;
                        (auditTrailLog.RecordKey as RecordInfo.RecordKeyDoubleString).Key2 = channel.Channel.ChannelName;
                    }
                    if (auditTrailLog.OldValue is RecordInfo.RecordValueSingleValue<string>)
                    {
                        (auditTrailLog.OldValue as RecordInfo.RecordValueSingleValue<string>).Value = channel.Channel.ChannelName;
                    }
                    if (auditTrailLog.NewValue is RecordInfo.RecordValueSingleValue<string>)
                    {
                        (auditTrailLog.NewValue as RecordInfo.RecordValueSingleValue<string>).Value = channelName;
                    }

                    m_listAuditTrailLogs.Add(auditTrailLog);
                }
            }
        }
        // 添加记录通道Label更改用的审计追踪记录
        private void AddSetChannelLableLog(ITube tube, CytometerChannel channel, string channelLable)
        {
            if (IsAuditTrail)
            {
                // Labels are compared the same way as names: null against null logs nothing, and
                // any other difference logs one entry.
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
