/*
 * Applies fluorescence channel settings to the current tube, or to all tubes, through the manager;
 * each channel's settings are a name, a label and a use-fluorescence flag. Before applying them,
 * it compares the requested values with the current tube's channels and builds audit-trail entries
 * from the old values, which are written in one batch after the settings change. When a
 * CytometerInfo is supplied, it is refreshed from the current tube's resulting channels and its
 * trigger and signal lists are rebuilt. All work runs between BeginSaveTubeText and
 * EndSaveTubeText.
 */
using System;
using System.Collections.Generic;
using CMN_Command;
using CTG_AuditTrail_EDC;
using static CTG_AuditTrail_EDC.RecordInfo;
using CTG_Cytometer_RDC;
using CTG_Signal_RDC;

namespace EldaTec
{
    /// <summary>
    /// 设置通道 命令
    /// </summary>
    internal class CTG_Command_SetChannel : CMN_Command.CMN_Command, ICommand_SetChannel
    {
        public CTG_Command_SetChannel()
        {
            CytometerInfo = null;
            TubeManage = null;
            DictFluorescent = null;

            IsUserModify = true;
            IsAuditTrail = true;
        }

        public CytometerInfo CytometerInfo { get; set; }

        /// <summary>
        /// Passed to SetFluorescentChannel and false unless the caller sets it; either way, audit
        /// entries are built only for the current tube.
        /// </summary>
        public bool ApplyToAll { get; set; }

        public ITubeManage TubeManage { get; set; }

        /// <summary>
        /// Each list must hold exactly three items in order: a channel name string, a label string
        /// and a use-fluorescence bool. Lists of another length are skipped for auditing, and items
        /// of another type throw on the casts.
        /// </summary>
        public Dictionary<EnumChannelDefine, List<object>> DictFluorescent { get; set; }

