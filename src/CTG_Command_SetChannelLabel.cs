/*
 * Changes channel labels on the current tube or, with ApplyToAll, on every tube, inside a
 * BeginSaveTubeText/EndSaveTubeText bracket. Before anything changes, it builds audit logs for the
 * current tube by comparing each checked entry's current label with its new one. The manager then
 * applies the labels, the system cytometer settings take back names and labels from the current
 * tube, and the logs are written in one batch. A progress display is shown and closed around the
 * work only when ApplyToAll is set and the matching callback exists.
 */
#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using CTG_AuditTrail_EDC;
using CTG_Signal_RDC;
using RecordKeyDoubleString = CTG_AuditTrail_EDC.RecordInfo.RecordKeyDoubleString;
using RecordValueSingleValue = CTG_AuditTrail_EDC.RecordInfo.RecordValueSingleValue<string>;

#endregion

namespace EldaTec
{
	internal class CTG_Command_SetChannelLabel : CMN_Command.CMN_Command, ICommand_SetChannelLabel, CMN_Command.ICommand
	{
        public ShowProcess ShowProcess { get; set; }
        public CloseProcess CloseProcess { get; set; }
        public string Title { get; set; }
        #region 成员变量定义

        public CTG_Cytometer_RDC.CytometerInfo CytometerInfo { get; set; }
        public bool ApplyToAll { get; set; }
		public ITubeManage TubeManage { get; set; }
		public Dictionary<EnumChannelDefine, List<object>> DictFluorescent { get; set; }
		#endregion
		#region 构造函数

		/// <summary>
		/// Every input starts null and must be set before Do. DictFluorescent and TubeManage are
		/// checked there, while CytometerInfo is optional.
		/// </summary>
		public CTG_Command_SetChannelLabel()
		{
            // 配置默认值
            CytometerInfo = null;
			TubeManage = null;
		    DictFluorescent = null;
			IsUserModify = true;
            IsAuditTrail = true;
        }
        #endregion

        #region ICommand 成员

        public override void Do()
		{
			if(DictFluorescent == null)
			{
				throw new Exception("Command need prepare DictFluorescent!");
			}

			if (TubeManage == null)
			{
				throw new Exception("Command need prepare TubeManage!");
			}
			TubeManage.BeginSaveTubeText();
			List<IAuditTrailLog> listAudtiTrailLog = new List<IAuditTrailLog>();

            // Logs are built before SetChannelLabel runs because the old label has to be read from
            // the channel before it is overwritten. Only the current tube is audited, even when
            // ApplyToAll changes other tubes as well.
            if (IsAuditTrail && TubeManage.Current != null)
			{
				ITube tube = TubeManage.Current;
				foreach (KeyValuePair<EnumChannelDefine, List<object>> fluo in DictFluorescent)
				{
					List<object> lstOb = fluo.Value;
					// Each entry must be a three-item list: the channel name (string), the new
					// label (string) and a checked flag (bool). Lists of any other length are
					// skipped, wrong item types throw on the casts, and unchecked entries produce
					// no log.
					if (lstOb != null && lstOb.Count == 3)
					{
						string strChannelName = (string)lstOb[0];
						string strLabel = (string)lstOb[1];
						bool bChecked = (bool)lstOb[2];
						if (bChecked)
						{
							CTG_Cytometer_RDC.CytometerChannel channel = tube.TubeInfo.CytometerInfo.FindChannel(strChannelName);
							if (channel != null)
							{
								// A log is written only when the label actually changes under an
								// ordinal, case-sensitive comparison, so a change from "cd4" to
								// "CD4" is recorded. The log is indexed by tube UID and channel ID
								// and keyed by tube name and channel name.
								Channel signalChannel = channel.Channel;

								//审计追踪
								if (!String.Equals(channel.Label, strLabel, StringComparison.Ordinal))
								{
									IAuditTrailLog log = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.ModifyLabel);
									log.Index.Add(tube.UID);
									log.Index.Add(signalChannel.ChannelID.ToString());

									RecordKeyDoubleString key = log.RecordKey as RecordKeyDoubleString;
									//给审计追踪的键赋值
									if (key != null)
									{
										key.Key1 = tube.Name;
										key.Key2 = signalChannel.ChannelName;
									}
									//给审计追踪旧值赋值
									RecordValueSingleValue oldValue = log.OldValue as RecordValueSingleValue;
									if (oldValue != null)
									{
										oldValue.Value = channel.Label;
									}
									//给审计追踪的新值赋值
									RecordValueSingleValue newValue = log.NewValue as RecordValueSingleValue;
									if (newValue != null)
									{
										newValue.Value = strLabel;
									}
									listAudtiTrailLog.Add(log);
								}
							}
						}
					}
				}
            }
			
            // DataCount is passed as the progress total, and the display opens only for
            // ApplyToAll.
            if (ApplyToAll && ShowProcess != null)
            {
                ShowProcess(Title, TubeManage.DataCount);
            }
            TubeManage.SetChannelLabel(DictFluorescent, ApplyToAll);
			
            if (CytometerInfo != null)
            {
				if (TubeManage.Current != null)
				{
					// Copies each matching channel's name and label from the current tube back
					// into the system cytometer settings, so those settings show the labels just
					// applied. A channel matches when its name equals the system channel name,
					// ignoring case, or appears in that channel's FluorescenceNames list.
					for (int i = 0; i < CytometerInfo.ListChannels.Count; i++)
					{
						string name = CytometerInfo.ListChannels[i].Channel.ChannelName;
						CTG_Cytometer_RDC.CytometerChannel channel = TubeManage.Current.TubeInfo.CytometerInfo.FindChannel(name);
						if (channel != null 
							&& (String.Equals(name, channel.Channel.ChannelName, StringComparison.OrdinalIgnoreCase)
							|| (CytometerInfo.ListChannels[i].FluorescenceNames != null && CytometerInfo.ListChannels[i].FluorescenceNames.Contains(channel.Channel.ChannelName)))) 
						{
							Channel fluo = CytometerInfo.ListChannels[i].Channel;
							fluo.ChannelName = channel.Channel.ChannelName;
							CytometerInfo.ListChannels[i].Channel = fluo;
							CytometerInfo.ListChannels[i].Label = channel.Label;
						}
					}
				}
				// Resynchronised even when there is no current tube.
				CytometerInfo.SynchronizeListSignal();
            }

            // All logs go to the audit manager in a single call, and only when at least one label
            // changed.
            if (IsAuditTrail && listAudtiTrailLog.Count > 0)
            {
                CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLogs(listAudtiTrailLog);
            }
            if (ApplyToAll && CloseProcess != null)
            {
                CloseProcess();
            }
            TubeManage.EndSaveTubeText();
        }

		public override void Undo()
		{
		}

		public override void Serialize(IFormatter formatter, Stream stream)
		{
		}

		public override void Deserialize(IFormatter formatter, Stream stream)
		{
		}
        #endregion
	} 
}
