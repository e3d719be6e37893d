/*
 * Audit trail: an entry records who (EldaTec_Factory.Operator), when, which action
 * (EnumOperateID), the index and key of what was changed, and the old and new values.
 * CreateAuditTrailLog makes an entry whose key and value objects already have the types that
 * action uses; the caller fills them in and hands the entry to AuditTrailManage, which keeps
 * every entry in order in memory (thread-safe, read with GetAuditTrailLogs) and writes a
 * readable line for each through log4net at Info level.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using static CTG_AuditTrail_EDC.RecordInfo;
using log4net;

namespace CTG_AuditTrail_EDC
{
    /// <summary>
    /// The audited actions.
    /// </summary>
    public enum EnumOperateID
    {
        Add_Tube,
        TubeAdd,
        DeleteTube,
        CopyTube,
        ImportFCS,
        ModifyTubeName,
        ModifyTubeSampleID,
        TubeRemarkChange,
        SampleIDChange,
        TubeAliasChange,
        FluorescentNameSetting,
        FluorescenceAliasChange,
        FluorescenceUseSetting,
        ModifyLabel,
        ChangeChannelUsed,
        ChangeChannelName,
        ChangeChannelLabel,
        ModifyTubeUseEventCount,
        ModifyTubeEventCount,
        ModifyTubeGateName,
        ModifyTubeUseTime,
        ModifyTubeTime,
        ModifyTubeOCGain,
        ModifyTubeOCThreshold,
        ModifyTubeOCTriggerMode,
        ModifyTubeOCChannelWidth,
        CustomChannelAdd,
        CustomChannelDelete,
        CustomChannelModifyName,
        CustomChannelModifyFormula,
        CompensationUse,
        CompensationHModify,
        CompensationAModify,
        CompensationSyncAH,
        CompensationHAutoFluModify,
        CompensationAAutoFluModify,
    }

    /// <summary>
    /// One audit trail entry. RecordKey, OldValue and NewValue are objects of the RecordInfo
    /// types chosen for OperateID; OldValue and NewValue are null for actions without values
    /// (add, delete, copy, import).
    /// </summary>
    public interface IAuditTrailLog
    {
        /// <summary>
        /// The audited action.
        /// </summary>
        EnumOperateID OperateID { get; }
        /// <summary>
        /// Who did it.
        /// </summary>
        string Operator { get; }
        /// <summary>
        /// When the entry was made (local time).
        /// </summary>
        DateTime Time { get; }
        /// <summary>
        /// Index of what was changed, filled in by the caller.
        /// </summary>
        List<string> Index { get; }
        /// <summary>
        /// Key that names what was changed.
        /// </summary>
        object RecordKey { get; }
        /// <summary>
        /// Value before the change; null when the action has none.
        /// </summary>
        object OldValue { get; }
        /// <summary>
        /// Value after the change; null when the action has none.
        /// </summary>
        object NewValue { get; }
    }

    /// <summary>
    /// Makes audit trail entries and keeps them.
    /// </summary>
    public static class CTG_AuditTrail_EDC_Factory
    {
        /// <summary>
        /// New entry for the action, stamped with the current operator and local time.
        /// </summary>
        public static IAuditTrailLog CreateAuditTrailLog(EnumOperateID operateID)
        {
            object key;
            object oldValue;
            object newValue;

            switch (operateID)
            {
                case EnumOperateID.Add_Tube:
                case EnumOperateID.TubeAdd:
                case EnumOperateID.DeleteTube:
                    key = new RecordKeySingleString();
                    oldValue = null;
                    newValue = null;
                    break;

                case EnumOperateID.CopyTube:
                case EnumOperateID.ImportFCS:
                case EnumOperateID.CustomChannelAdd:
                case EnumOperateID.CustomChannelDelete:
                    key = new RecordKeyDoubleString();
                    oldValue = null;
                    newValue = null;
                    break;

                case EnumOperateID.ModifyTubeName:
                case EnumOperateID.ModifyTubeSampleID:
                case EnumOperateID.TubeRemarkChange:
                case EnumOperateID.SampleIDChange:
                case EnumOperateID.TubeAliasChange:
                case EnumOperateID.ModifyTubeGateName:
                case EnumOperateID.ModifyTubeOCChannelWidth:
                    key = new RecordKeySingleString();
                    oldValue = new RecordValueSingleValue<string>();
                    newValue = new RecordValueSingleValue<string>();
                    break;

                case EnumOperateID.ModifyTubeUseEventCount:
                case EnumOperateID.ModifyTubeUseTime:
                case EnumOperateID.CompensationUse:
                case EnumOperateID.CompensationSyncAH:
                    key = new RecordKeySingleString();
                    oldValue = new RecordValueSingleValue<bool>();
                    newValue = new RecordValueSingleValue<bool>();
                    break;

                case EnumOperateID.ModifyTubeEventCount:
                case EnumOperateID.ModifyTubeTime:
                    key = new RecordKeySingleString();
                    oldValue = new RecordValueSingleValue<int>();
                    newValue = new RecordValueSingleValue<int>();
                    break;

                case EnumOperateID.ModifyTubeOCTriggerMode:
                    key = new RecordKeySingleString();
                    oldValue = new RecordValueTrigger();
                    newValue = new RecordValueTrigger();
                    break;

                case EnumOperateID.FluorescentNameSetting:
                case EnumOperateID.FluorescenceAliasChange:
                case EnumOperateID.ModifyLabel:
                case EnumOperateID.ChangeChannelName:
                case EnumOperateID.ChangeChannelLabel:
                case EnumOperateID.CustomChannelModifyName:
                case EnumOperateID.CustomChannelModifyFormula:
                    key = new RecordKeyDoubleString();
                    oldValue = new RecordValueSingleValue<string>();
                    newValue = new RecordValueSingleValue<string>();
                    break;

                case EnumOperateID.FluorescenceUseSetting:
                case EnumOperateID.ChangeChannelUsed:
                    key = new RecordKeyDoubleString();
                    oldValue = new RecordValueSingleValue<bool>();
                    newValue = new RecordValueSingleValue<bool>();
                    break;

                case EnumOperateID.ModifyTubeOCGain:
                    key = new RecordKeyDoubleString();
                    oldValue = new RecordValueSingleValue<int>();
                    newValue = new RecordValueSingleValue<int>();
                    break;

                case EnumOperateID.ModifyTubeOCThreshold:
                    key = new RecordKeyDoubleString();
                    oldValue = new RecordValueThreshold();
                    newValue = new RecordValueThreshold();
                    break;

                case EnumOperateID.CompensationHAutoFluModify:
                case EnumOperateID.CompensationAAutoFluModify:
                    key = new RecordKeyDoubleString();
                    oldValue = new RecordValueSingleValue<float>();
                    newValue = new RecordValueSingleValue<float>();
                    break;

                case EnumOperateID.CompensationHModify:
                case EnumOperateID.CompensationAModify:
                    key = new RecordKeyCompensation();
                    oldValue = new RecordValueSingleValue<float>();
                    newValue = new RecordValueSingleValue<float>();
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(operateID), operateID, "Unknown audit trail action.");
            }

            return new AuditTrailLog(operateID, EldaTec.EldaTec_Factory.Operator, DateTime.Now, key, oldValue, newValue);
        }

        /// <summary>
        /// Keeps every added entry, in the order added, for the life of the process.
        /// </summary>
        public static class AuditTrailManage
        {
            #region "private variable"

            private static readonly ILog m_log = LogManager.GetLogger(typeof(AuditTrailManage));
            private static readonly object m_lock = new object();
            private static readonly List<IAuditTrailLog> m_listLogs = new List<IAuditTrailLog>();

            #endregion

            #region "public method"

            /// <summary>
            /// Keeps the entry and logs it.
            /// </summary>
            public static void AddAuditTrailLog(IAuditTrailLog log)
            {
                if (log == null)
                {
                    throw new ArgumentNullException(nameof(log));
                }

                lock (m_lock)
                {
                    m_listLogs.Add(log);
                    m_log.Info(log.ToString());
                }
            }

            /// <summary>
            /// Adds the entries in list order; a null entry rejects the whole batch.
            /// </summary>
            public static void AddAuditTrailLogs(IEnumerable<IAuditTrailLog> logs)
            {
                if (logs == null)
                {
                    throw new ArgumentNullException(nameof(logs));
                }

                List<IAuditTrailLog> batch = new List<IAuditTrailLog>(logs);
                if (batch.Contains(null))
                {
                    throw new ArgumentException("The list holds a null entry.", nameof(logs));
                }

                lock (m_lock)
                {
                    foreach (IAuditTrailLog log in batch)
                    {
                        m_listLogs.Add(log);
                        m_log.Info(log.ToString());
                    }
                }
            }

            /// <summary>
            /// Snapshot of all entries added so far, oldest first.
            /// </summary>
            public static IReadOnlyList<IAuditTrailLog> GetAuditTrailLogs()
            {
                lock (m_lock)
                {
                    return m_listLogs.ToArray();
                }
            }

            #endregion
        }

        private sealed class AuditTrailLog : IAuditTrailLog
        {
            public AuditTrailLog(EnumOperateID operateID, string operatorName, DateTime time, object recordKey, object oldValue, object newValue)
            {
                OperateID = operateID;
                Operator = operatorName;
                Time = time;
                Index = new List<string>();
                RecordKey = recordKey;
                OldValue = oldValue;
                NewValue = newValue;
            }

            public EnumOperateID OperateID { get; }
            public string Operator { get; }
            public DateTime Time { get; }
            public List<string> Index { get; }
            public object RecordKey { get; }
            public object OldValue { get; }
            public object NewValue { get; }

            public override string ToString()
            {
                string text = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} Operator={1} Action={2} Index=[{3}] Key={4}",
                    Time, Operator ?? "(none)", OperateID, string.Join(", ", Index), RecordKey);
                if (OldValue != null || NewValue != null)
                {
                    text += " Old=" + OldValue + " New=" + NewValue;
                }
                return text;
            }
        }
    }
}