        /// <summary>
        /// Throws if DictFluorescent or TubeManage is missing; CytometerInfo is optional.
        /// </summary>
        public override void Do()
        {
            if (DictFluorescent == null)
            {
                throw new Exception("Command need prepare DictFluorescent!");
            }

            if (TubeManage == null)
            {
                throw new Exception("Command need prepare TubeManage!");
            }

            TubeManage.BeginSaveTubeText();

            // Entries are only collected here and are written after the settings change, so the
            // old values they record are read before SetFluorescentChannel overwrites them.
            List<IAuditTrailLog> logList = new List<IAuditTrailLog>();

            if (IsAuditTrail && TubeManage.Current != null)
            {
                var tube = TubeManage.Current;

                foreach (KeyValuePair<EnumChannelDefine, List<Object>> pair in DictFluorescent)
                {
                    var list = pair.Value;

                    if (list == null || list.Count != 3)
                    {
                        continue;
                    }

                    var channelName = (String)list[0];
                    var label = (String)list[1];
                    var isUseFlu = (bool)list[2];
                    // The channel is looked up by the requested name; a channel that cannot be
                    // found gets no entries.
                    var cytochannel = tube.TubeInfo.CytometerInfo.FindChannel(channelName);

                    if (cytochannel == null)
                    {
                        continue;
                    }

                    var channel = cytochannel.Channel;
                    // A name entry arises only when the channel found for the requested name
                    // carries a different ChannelName.
                    if (!string.Equals(channel.ChannelName, channelName, StringComparison.Ordinal))
                    {
                        var log = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.FluorescentNameSetting);

                        // Each entry is indexed by tube UID and channel ID and keyed by the tube
                        // name and the channel's current name.
                        log.Index.Add(tube.UID);

                        log.Index.Add(channel.ChannelID.ToString());

                        var record = log.RecordKey as RecordKeyDoubleString;

                        if (record != null)
                        {
                            record.Key1 = tube.Name;
                            record.Key2 = channel.ChannelName;
                        }

                        var oldCase = log.OldValue as RecordValueSingleValue<String>;

                        if (oldCase != null)
                        {
                            oldCase.Value = channel.ChannelName;
                        }

                        var newCase = log.NewValue as RecordValueSingleValue<String>;

                        if (newCase != null)
                        {
                            newCase.Value = channelName;
                        }

                        logList.Add(log);
                    }

                    if (!string.Equals(cytochannel.Label, label, StringComparison.Ordinal))
                    {
                        var log = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.FluorescenceAliasChange);

                        log.Index.Add(tube.UID);

                        log.Index.Add(channel.ChannelID.ToString());

                        var record = log.RecordKey as RecordKeyDoubleString;

                        if (record != null)
                        {
                            record.Key1 = tube.Name;
                            record.Key2 = channel.ChannelName;
                        }

                        var oldCase = log.OldValue as RecordValueSingleValue<String>;

                        if (oldCase != null)
                        {
                            oldCase.Value = cytochannel.Label;
                        }

                        var newCase = log.NewValue as RecordValueSingleValue<String>;

                        if (newCase != null)
                        {
                            newCase.Value = label;
                        }

                        logList.Add(log);
                    }

                    // The use-fluorescence entry stores bool values, unlike the string values of
                    // the name and label entries.
                    if (cytochannel.UseFluorescence != isUseFlu)
                    {
                        var log = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.FluorescenceUseSetting);

                        log.Index.Add(tube.UID);

                        log.Index.Add(channel.ChannelID.ToString());

                        var record = log.RecordKey as RecordKeyDoubleString;

                        if (record != null)
                        {
                            record.Key1 = tube.Name;
                            record.Key2 = channel.ChannelName;
                        }

                        var oldCase = log.OldValue as RecordValueSingleValue<Boolean>;

                        if (oldCase != null)
                        {
                            oldCase.Value = cytochannel.UseFluorescence;
                        }

                        var newCase = log.NewValue as RecordValueSingleValue<Boolean>;

                        if (newCase != null)
                        {
                            newCase.Value = isUseFlu;
                        }
                        logList.Add(log);
                    }
                }
            }

            TubeManage.SetFluorescentChannel(DictFluorescent, ApplyToAll);

            //保存上一次的设置，供下次直接使用
            if (CytometerInfo != null)
            {
                //填充相关数据
                if (TubeManage.Current != null)
                {
                    // Walks the supplied CytometerInfo's channels and finds each one in the
                    // current tube by name. It copies that tube channel's name, label and use flag
                    // when the names match ignoring case, or when the entry's FluorescenceNames
                    // contains it.
                    for (int i = 0; i < CytometerInfo.ListChannels.Count; ++i)
                    {
                        string channelName = CytometerInfo.ListChannels[i].Channel.ChannelName;
                        CytometerChannel channel = TubeManage.Current.TubeInfo.CytometerInfo.FindChannel(channelName);
                        if (channel != null)
                        {
                            if (string.Equals(channelName, channel.Channel.ChannelName, StringComparison.OrdinalIgnoreCase)
                                || (CytometerInfo.ListChannels[i].FluorescenceNames != null
                                    && CytometerInfo.ListChannels[i].FluorescenceNames.Contains(channel.Channel.ChannelName)))
                            {
                                // Channel is read out, renamed and assigned back to the entry.
                                var entryChannel = CytometerInfo.ListChannels[i].Channel;
                                entryChannel.ChannelName = channel.Channel.ChannelName;
                                CytometerInfo.ListChannels[i].Channel = entryChannel;
                                CytometerInfo.ListChannels[i].Label = channel.Label;
                                CytometerInfo.ListChannels[i].UseFluorescence = channel.UseFluorescence;
                            }
                        }
                    }
                }

                // These run whenever CytometerInfo is set, even when there is no current tube and
                // nothing was copied.
                CytometerInfo.UpdateTriggerLogicAndWidth();
                CytometerInfo.UpdateListSignal();
            }

            //写审计跟踪
            if (IsAuditTrail && logList.Count > 0)
            {
                CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLogs(logList);
            }

            TubeManage.EndSaveTubeText();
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
    }
}
