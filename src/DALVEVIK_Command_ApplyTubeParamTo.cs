/*
 * Copies acquisition parameters from one source tube onto each tube in a list and audits the
 * optical-setting changes for each target. For each target, Do first builds a CytometerInfo from
 * the target's current one, then copies the parameters, parameter relation and timestamp from the
 * source. It sets the text-changed flag, sends an apply-param notification, and passes the earlier
 * CytometerInfo to AddAuditTrailLogs as the old state. Subject.AllowNotify is false during the
 * loop. Tubes whose HaveParameterRelation value changed are reported to the tube manager
 * afterwards in one batch notification.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using CMN_Patterns.Observer;
using CMN_Command;
using CTG_Cytometer_RDC;
using CTG_AuditTrail_EDC;

namespace EldaTec
{
    class CTG_Command_ApplyTubeParamTo : CMN_Command.CMN_Command, ICommand_ApplyTubeParamTo
    {
        private ITube m_Tube;

        /// <summary>
        /// 复制样本列表
        /// </summary>
        private List<ITube> m_ApplyTubeList;
        private ITubeManage m_TubeManage;

        #region ICommand Interface

        /// <summary>
        /// 当前样本
        /// </summary>
        public ITube Tube { get { return m_Tube; } set { m_Tube = value; } }
        /// <summary>
        /// ApplyTubeList and TubeManage have setters only, so callers cannot read them back.
        /// </summary>
        public List<ITube> ApplyTubeList
        { set { m_ApplyTubeList = value; } }
        public ITubeManage TubeManage
        { set { m_TubeManage = value; } }
        #endregion

        public CTG_Command_ApplyTubeParamTo()
        {
            this.IsUserModify = true;
        }

        public override void Do()
        {
            // All three inputs are checked before any tube is touched. An empty list passes the
            // checks and changes nothing.
            if (m_Tube == null)
            {
                throw new Exception("Command need prepare Tube!");
            }

            if (m_ApplyTubeList == null)
            {
                throw new Exception("Command need tube list!");
            }

            if (m_TubeManage == null)
            {
                throw new Exception("Command need tube manage!");
            }

            // Collects the targets that gained or lost a parameter relation through the copy.
            List<ITube> listNewTube = new List<ITube>();

            // AllowNotify stays false while the targets are changed and is set back to true, even
            // when one of them throws, before the batch notification to the manager.
            Subject.AllowNotify = false;
            try
            {
                for (int i = 0; i < m_ApplyTubeList.Count; i++)
                {
                    ITube tube = m_ApplyTubeList[i];
                    // Built from the target's current CytometerInfo before CopyParam runs.
                    // AddAuditTrailLogs uses it as the old side of every comparison.
                    CytometerInfo preCytometerInfo = new CytometerInfo(tube.TubeInfo.CytometerInfo);
                    // Example: false before and true after the copy means the relation presence
                    // changed, so the tube is added to listNewTube.
                    bool preHaveParameterRelation = tube.HaveParameterRelation;
                    tube.CopyParam(m_Tube);
                    tube.ParameterRelation = m_Tube.ParameterRelation;
                    tube.ParameterTimeStamp = m_Tube.ParameterTimeStamp;//内部已进行了dirty设置
                    if (tube.HaveParameterRelation != preHaveParameterRelation)
                    {
                        listNewTube.Add(tube);
                    }
                    m_TubeManage.SetTubeTextChangedFlag(tube);
                    tube.Notify((int)Tube_NotifyType.TUBE_APPLYPARAM_TO);

                    // Auditing runs after the copy and the notification, so the target's CytometerInfo
                    // already holds the new values.
                    AddAuditTrailLogs(tube, preCytometerInfo);
                }
            }
            finally
            {
                Subject.AllowNotify = true;
            }
            // The manager is notified only when at least one tube's relation presence changed, and
            // all such tubes are sent in one call.
            if (listNewTube.Count > 0)
            {
                m_TubeManage.Notify((int)TubeManager_NotifyType.TUBEMANAGE_BATCHTUBE_HAVECOMPENSATION, listNewTube);
            }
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
        /// <summary>
        /// 这里无法使用命令类进行审计记录的生成，因为批量操作其他样本没有编辑数组，没有旧值和新值，没有与之对应的对象，
        /// 因此在这里生成命令log，记录操作的对象和操作的类型,不涉及值的改变。
        /// </summary>
        /// <param name="targetTube"></param>
        /// <param name="preCytometerInfo"></param>
        void AddAuditTrailLogs(ITube targetTube, CytometerInfo preCytometerInfo)
        {
            // All logs for one target are gathered here and submitted together at the end.
            List<IAuditTrailLog> logList = new List<IAuditTrailLog>();
            // Only channels of the earlier configuration are visited. A channel that exists only
            // in the new configuration produces no gain or threshold log.
            foreach (CytometerChannel preChannel in preCytometerInfo.ListChannels)
            {


                // The new channel is found by name, while the log index uses the ChannelID of the
                // earlier channel.
                CytometerChannel newChannel = targetTube.TubeInfo.CytometerInfo.FindChannel(preChannel.Channel.ChannelName);


                #region  OpticalSetting 
                #region  Gain 
                // A gain log is indexed by tube UID and channel ID and keyed by tube name and
                // channel name. Example: gain 300 becoming 450 logs old 300 and new 450.
                if (preChannel.Gain != newChannel.Gain)
                {
                    //增益值
                    IAuditTrailLog log = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.ModifyTubeOCGain);
                    log.Index.Add(targetTube.UID);
                    log.Index.Add(preChannel.Channel.ChannelID.ToString());

                    if (log.RecordKey is RecordInfo.RecordKeyDoubleString)
                    {
                        (log.RecordKey as RecordInfo.RecordKeyDoubleString).Key1 = targetTube.Name;
                        (log.RecordKey as RecordInfo.RecordKeyDoubleString).Key2 = preChannel.Channel.ChannelName;
                    }
                    if (log.OldValue is RecordInfo.RecordValueSingleValue<int>)
                    {
                        (log.OldValue as RecordInfo.RecordValueSingleValue<int>).Value = preChannel.Gain;
                    }
                    if (log.NewValue is RecordInfo.RecordValueSingleValue<int>)
                    {
                        (log.NewValue as RecordInfo.RecordValueSingleValue<int>).Value =  newChannel.Gain;
                    }
                    logList.Add(log);
                }
                #endregion
                #region  threshold
                // One threshold log covers three settings. A change in the user threshold value,
                // RTHUse or UseHeightThreshold records all three old and new values together.
                if ((preChannel.IxvelorThresHold_User != newChannel.IxvelorThresHold_User)
                    || (preChannel.RTHUse != newChannel.RTHUse)
                    || (preChannel.UseHeightThreshold!= newChannel.UseHeightThreshold))
                {
                    //阈值
                    IAuditTrailLog log = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.ModifyTubeOCThreshold);
                    log.Index.Add(targetTube.UID);
                    log.Index.Add(preChannel.Channel.ChannelID.ToString());
                    if (log.RecordKey is RecordInfo.RecordKeyDoubleString)
                    {
                        (log.RecordKey as RecordInfo.RecordKeyDoubleString).Key1 = targetTube.Name;
                        (log.RecordKey as RecordInfo.RecordKeyDoubleString).Key2 = preChannel.Channel.ChannelName;
                    }
                    if (log.OldValue is RecordInfo.RecordValueThreshold)
                    {
                        (log.OldValue as RecordInfo.RecordValueThreshold).IsManualThreshold = preChannel.RTHUse;
                        (log.OldValue as RecordInfo.RecordValueThreshold).ThresholdValue = preChannel.IxvelorThresHold_User;
                        (log.OldValue as RecordInfo.RecordValueThreshold).IsHeight = preChannel.UseHeightThreshold;
                    }
                    if (log.NewValue is RecordInfo.RecordValueThreshold)
                    {

                        (log.NewValue as RecordInfo.RecordValueThreshold).IsManualThreshold = newChannel.RTHUse;
                        (log.NewValue as RecordInfo.RecordValueThreshold).ThresholdValue = newChannel.IxvelorThresHold_User;
                        (log.NewValue as RecordInfo.RecordValueThreshold).IsHeight = newChannel.UseHeightThreshold;
                    }
                    logList.Add(log);
                }
                #endregion
                #endregion
            }



            #region  Optical Setting

            //三重门
            if (!string.Equals(preCytometerInfo.CytometerTriggerLogic.PrimaryChannelName, targetTube.TubeInfo.CytometerInfo.CytometerTriggerLogic.PrimaryChannelName,StringComparison.Ordinal)
                || !string.Equals(preCytometerInfo.CytometerTriggerLogic.SecondChannelName, targetTube.TubeInfo.CytometerInfo.CytometerTriggerLogic.SecondChannelName, StringComparison.Ordinal)
                || preCytometerInfo.CytometerTriggerLogic.TriggerLogic!= targetTube.TubeInfo.CytometerInfo.CytometerTriggerLogic.TriggerLogic)
            {

                // The trigger log is written when the primary or second channel name differs
                // (compared case-sensitively) or the trigger logic differs. The logic enum is
                // stored as an int.
                IAuditTrailLog log = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.ModifyTubeOCTriggerMode);
                log.Index.Add(targetTube.UID);
                if (log.RecordKey is RecordInfo.RecordKeySingleString)
                {
                    (log.RecordKey as RecordInfo.RecordKeySingleString).Key = targetTube.Name;
                }
                if (log.OldValue is RecordInfo.RecordValueTrigger)
                {
                    (log.OldValue as RecordInfo.RecordValueTrigger).PrimaryChannelName = preCytometerInfo.CytometerTriggerLogic.PrimaryChannelName;
                    (log.OldValue as RecordInfo.RecordValueTrigger).SecondChannelName = preCytometerInfo.CytometerTriggerLogic.SecondChannelName;
                    (log.OldValue as RecordInfo.RecordValueTrigger).TriggerLogic =(int)preCytometerInfo.CytometerTriggerLogic.TriggerLogic;
                }
                if (log.NewValue is RecordInfo.RecordValueTrigger)
                {
                    (log.NewValue as RecordInfo.RecordValueTrigger).PrimaryChannelName =targetTube.TubeInfo.CytometerInfo.CytometerTriggerLogic.PrimaryChannelName;
                    (log.NewValue as RecordInfo.RecordValueTrigger).SecondChannelName =targetTube.TubeInfo.CytometerInfo.CytometerTriggerLogic.SecondChannelName;
                    (log.NewValue as RecordInfo.RecordValueTrigger).TriggerLogic = (int)targetTube.TubeInfo.CytometerInfo.CytometerTriggerLogic.TriggerLogic;
                }
                logList.Add(log);
            }
            #endregion


            #region  FSC
            // The width channel name is compared case-sensitively and logged as a plain string
            // value.
            if (!string.Equals(preCytometerInfo.WidthChannelName, targetTube.TubeInfo.CytometerInfo.WidthChannelName, StringComparison.Ordinal))
            {
                //命令不再使用，因此将命令涉及到的审计都通过代码来记录。
                IAuditTrailLog log = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.ModifyTubeOCChannelWidth);
                log.Index.Add(targetTube.UID);
                if (log.RecordKey is RecordInfo.RecordKeySingleString)
                {
                    (log.RecordKey as RecordInfo.RecordKeySingleString).Key = targetTube.Name;
                }
                if (log.OldValue is RecordInfo.RecordValueSingleValue<string>)
                {
                    (log.OldValue as RecordInfo.RecordValueSingleValue<string>).Value = preCytometerInfo.WidthChannelName;
                }
                if (log.NewValue is RecordInfo.RecordValueSingleValue<string>)
                {
                    (log.NewValue as RecordInfo.RecordValueSingleValue<string>).Value = targetTube.TubeInfo.CytometerInfo.WidthChannelName;
                }
                logList.Add(log);
            }
            #endregion
            #region  外部通道
            //命令不再使用，因此将命令涉及到的审计都通过代码来记录。
            if (logList.Count > 0)
            {
                // Nothing is submitted when no setting changed. This method does not check
                // IsAuditTrail.
                CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLogs(logList);
            }
            #endregion
        }
    }
}
