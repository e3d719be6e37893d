/*
 * Holds one cytometer tube: its header and settings (TubeInfo), a light summary (TubeSummaryInfo)
 * read while the header or events are unloaded, and its events as lists of EventSection. Events
 * come in from acquisition through AddSignalValue, which compensates a batch, computes custom
 * signals and appends it. They also come from FCS files through the Load and Import methods, and
 * they go out through the FCS converter when saved or exported. Raw, compensated and live-view
 * snapshot lists sit side by side under m_ObjSync, with m_ObjSyncDeal taken inside it for the
 * snapshot. Appending runs BackupEventSectionOrigin, then AddSignalValue batches, then
 * AppendEventSection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;

using CMN_Command;
using CMN_FCS;
using CMN_Patterns.Observer;
using CMN_Patterns.TimeStamp;

using EldaTec.Properties;
using CytometerInfo = CTG_Cytometer_RDC.CytometerInfo;
using CytometerChannel = CTG_Cytometer_RDC.CytometerChannel;
using AuditTrailInfo = CTG_AuditTrail_EDC;
using log4net;

using TubeInfo = CTG_Tube_RDC.TubeInfo;
using TubeSummaryInfo = CTG_Tube_RDC.TubeSummaryInfo;
using AppendInfo = CTG_Tube_RDC.AppendInfo;
using AuditInfo = CTG_Tube_RDC.AuditInfo;
using FormulaInfo = CTG_Tube_RDC.FormulaInfo;
using SignalInfo = CTG_Signal_RDC.SignalInfo;
using OperatorType = CTG_Tube_RDC.OperatorType;
using ChannelDefine = CTG_Signal_RDC.EnumChannelDefine;
using Channel = CTG_Signal_RDC.Channel;

using Compute;
using ChannelSignalType = CTG_Signal_RDC.EnumChannelSignalType;
using CompensationInfo = CTG_Tube_RDC.CompensationInfo;
using CustomSignalInfo = CTG_Signal_RDC.CustomSignalInfo;
using FCSConvertConfig = CTG_FCSConvert.FCSConvertConfig;

namespace EldaTec
{
    /// <summary>
    /// Notify passes CollectMessage codes to the Subject base whenever events, compensation,
    /// channels or custom signals change. The ITimeStamp side reports whichever of the tube's own
    /// stamp and the TubeInfo stamp is newer, so consumers can tell when their cached views are
    /// stale.
    /// </summary>
    internal class CTG_Tube : Subject, ITube, ITimeStamp
    {
        #region private
        /// <summary>
        /// The compute engines are static, so every tube instance calls the same three engine
        /// objects. Any state those engines keep is shared across all tubes, and the public static
        /// accessors below hand the same objects to other code.
        /// </summary>
        private static ComputeEngineEventSection m_ceEventSection = new ComputeEngineEventSection();
        private static ComputeEngineCustomSignal m_ceCustomSignal = new ComputeEngineCustomSignal();
        private static ComputeEngineCompensation m_ceCompensation = new ComputeEngineCompensation();

        /// <summary>
        /// Guards the raw and compensated event lists, m_RecordTempIndex and m_SaveEventCount. It
        /// is a Monitor lock and so re-entrant on one thread. That lets BeginAddSignalValue hold it
        /// while AddSignalValue, EventCount and IsEmptyEvent take it again.
        /// </summary>
        private object m_ObjSync = new object();
        /// <summary>
        /// Guards only the live-view snapshot list. Where both locks are needed (ClearSignalValue,
        /// DealSignalValue), m_ObjSync is taken first and this one inside it. Keeping that order
        /// prevents two threads from each holding one lock while waiting for the other.
        /// </summary>
        private object m_ObjSyncDeal = new object();
        /// <summary>
        /// GetUIDFileName and GetTubeFileName append this extension. The selective export also
        /// compares a target path against it, ignoring case, to decide how DataFile is written.
        /// </summary>
        private const string FCSEXTENSION = ".fcs";
        /// <summary>
        /// Used only by GetTubeOldFileName, which pairs the tube name with this extension.
        /// </summary>
        private const string OLDFCSEXTENSION = ".fcs3";
        /// <summary>
        /// Full header, settings and raw event list. Load, LoadText and the import methods replace
        /// the whole object, so references taken to the previous TubeInfo no longer follow the
        /// tube.
        /// </summary>
        private TubeInfo m_TubeInfo;
        /// <summary>
        /// The summary answers Name, UID, EventCount and similar properties while m_bLoadText or
        /// m_bLoadData is false. GenerateTubeSummaryInfo and SynchronizeTubeSummaryInfo refresh it
        /// from m_TubeInfo.
        /// </summary>
        private TubeSummaryInfo m_TubeSummaryInfo;
        private bool m_bCollecting;
        private bool m_bSelected = true;
        /// <summary>
        /// m_bLoadData says the event sections are in memory, and m_bLoadText says the header in
        /// m_TubeInfo is current. Loaders clear these flags on entry and set them only on success,
        /// so a failed load leaves the properties reading the summary.
        /// </summary>
        private bool m_bLoadData;
        private bool m_bLoadText;
        private bool m_bSaved;
        private bool m_bCanSaveText;
        private bool m_isTextChanged;
        private string m_strMessage = string.Empty;
        /// <summary>
        /// When this is false and the data is not loaded, EventCount answers 0, IsEmptyEvent
        /// answers true and DateTime answers DateTime.MinValue, instead of reading the summary.
        /// </summary>
        private bool m_bHaveFile = true;
        /// <summary>
        /// Stamp for changes this object makes to event data. The TimeStamp property compares it
        /// with the TubeInfo stamp.
        /// </summary>
        private TimeStamp m_TimeStamp;
        /// <summary>
        /// Event count at which the temporary part of the raw list starts; zero means there is
        /// none. SetRecordTempIndex_EventCount sets it, AddSignalValue passes it to the engine as
        /// the append position, and ClearTempSignalValue and ClearSignalValue reset it.
        /// </summary>
        private long m_RecordTempIndex;

        /// <summary>
        /// Stored for callers; nothing in this class reads it.
        /// </summary>
        private bool m_IsOnCommandCalc;

        // 分段个数限制
        private long m_SectionCountUpperLimit = 0;

        // 穿插处理数据
        private VListEventSection m_ListEventSectionDeal = new VListEventSection();

        // append
        private VListEventSection m_ListEventSectionOrigin;
        /// <summary>
        /// Compensated twin of TubeInfo.ListEventSection: section i here pairs with raw section i.
        /// AddCustomSignalSection inserts custom columns here as references to the raw section's
        /// column. Error paths trim the raw list back to this list's length so the pairing holds.
        /// </summary>
        private VListEventSection m_ListEventSectionCompensation = new VListEventSection();
        /// <summary>
        /// During an append, m_ListEventSectionOrigin holds the previously recorded sections, and
        /// these fields hold their volume, abort and lost counts. AppendEventSection adds the
        /// counts back onto the new totals. m_AppendTime is the history entry that
        /// BackupEventSectionOrigin records.
        /// </summary>
        private float m_VolumeOrigin;
        private long m_AbortOrigin;
        private long m_LostOrigin;
        private AppendInfo m_AppendTime;

        /// <summary>
        /// Stored flag for callers that choose incremental saving; nothing in this class reads it.
        /// </summary>
        private bool m_UseIncrementSave;
        /// <summary>
        /// Number of events, counted from m_RecordTempIndex, that the caller has reported as
        /// already written. IsNeedSave and CopySaveData use it as the start of the unsaved part.
        /// </summary>
        private int m_SaveEventCount;

        public bool UseIncrementSave
        {
            get
            {
                return m_UseIncrementSave;
            }
            set
            {
                m_UseIncrementSave = value;
            }
        }

        public void SetSaveCount(int saveCount)
        {
            // Taken under m_ObjSync so the value cannot change while CopySaveData is using it as
            // an offset.
            lock (m_ObjSync) 
            {
                m_SaveEventCount = saveCount;
            }
        }

        public bool IsNeedSave()
        {
            // True when events exist beyond the saved part. Example: temp index 0, 5000 saved and
            // EventCount 7000 gives 5000 < 7000, so true; with EventCount 5000 it is false.
            // EventCount takes m_ObjSync again, which is allowed on the same thread.
            lock (m_ObjSync)
            {
                if (m_RecordTempIndex + m_SaveEventCount < EventCount)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Kept on the summary rather than the header, and written and read only by serialization
        /// version 6.
        /// </summary>
        public string ParameterRelation
        {
            get
            {
                return m_TubeSummaryInfo.ParameterRelation;
            }
            set
            {
                m_TubeSummaryInfo.ParameterRelation = value;
            }
        }

        public long ParameterTimeStamp
        {
            get
            {
                return m_TubeSummaryInfo.ParameterTimeStamp;
            }
            set
            {
                m_TubeSummaryInfo.ParameterTimeStamp = value;
            }
        }

        public bool HaveParameterRelation
        {
            get
            {
                // Both null and empty strings count as no relation.
                if(!string.IsNullOrEmpty(m_TubeSummaryInfo.ParameterRelation))
                {
                    return true;
                }

                return false;
            }
        }

        public int CopySaveData(EventSection eventSection)
        {
            // Asks the engine to copy from the raw list into eventSection, passing the temp index
            // plus the saved count as the position. With m_RecordTempIndex at zero the value
            // passed is just m_SaveEventCount, which is the same as the sum.
            lock (m_ObjSync)
            {
                if (m_RecordTempIndex != 0)
                {
                    m_ceEventSection.CopyOneEventSection(
                            TubeInfo.ListEventSection,
                            eventSection,
                            (int)(m_RecordTempIndex + m_SaveEventCount));
                }
                else
                {
                    m_ceEventSection.CopyOneEventSection(
                            TubeInfo.ListEventSection,
                            eventSection,
                            m_SaveEventCount);
                }
            }

            // The count is read after the copy and outside the lock, so it reflects whatever the
            // engine placed in eventSection.
            return eventSection.Count;
        }

        #endregion

        #region public

        public bool IsOnCommandCalc
        {
            get
            {
                return m_IsOnCommandCalc;
            }
            set
            {
                m_IsOnCommandCalc = value;
            }
        }

        /// <summary>
        /// The static accessors return the shared engine objects, so other classes work on the same
        /// instances the tubes use.
        /// </summary>
        public static ComputeEngineEventSection ComputeEngineEventSection
        {
            get
            {
                return m_ceEventSection;
            }
        }

        public static ComputeEngineCustomSignal ComputeEngineCustomSignal
        {
            get
            {
                return m_ceCustomSignal;
            }
        }

        public static ComputeEngineCompensation ComputeEngineCompensation
        {
            get
            {
                return m_ceCompensation;
            }
        }

        public AuditInfo AuditInfo
        {
            get
            {
                // Read from the summary even when the header is loaded.
                return m_TubeSummaryInfo.AuditInfo;
            }
        }

        public CTG_Tube()
        {
            // Starts with both load flags true, so properties read the empty TubeInfo. Location is
            // set through its property, which writes into that TubeInfo.
            m_TubeInfo = new TubeInfo();
            m_TubeSummaryInfo = new TubeSummaryInfo();

            m_bCollecting = false;
            m_bLoadData = true;
            m_bLoadText = true;
            m_bCanSaveText = false;
            m_bSaved = false;
            m_isTextChanged = false;

            this.Location = string.Empty;

            m_TimeStamp = new TimeStamp();
        }

        /// <summary>
        /// 通过拷贝方式构建Tube对象且修改status
        /// </summary>
        /// <param name="tube">RDC_Tube数据来源</param>
        /// <param name="bCopyData">是否需要拷贝数据</param>
        /// <returns>拷贝是否成功</returns>
        public bool Copy(ITube tube, bool bCopyData)
        {
            // Copies the header and summary from another tube, with or without its events. Any
            // exception is swallowed and reported as false, and whatever was copied before the
            // failure stays in place.
            bool bRetVal = true;
            try
            {
                m_TubeInfo.Copy(tube.TubeInfo, bCopyData);
                m_TubeSummaryInfo.Copy(tube.TubeSummaryInfo);

                // Run right after the copy so ListSignalCompose matches the copied ListSignal and
                // ListCustomSignal. FindSignalIndex and DealSignalValue rely on that layout.
                ComposeListSignal();

                if (!bCopyData)
                {
                    // Without events the tube becomes a fresh template: the summary count goes to
                    // zero with its IsEmptyEvent flag set false. The operator comes from the
                    // current factory operator rather than from the source tube.
                    m_TubeSummaryInfo.IsEmptyEvent = false;
                    m_TubeSummaryInfo.EventCount = 0;

                    m_TubeInfo.Operator = EldaTec_Factory.Operator;
                }
                else
                {
                    // The condition reads the source tube's compensation flag, not this tube's.
                    if(tube.UseCompensation)
                    {
                        // Both arguments null means no new matrices. CompensationSignalValue takes
                        // its reconversion branch only if m_bLoadData is already true here,
                        // because the flags below are reset only after this call.
                        CompensationSignalValue(null, null);
                    }
                }

                // After a copy the tube is idle, both parts count as loaded, and nothing is marked
                // saved or changed.
                m_bCollecting = false;
                m_bLoadText = true;
                m_bLoadData = true;
                m_bCanSaveText = false;
                m_bSaved = false;
                m_isTextChanged = false;
            }
            catch
            {
                bRetVal = false;
            }

            return bRetVal;
        }

        public string Message
        {
            get
            {
                return m_strMessage;
            }
            set
            {
                m_strMessage = value;
            }
        }

        public float Volume
        {
            get
            {
                // Reads the header value when the header is loaded, otherwise the summary value.
                if (m_bLoadText)
                {
                    return m_TubeInfo.Volume;
                }
                else
                {
                    return m_TubeSummaryInfo.Volume;
                }
            }
        }

        // 指示补偿功能状态, 对UI上的数据无用
        public bool UseCompensation
        {
            // Switching compensation off while data is loaded recomputes custom signals, because
            // CalcCustomSignalValue then writes into the raw list. Switching it on does not
            // reconvert here; CompensationSignalValue does that.
            get
            {
                return m_TubeInfo.UseCompensation;
            }
            set
            {
                m_TubeInfo.UseCompensation = value;

                if(!value && IsLoadData)
                {
                    RecalcCustomSignalValue();
                }
            }
        }

        public int RecordCriteriaEventCount
        {
            get
            {
                // The stopping-rule properties pass straight through to TubeInfo.
                // CopyStoppingRules and serialization version 4 onward carry the same fields.
                return TubeInfo.RecordCriteriaEventCount;
            }
            set
            {
                TubeInfo.RecordCriteriaEventCount = value;
            }
        }

        public bool UseRecordCriteriaEventCount
        {
            get
            {
                return TubeInfo.UseRecordCriteriaEventCount;
            }
            set
            {
                TubeInfo.UseRecordCriteriaEventCount = value;
            }
        }

        public string CriteriaGateName
        {
            get
            {
                return TubeInfo.CriteriaGateName;
            }
            set
            {
                TubeInfo.CriteriaGateName = value;
            }
        }

        public string CriteriaGateNameUID
        {
            get
            {
                return TubeInfo.CriteriaGateNameUID;
            }
            set
            {
                TubeInfo.CriteriaGateNameUID = value;
            }
        }

        public int RecordCriteriaTime_Second
        {
            get
            {
                return TubeInfo.RecordCriteriaTime_Second;
            }
            set
            {
                TubeInfo.RecordCriteriaTime_Second = value;
            }
        }

        public bool UseRecordCriteriaTime
        {
            get
            {
                return TubeInfo.UseRecordCriteriaTime;
            }
            set
            {
                TubeInfo.UseRecordCriteriaTime = value;
            }
        }

        public bool AHCompSync
        {
            get
            {
                return m_TubeInfo.AHCompSync;
            }
            set
            {
                m_TubeInfo.AHCompSync = value;
            }
        }

        // 指示对当前使用补偿数据情况
        public CompensationInfo CompensationInfoHeight
        {
            // The setter stores a new CompensationInfo built from the value rather than the
            // caller's own instance.
            get
            {
                return m_TubeInfo.CompensationInfoHeight;
            }
            set
            {
                m_TubeInfo.CompensationInfoHeight = new CompensationInfo(value);
            }
        }

        public CompensationInfo CompensationInfoArea
        {
            get
            {
                return m_TubeInfo.CompensationInfoArea;
            }
            set
            {
                m_TubeInfo.CompensationInfoArea = new CompensationInfo(value);
            }
        }

        public TimeStamp TimeStamp
        {
            get
            {
                // Returns the newer of the two stamps; for example, own Time 120 against TubeInfo
                // Time 100 returns the own stamp. Calls of TimeStamp.Modify elsewhere therefore
                // update whichever stamp is currently newer.
                if(m_TimeStamp.Time >= m_TubeInfo.TimeStamp.Time)
                {
                    return m_TimeStamp;
                }
                else
                {
                    return m_TubeInfo.TimeStamp;
                }
            }
        }

        public TubeInfo TubeInfo
        {
            get
            {
                // Replacing the TubeInfo does not rebuild ListSignalCompose or compensation. Those
                // are rebuilt only by the methods that call ComposeListSignal and
                // CheckCompensationInfo.
                return m_TubeInfo;
            }
            set
            {
                m_TubeInfo = value;
            }
        }

        public TubeSummaryInfo TubeSummaryInfo
        {
            get
            {
                return m_TubeSummaryInfo;
            }
            set
            {
                m_TubeSummaryInfo = value;
            }
        }

        public bool IsCollecting
        {
            get
            {
                return m_bCollecting;
            }
            set
            {
                m_bCollecting = value;
            }
        }

        public bool IsLoadText
        {
            get
            {
                // Selects header versus summary for Name, UID, SampleNO, Volume, IsFCSImport,
                // IsRecord and DateTime.
                return m_bLoadText;
            }
            set
            {
                m_bLoadText = value;
            }
        }

        public bool IsLoadData
        {
            get
            {
                // Selects in-memory events versus summary counts for EventCount and IsEmptyEvent,
                // and gates the custom-signal and compensation work.
                return m_bLoadData;
            }
            set
            {
                m_bLoadData = value;
            }
        }

        public bool IsSaved
        {
            get
            {
                return m_bSaved;
            }
            set
            {
                m_bSaved = value;
            }
        }

        public bool IsCanSaveText
        {
            get
            {
                return m_bCanSaveText;
            }
            set
            {
                m_bCanSaveText = value;
            }
        }

        public bool IsSelected
        {
            get
            {
                return m_bSelected;
            }
            set
            {
                m_bSelected = value;
            }
        }

        public bool IsTextChanged
        {
            get
            {
                return m_isTextChanged;
            }
            set
            {
                m_isTextChanged = value;
            }
        }

        public bool IsEmptyEvent
        {
            get
            {
                // Read under m_ObjSync so the count is not read in the middle of an append. With
                // loaded data, empty means zero events; unloaded with a file, the summary's flag
                // decides; with no file the tube counts as empty.
                lock (m_ObjSync)
                {
                    if (m_bLoadData)
                    {
                        if (m_TubeInfo.EventCount == 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (m_bHaveFile)
                    {
                        return m_TubeSummaryInfo.IsEmptyEvent;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }

        public bool IsFCSImport
        {
            get
            {
                if (m_bLoadText)
                {
                    return m_TubeInfo.IsFCSImport;
                }
                else
                {
                    return m_TubeSummaryInfo.IsFCSImport;
                }
            }
        }

        public string Location
        {
            get
            {
                // Both accessors tolerate a null TubeInfo: the getter answers an empty string and
                // the setter drops the value.
                if (m_TubeInfo != null)
                {
                    return m_TubeInfo.Location;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                if (m_TubeInfo != null)
                {
                    m_TubeInfo.Location = value;
                }
            }
        }

        public string PlateID
        {
             get
             {
                 if (m_TubeInfo != null)
                 {
                     return m_TubeInfo.PlateID;
                 }
                 else
                 {
                     return string.Empty;
                 }
             }
             set
             {
                 if (m_TubeInfo != null)
                 {
                     m_TubeInfo.PlateID = value;
                 }
             }
        }

        public string CompositeName
        {
            get
            {
                // Example: SampleNO "3" and Name "CD4" give "[3] CD4".
                return string.Format("[{0}] {1}", SampleNO, Name);
            }
        }

        public string Name
        {
            get
            {
                if (m_bLoadText)
                {
                    return m_TubeInfo.Name;
                }
                else
                {
                    return m_TubeSummaryInfo.Name;
                }
            }
            set
            {
                // Writes both header and summary so the name stays consistent whichever one the
                // getter reads later.
                if(m_TubeInfo != null)
                {
                    m_TubeInfo.Name = value;
                }

                if(m_TubeSummaryInfo != null)
                {
                    m_TubeSummaryInfo.Name = value;
                }
            }
        }

        public bool IsDataFileChanged(bool panelMode)
        {
            // A stored file name that no longer equals the name built from the current sample
            // number and name (ignoring case) counts as changed. As a side effect, GetTubeFileName
            // overwrites the cached m_TubeFileName that the save methods use.
            if(m_TubeSummaryInfo != null && m_TubeSummaryInfo.FileName != string.Empty)
            {
                string newFileName = GetTubeFileName(panelMode);
                if(!string.Equals(newFileName, m_TubeSummaryInfo.FileName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public DateTime DateTime
        {
            get
            {
                if (m_bLoadText)
                {
                    return m_TubeInfo.BeginTime;
                }
                else if (m_bHaveFile)
                {
                    return m_TubeSummaryInfo.DateTime;
                }
                else
                {
                    // No header and no file yields DateTime.MinValue.
                    return DateTime.MinValue;
                }
            }
        }

        public string UID
        {
            get
            {
                if (m_bLoadText)
                {
                    return m_TubeInfo.UID;
                }
                else
                {
                    return m_TubeSummaryInfo.UID;
                }
            }
        }

        public long DealEventCount
        {
            get
            {
                // Counts the list the user is looking at: the snapshot while collecting, the
                // compensated list when compensation is on, otherwise the raw list. No lock is
                // taken here.
                long count = 0;

                if (m_bCollecting)
                {
                    count = m_ceEventSection.GetTotalCount(m_ListEventSectionDeal);
                }
                else if (UseCompensation)
                {
                    count = m_ceEventSection.GetTotalCount(m_ListEventSectionCompensation);
                }
                else
                {
                    count = m_ceEventSection.GetTotalCount(TubeInfo.ListEventSection);
                }

                return count;
            }
        }


        // 收集完毕，存盘之前改变状态
        public bool IsRecord
        {
            get
            {
                if (m_bLoadText)
                {
                    return m_TubeInfo.IsRecord;
                }
                else
                {
                    return m_TubeSummaryInfo.IsRecord;
                }
            }
            set
            {
                // The header is written only when it is loaded, so an unloaded header keeps its
                // old value while the summary is updated.
                if (m_bLoadText)
                {
                    m_TubeInfo.IsRecord = value;
                }

                if (m_TubeSummaryInfo != null)
                {
                    m_TubeSummaryInfo.IsRecord = value;
                }
            }
        }

        public long EventCount
        {
            get
            {
                // Same three-way choice as IsEmptyEvent: the loaded count, then the summary count,
                // then zero when there is no file.
                lock (m_ObjSync)
                {
                    if (m_bLoadData)
                    {
                        return m_TubeInfo.EventCount;
                    }
                    else if (m_bHaveFile)
                    {
                        return m_TubeSummaryInfo.EventCount;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }

        public Int64 Capacity
        {
            get
            {
                // Reads the header's capacity directly, whatever the load flags say.
                return m_TubeInfo.Capacity;
            }
        }

        /// <summary>
        /// Stored for callers; nothing in this class reads it.
        /// </summary>
        public float CollectingAbortScale { get; set; }

        public float AbortRate
        {
            get
            {
                // Share of lost and aborted events among all events seen. Example: 9000 counted,
                // 600 aborted and 400 lost gives 1000 / 10000 = 0.1. With no counted events it
                // answers 0 even if aborts exist, which also avoids dividing zero by zero.
                long eventCount = DealEventCount;
                long abort = TubeInfo.Abort;
                float abortRate = 0;

                if (eventCount != 0)
                {
                    long totalAbort = abort + TubeInfo.Lost;
                    abortRate = (float)totalAbort / (totalAbort + eventCount);
                }
                else
                {
                    abortRate = 0;
                }

                return abortRate;
            }
        }

        // 删除数据所占用的内存
        public void ClearSignalValue()
        {
             // Frees the raw and compensated sections in one call so their pairing is not left
             // half-released. It then empties the snapshot under its own lock inside m_ObjSync and
             // drops the temp marker, which no longer points into any data.
             lock (m_ObjSync)
             {
                 m_ceEventSection.ReleaseListSection(m_TubeInfo.ListEventSection, m_ListEventSectionCompensation);

                 lock(m_ObjSyncDeal)
                 {
                    m_ceEventSection.ClearListSection(m_ListEventSectionDeal);
                 }

                 m_RecordTempIndex = 0;
             }

             // The stamp and notification happen after the locks are released, so observers can
             // read the tube without waiting on this thread.
             m_TubeInfo.TimeStamp.Modify();

            Notify((int)CollectMessage.COLLECT_SIGNALVALUECHANGECLEAR_MRI);
        }

        public void BeginAddSignalValue()
        {
            // Holds m_ObjSync until EndAddSignalValue, so several AddSignalValue calls and reads
            // happen as one unit. Both calls must come from the same thread, because Monitor.Exit
            // from a thread that does not own the lock throws SynchronizationLockException.
            Monitor.Enter(m_ObjSync);
        }

        public void EndAddSignalValue()
        {   
             Monitor.Exit(m_ObjSync);
        }

        // 追加数据
        public bool AddSignalValue(VListEventSection listEventSectionAdd, VListEventSection listEventSectionCompensation)
        {
            // Compensates the batch into listEventSectionCompensation, fills the custom-signal
            // columns of whichever batch the tube displays, and appends both through the
            // three-argument overload, all under m_ObjSync. Custom columns are computed before the
            // append so the appended sections already carry them.
            bool retVal = false;
            lock (m_ObjSync)
            {
                VListBool listRef = new VListBool();
                // listRef is filled by the converter and then handed to
                // AppendEventSectionCompensation together with the compensated batch.
                CalculateCompensationValue(listEventSectionAdd, listEventSectionCompensation, ref listRef);

                if (UseCompensation)
                {
                    CalcCustomSignalValue_AddSignalValue(listEventSectionCompensation);
                }
                else
                {
                    CalcCustomSignalValue_AddSignalValue(listEventSectionAdd);
                }

                retVal = AddSignalValue(listEventSectionAdd, listEventSectionCompensation, listRef);
             }

            return retVal;
        }


        // 追加数据, 调用前横向数组已经做了补偿
        public bool AddSignalValue(VListEventSection listEventSectionAdd, VListEventSection listEventSectionCompensation, VListBool listRef)
        {
            // m_SectionCountUpperLimit is computed on the first append and cached; zero means not
            // yet computed. This overload takes no lock itself. The two-argument overload calls it
            // inside m_ObjSync, and direct callers can hold that lock through BeginAddSignalValue.
            if (m_SectionCountUpperLimit == 0)
            {
                m_SectionCountUpperLimit = CTG_CalcTubeUpperLimit.CalcUpperLimitSectionCount(this);
            }

            // First batch after BackupEventSectionOrigin: if the last previously recorded section
            // is only partly full, a new section is started with its capacity reduced by that
            // section's filled count. Example: 7000 events in that section makes the new section
            // 7000 smaller, so AppendEventSection can later fold the two into one within a single
            // section's capacity.
            if (m_ListEventSectionOrigin != null && TubeInfo.ListEventSection.Count == 0 && m_ListEventSectionOrigin.Count > 0)
            {
                EventSection eventSection = m_ListEventSectionOrigin[m_ListEventSectionOrigin.Count - 1];
                if (eventSection.Count != eventSection.Capacity)
                {
                    EventSection tempEventSection = new EventSection(eventSection.SignalCount);
                    tempEventSection.Capacity -= eventSection.Count;
                    TubeInfo.ListEventSection.Add(tempEventSection);
                }
            }

            // During an append the section limit counts the previously recorded sections as well
            // as the new ones.
            int listCount = TubeInfo.ListEventSection.Count;
            if (m_ListEventSectionOrigin != null)
            {
                listCount += m_ListEventSectionOrigin.Count;
            }

            // At the limit, the batch may still be taken in part, up to the free room. With no
            // current section there is no last section to fill, so the batch is refused.
            if (listCount >= m_SectionCountUpperLimit)
            {
                if (TubeInfo.ListEventSection.Count == 0)
                {
                    return false;
                }
                long addCount = m_ceEventSection.GetTotalCount(listEventSectionAdd);
                EventSection eventSectionLast = TubeInfo.ListEventSection[TubeInfo.ListEventSection.Count - 1];
                // Room is the free space in the last current section plus the whole sections still
                // allowed, each holding MemoryManage.GetCapacity events.
                long remindCount = eventSectionLast.Capacity - eventSectionLast.Count;
                int eachCapacity = MemoryManage.GetCapacity();
                if (m_ListEventSectionOrigin == null)
                {
                    if (TubeInfo.ListEventSection.Count < m_SectionCountUpperLimit)
                    {
                        remindCount += (m_SectionCountUpperLimit - TubeInfo.ListEventSection.Count) * eachCapacity;
                    }
                }
                else
                {
                    EventSection eventSectionOriginLast = m_ListEventSectionOrigin[m_ListEventSectionOrigin.Count - 1];
                    if (eventSectionOriginLast.Count != eventSectionOriginLast.Capacity)
                    {
                        // A partly filled previous section will merge with the first new section,
                        // so the two count as one and the limit is raised by one. Example: limit
                        // 10 with 10 sections counted gives 10 < 11, so one more whole section of
                        // room is added.
                        if (listCount < m_SectionCountUpperLimit + 1)
                        {
                            remindCount += (m_SectionCountUpperLimit + 1 - listCount) * eachCapacity;
                        }
                    }
                    else if (listCount < m_SectionCountUpperLimit)
                    {
                        remindCount += (m_SectionCountUpperLimit - listCount) * eachCapacity;
                    }
                }

                if (remindCount < addCount)
                {
                    // A batch larger than the room is limited to the room through SetCountLimit;
                    // for example, 5000 incoming events against 1200 of room keeps 1200.
                    m_ceEventSection.SetCountLimit(listEventSectionAdd, (int)remindCount);
                }

                // No room at all refuses the batch.
                if (remindCount == 0)
                {
                    return false;
                }
            }

            bool bSuccess = false;
            try
            {
                // When a temp marker is set, the engine receives it as the position for the
                // append.
                if (m_RecordTempIndex > 0)
                {
                    bSuccess = m_ceEventSection.AppendEventSection(listEventSectionAdd, TubeInfo.ListEventSection, (int)m_RecordTempIndex);
                }
                else
                {
                    bSuccess = m_ceEventSection.AppendEventSection(listEventSectionAdd, TubeInfo.ListEventSection);
                }
                
                // A false result is turned into OutOfMemoryException and caught at once, so every
                // failure here returns false with the raw list left as the engine left it.
                if (!bSuccess)
                {
                    throw new OutOfMemoryException("out of memory, can't new EventSection for adding signal.");
                }
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                // 补偿数据
                if (m_RecordTempIndex > 0)
                {
                    // The compensated batch is appended against the raw list and listRef, again at
                    // the temp marker when one is set.
                    bSuccess = m_ceEventSection.AppendEventSectionCompensation(listEventSectionCompensation, 
                                                                               m_ListEventSectionCompensation,
                                                                               TubeInfo.ListEventSection, 
                                                                               listRef,
                                                                               (int)m_RecordTempIndex);
                }
                else
                {
                    bSuccess = m_ceEventSection.AppendEventSectionCompensation(listEventSectionCompensation,
                                                                               m_ListEventSectionCompensation,
                                                                               TubeInfo.ListEventSection, 
                                                                               listRef);
                }

                if (!bSuccess)
                {
                    // On failure the raw list is trimmed back to the compensated list's length,
                    // destroying the extra sections, so section i in both lists still pairs up.
                    while (TubeInfo.ListEventSection.Count > m_ListEventSectionCompensation.Count)
                    {
                        int lastIndex = TubeInfo.ListEventSection.Count - 1;
                        EventSection eventSection = TubeInfo.ListEventSection[lastIndex];
        
                        TubeInfo.ListEventSection.RemoveAt(lastIndex);
                        eventSection.Destroy();
                    }

                    throw new OutOfMemoryException("out of memory, can't new EventSection for adding signal compensation.");
                }
            }
            catch (Exception)
            {
                return false;
            }

            // Only a fully successful append marks the data as changed.
            m_TimeStamp.Modify();
            return true;
        }

        public bool CalculateCompensationValue(VListEventSection listEventSectionAdd, VListEventSection listEventSectionCompensation, ref VListBool listRef)
        {
            // Compensates the incoming batch into listEventSectionCompensation through
            // CTG_CalcCompensation. The last argument is false here, where the whole-list
            // conversions elsewhere in this class pass true.
            bool bSuccess = CTG_CalcCompensation.ConvertCompensation(this, listEventSectionAdd, listEventSectionCompensation, ref listRef, false);

            if (!bSuccess)
            {
                // 补偿数据错误
                while (TubeInfo.ListEventSection.Count > m_ListEventSectionCompensation.Count)
                {
                    // On failure the raw list is trimmed to the compensated list's length so the
                    // pairing rule of AddSignalValue holds.
                    int lastIndex = TubeInfo.ListEventSection.Count - 1;
                    EventSection eventSection = TubeInfo.ListEventSection[lastIndex];

                    eventSection.Destroy();
                    TubeInfo.ListEventSection.RemoveAt(lastIndex);
                }

                return bSuccess;
            }

            return true;
        }

        // 实时视图请求数据
        public void DealSignalValue(long nCount)
        {
            // Rebuilds the live-view snapshot of the newest nCount events. A request above the
            // event count, or any call while not collecting, is set to the full count. Example:
            // 50000 events and a request of 10000 skip the first 40000.
            lock (m_ObjSync)
            {
                if (nCount > TubeInfo.EventCount || !IsCollecting)
                {
                    nCount = TubeInfo.EventCount;
                }

                if (nCount > 0)
                {
                    long nSkipCount = TubeInfo.EventCount - nCount;

                    // nSignal counts the composed signals, so custom columns are included in the
                    // snapshot.
                    int nSignal = ListSignalCompose.Count;

                    // The snapshot lock is taken inside m_ObjSync, in the same order as
                    // ClearSignalValue.
                    lock(m_ObjSyncDeal)
                    {
                        // Returning here leaves both locks and skips the stamp and notification
                        // below. A call while not collecting, with events present, therefore
                        // changes nothing.
                        if (!IsCollecting)
                        {
                           return;
                        }

                        // 数据同步
                        m_ceEventSection.SynchronousSignalValue(m_ListEventSectionDeal, (int)nCount, nSignal);

                        // The snapshot is copied from the compensated list when compensation is
                        // on, matching what DealEventCount and GetListSignalValue show.
                        if (UseCompensation)
                        {
                            m_ceEventSection.CopyEventSection(m_ListEventSectionCompensation, m_ListEventSectionDeal, (int)nSkipCount);
                        }
                        else
                        {
                            m_ceEventSection.CopyEventSection(TubeInfo.ListEventSection, m_ListEventSectionDeal, (int)nSkipCount);
                        }
                    }
                }
                else
                {
                    // With no events the snapshot is emptied, and the notification below still
                    // goes out.
                    m_ceEventSection.ClearListSection(m_ListEventSectionDeal);
                }
            }

            // The stamp is touched only when events were considered, but observers are notified
            // either way.
            if (nCount > 0)
            {
                TimeStamp.Modify();
            }
            Notify((int)CollectMessage.COLLECT_SIGNALVALUEDEALED_MRI);
        }

        // 销毁数据
        public void ReleaseDealSignal()
        {
            // Frees the snapshot sections without taking m_ObjSyncDeal.
            m_ceEventSection.ReleaseListSection(m_ListEventSectionDeal);
        }

        // 标记数据
        public long RecordTempIndex
        {
            get
            {
                return m_RecordTempIndex;
            }
        }

        public void SetRecordTempIndex_EventCount()
        {
            // Marks the current end of the raw list as the start of temporary events.
            // AddSignalValue and CopySaveData then use it as an offset.
            lock (m_ObjSync)
            {
                m_RecordTempIndex = TubeInfo.EventCount;
            }
        }

        public void ClearTempSignalValue()
        {
            lock (m_ObjSync)
            {
                long nTempCount = m_RecordTempIndex;
                // When a marker is set, the raw and compensated lists are handed to
                // RemoveEventSection at that position and the marker is cleared. Later appends
                // then go back to plain appending.
                if (nTempCount != 0)
                {
                    m_ceEventSection.RemoveEventSection((int)m_RecordTempIndex, TubeInfo.ListEventSection, m_ListEventSectionCompensation);
                    m_RecordTempIndex = 0;
                }
            }
        }

        // 设置处理数据
        public void SetDealSignalValue(VListEventSection listEventSection)
        {
            // Replaces the snapshot reference without taking m_ObjSyncDeal, then stamps whichever
            // stamp is newer.
            m_ListEventSectionDeal = listEventSection;
            TimeStamp.Modify();
        }

        public VListEventSection ListEventSectionCompensation
        {
            get
            {
                return m_ListEventSectionCompensation;
            }
        }

        public void CheckCompensationInfo()
        {
            // Makes both compensation infos fit the current fluorescence channels. Height and area
            // channels are gathered from ListSignal in signal order.
            List<string> listAreaName = new List<string>();
            List<string> listHeightName = new List<string>();
            List<float> listAreaAuto = new List<float>();
            List<float> listHeightAuto = new List<float>();
            List<int> listAreaGain = new List<int>();
            List<int> listHeightGain = new List<int>();

            List<SignalInfo> listSignal = m_TubeInfo.ListSignal;
            int nSignal = listSignal.Count;
            for (int i = 0; i < nSignal; i++)
            {
                SignalInfo signal = listSignal[i];
                if (signal.IsFluorescenceChannel())
                {
                    string strChannelName = signal.ChannelName;
                    // Each fluorescence signal's channel is looked up by name in the cytometer
                    // info, which supplies its autofluorescence background and gain.
                    CytometerChannel channel = TubeInfo.CytometerInfo.FindChannel(strChannelName);
                    if (signal.ChannelSignalType ==  ChannelSignalType.CHANNELSIGNALTYPE_HEIGHT)
                    {
                        listHeightName.Add(strChannelName);
                        listHeightAuto.Add(channel.HAutoFluo);
                        listHeightGain.Add(channel.Gain);
                    }
                    else if (signal.ChannelSignalType == ChannelSignalType.CHANNELSIGNALTYPE_AREA)
                    {
                        listAreaName.Add(strChannelName);
                        listAreaAuto.Add(channel.AAutoFluo);
                        listAreaGain.Add(channel.Gain);
                    }
                }
            }

            // A missing info, or one whose matrix does not fit the channel list, is rebuilt for
            // the current channels, and Copy_Exist carries over the previous info's values. A
            // fitting info is left untouched.
            if (m_TubeInfo.CompensationInfoHeight == null || !m_TubeInfo.CompensationInfoHeight.CheckMatrix(listHeightName))
            {
                CompensationInfo compensationInfo = new CompensationInfo(listHeightName);
                // The background and gain arrays follow the order of the name list, which is the
                // signal-list order.
                compensationInfo.ArrayBackGroundValue = listHeightAuto.ToArray();
                compensationInfo.ArrayGain = listHeightGain.ToArray();
                if (m_TubeInfo.CompensationInfoHeight != null)
                {
                    compensationInfo.Copy_Exist(m_TubeInfo.CompensationInfoHeight);
                }
                m_TubeInfo.CompensationInfoHeight = compensationInfo;
            }

            if (m_TubeInfo.CompensationInfoArea == null || !m_TubeInfo.CompensationInfoArea.CheckMatrix(listAreaName))
            {
                CompensationInfo compensationInfo = new CompensationInfo(listAreaName);
                compensationInfo.ArrayBackGroundValue = listAreaAuto.ToArray();
                compensationInfo.ArrayGain = listAreaGain.ToArray();
                if (m_TubeInfo.CompensationInfoArea != null)
                {
                    compensationInfo.Copy_Exist(m_TubeInfo.CompensationInfoArea);
                }
                m_TubeInfo.CompensationInfoArea = compensationInfo;
            }

            // With no events, the conversion is still run against the raw list.
            if (IsEmptyEvent)
            {
                CTG_CalcCompensation.ConvertCompensation(this, m_TubeInfo.ListEventSection, m_ListEventSectionCompensation, true);
            }
        }

        // 改变Tube补偿矩阵配置
        public bool CompensationSignalValue(CompensationInfo compInfoHeight = null, CompensationInfo compInfoArea = null)
        {
            // With data loaded: optionally install new matrices, reconvert every raw section,
            // recompute custom signals and notify. Without data: store the matrices, refit them to
            // the channels and notify that the settings changed.
            if(m_bLoadData)
            {
                lock (m_ObjSync)
                {
                    CompensationInfo infoH = null;
                    CompensationInfo infoA = null;
                    bool bSucceed = true;
                    // New matrices are installed only when both are given. With one or none, the
                    // loaded branch only reconverts using the current matrices.
                    bool isModify = compInfoHeight != null && compInfoArea != null;

                    try
                    {
                        if (isModify)
                        {
                            // The previous infos are saved so an out-of-memory failure while
                            // refitting can restore them exactly.
                            infoH = CompensationInfoHeight;
                            infoA = CompensationInfoArea;

                            CompensationInfoHeight = compInfoHeight;
                            CompensationInfoArea = compInfoArea;

                            CheckCompensationInfo();
                        }
                    }
                    catch (OutOfMemoryException)
                    {
                        bSucceed = false;
                    }
                    finally
                    {
                        if (!bSucceed)
                        {
                            if (isModify)
                            {
                                m_TubeInfo.CompensationInfoHeight = infoH;
                                m_TubeInfo.CompensationInfoArea = infoA;
                            }
                        }
                    }

                    // The failure goes to the exception monitor with the tube name filled into the
                    // resource text, and the method returns false without notifying.
                    if (!bSucceed)
                    {
                        if (isModify)
                        {
                            string strCompensation = Resources.STRING_COMPENSATION_OUTOFMEMORY;
                            string strMsg = string.Format(strCompensation, Name);
                            CMN_ExceptionMonitor.AddException(new Exception(strMsg));

                            return false;
                        }
                    }

                    // A failed conversion returns false while still inside the lock, with no
                    // recalculation, stamp or notification.
                    bool bConvert = CTG_CalcCompensation.ConvertCompensation(this, TubeInfo.ListEventSection, m_ListEventSectionCompensation, true);

                    if (!bConvert)
                    {
                        return bConvert;
                    }

                    // Custom signals follow the compensated values, because CalcCustomSignalValue
                    // writes into the compensated list when compensation is on.
                    RecalcCustomSignalValue();

                    TimeStamp.Modify();
                }

                // The notification is sent after the lock is released.
                Notify((int)CollectMessage.COLLECT_SIGNALVALUECOMPENSATION_MRI);
            }
            else
            {
                // Without data, each given info is stored on its own, so one side can be replaced
                // alone.
                if (compInfoHeight != null)
                {
                    CompensationInfoHeight = compInfoHeight;
                }

                if (compInfoArea != null)
                {
                    CompensationInfoArea = compInfoArea;
                }

                CheckCompensationInfo();

                Notify((int)CollectMessage.COLLECT_COMPENSATIONINFOCHANGE_MRI);
             }

            return true;
        }

        // 获得ListSignal中对应的Index
        // 没找到返回-1
        public int FindSignalIndex(SignalInfo signal)
        {
            // Composed indices: regular signals take 0 to n-1 and custom signals n onward.
            // Example: 8 regular signals and a match at custom position 1 gives 9; no match gives
            // -1.
            int nCount = m_TubeInfo.ListSignal.Count;
            for (int i = 0; i < nCount; i++)
            {
                if (m_TubeInfo.ListSignal[i].IsEqual(signal))
                {
                    return i;
                }
            }

            List<CustomSignalInfo> listSignal = m_TubeInfo.ListCustomSignal;
            for (int i = 0; i < listSignal.Count; i++)
            {
                if (listSignal[i].IsEqual(signal))
                {
                    return (nCount + i);
                }
            }

            return (-1);
        }

        // 获得ListSignal中对应的Index
        // 没找到返回-1
        public int FindSignalIndex(string signalNameNoLabel)
        {
            // "Width" in any letter case maps to the last width-type signal instead of a name
            // match. Other names are compared without their labels, ignoring case, first among
            // regular signals and then among custom signals, in the same composed index space.
            if(string.Equals(signalNameNoLabel, "Width", StringComparison.OrdinalIgnoreCase))
            {
                return FindWidthSignalIndex();
            }

            List<SignalInfo> listSignalInfo = m_TubeInfo.ListSignal;
            int nCount = listSignalInfo.Count;

            for (int i = 0; i < nCount; i++)
            {
                if (string.Equals(listSignalInfo[i].SignalNameWithoutLable, signalNameNoLabel, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            List<CustomSignalInfo> listSignal = m_TubeInfo.ListCustomSignal;
            for (int i = 0; i < listSignal.Count; i++)
            {
                if (string.Equals(listSignal[i].SignalName, signalNameNoLabel, StringComparison.OrdinalIgnoreCase))
                {
                    return (nCount+i);
                }
            }

            return (-1);
        }

        private int FindWidthSignalIndex()
        {
            // Scans from the end, so with several width signals the last one is returned.
            List<SignalInfo> listSignalInfo = m_TubeInfo.ListSignal;
            int nCount = listSignalInfo.Count;

            for (int i = nCount-1; i >= 0; i--)
            {
                if (listSignalInfo[i].ChannelSignalType == ChannelSignalType.CHANNELSIGNALTYPE_WIDTH)
                {
                    return i;
                }
            }

            return -1;
        }

        public int FindSignalIndex(string signalName, bool containLabel)
        {
            // Without labels this defers to the label-free overload, including its Width rule.
            // With labels it compares the full SignalName and has no Width rule.
            if(!containLabel)
            {
                return FindSignalIndex(signalName);
            }

            List<SignalInfo> listSignalInfo = m_TubeInfo.ListSignal;
            int nCount = listSignalInfo.Count;

            for (int i = 0; i < nCount; i++)
            {
                if (string.Equals(listSignalInfo[i].SignalName, signalName, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            List<CustomSignalInfo> listSignal = m_TubeInfo.ListCustomSignal;
            for (int i = 0; i < listSignal.Count; i++)
            {
                if(string.Equals(listSignal[i].SignalName, signalName, StringComparison.OrdinalIgnoreCase))
                {
                    return (nCount + i);
                }
            }

            return (-1);
        }

        public int FindSignalIndex(TubeInfo tubeInfo, string signalNameNoLabel)
        {
            // The same label-free search run on another TubeInfo. It has no Width rule, so callers
            // check for "Width" themselves.
            List<SignalInfo> listSignalInfo = tubeInfo.ListSignal;
            int nCount = listSignalInfo.Count;

            for (int i = 0; i < nCount; i++)
            {
                if (string.Equals(listSignalInfo[i].SignalNameWithoutLable, signalNameNoLabel, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            List<CustomSignalInfo> listSignal = tubeInfo.ListCustomSignal;
            for (int i = 0; i < listSignal.Count; i++)
            {
                if (string.Equals(listSignal[i].SignalName, signalNameNoLabel, StringComparison.OrdinalIgnoreCase))
                {
                    return (nCount + i);
                }
            }

            return (-1);
        }

        // 获取该通道对应Index的信号值
        public VListSignalSection GetListSignalValue(SignalInfo signal)
        {
            // An unknown signal gives -1 and therefore an empty list.
            int nSignal = FindSignalIndex(signal);
            return GetListSignalValue(nSignal);
        }

        // 获取Index对应通道的信号值
        public VListSignalSection GetListSignalValue(int idxSignal)
        {
            // Outside collection, reads the compensated list when compensation is on and events
            // exist, otherwise the raw list; these reads take no lock. During collection the
            // snapshot is read under m_ObjSyncDeal. An index of -1 returns an empty list.
            VListSignalSection listSignalValue = new VListSignalSection();

            if (idxSignal != -1)
            {
                if (!m_bCollecting)
                {
                    if (UseCompensation && !IsEmptyEvent)
                    {
                        m_ceEventSection.GetListSignalSection(m_ListEventSectionCompensation, idxSignal, listSignalValue);
                    }
                    else
                    {
                        m_ceEventSection.GetListSignalSection(TubeInfo.ListEventSection, idxSignal, listSignalValue);
                    }
                }
                else
                {
                    if (m_ListEventSectionDeal != null)
                    {
                        lock (m_ObjSyncDeal)
                        {
                            m_ceEventSection.GetListSignalSection(m_ListEventSectionDeal, idxSignal, listSignalValue);
                        }
                    }
                }
            }

            return listSignalValue;
        }

        // 获取Index对应通道加入了上下限的信号值
        private void CalcSignalValueMaxMin(VListEventSection listEventSection, ref VListFloat listValueMax, ref VListFloat listValueMin)
        {
            // An empty list leaves the caller's max and min lists as they were.
            int nCount = listEventSection.Count;
            if (nCount == 0)
            {
                return;
            }

            m_ceEventSection.GetValueMaxAndMin(listEventSection, ref listValueMax, ref listValueMin);
        }

        public Dictionary<ChannelDefine, string> GetFluorescentChannel()
        {
            // Maps each fluorescence ChannelID to its channel name. When several signals share an
            // ID, the first signal's name is kept.
            Dictionary<ChannelDefine, string> dicFluorescentChannel = new Dictionary<ChannelDefine, string>(); 
            for (int i = 0; i < m_TubeInfo.ListSignal.Count; i++)
            {
               SignalInfo signal = m_TubeInfo.ListSignal[i];
                if (signal.IsFluorescenceChannel())
                {
                    if (!dicFluorescentChannel.ContainsKey(m_TubeInfo.ListSignal[i].ChannelID))
                    {
                        dicFluorescentChannel.Add(m_TubeInfo.ListSignal[i].ChannelID, m_TubeInfo.ListSignal[i].ChannelName);
                    }
                }
            }

            return dicFluorescentChannel;
        }

        public void SetFluorescentChannel(Dictionary<ChannelDefine, string> dicFluorescent)
        {
            // Renames the signals whose ChannelID is in the dictionary: each element is read,
            // edited and stored back into its slot. Only ListSignal changes here, not the
            // cytometer info.
            List<SignalInfo> listSignal = TubeInfo.ListSignal;

            for (int i = 0; i < listSignal.Count; i++)
            {
                 if (dicFluorescent.ContainsKey(listSignal[i].ChannelID))
                 {
                     SignalInfo signal = listSignal[i];
                     signal.ChannelName = dicFluorescent[listSignal[i].ChannelID];

                     listSignal[i] = signal;
                 }
            }

            Notify((int)CollectMessage.COLLECT_CYTOMETERINFOCHANGE_MRI);
        }

        public void SetFluorescentChannel(Dictionary<ChannelDefine, List<object>> dicFluorescent)
        {
            foreach(KeyValuePair<ChannelDefine, List<object>> item in dicFluorescent)
            {
                List<object> listItem = item.Value;
                // Each entry must hold exactly three items: channel name, label, and whether
                // fluorescence is used. Other entries, and channel names the cytometer does not
                // know, are skipped.
                if(listItem != null && listItem.Count == 3)
                {
                    string strChannelName = (string)listItem[0];
                    string strLabel = (string)listItem[1];
                    bool isSelected = (bool)listItem[2];

                    CytometerChannel cytometerChannel = TubeInfo.CytometerInfo.FindChannel(strChannelName);

                    if(cytometerChannel != null)
                    {
                        // The channel value is read, renamed and assigned back before the label
                        // and use flag are set.
                        Channel newChannel = cytometerChannel.Channel;
                        newChannel.ChannelName = strChannelName;
                        cytometerChannel.Channel = newChannel;
                        cytometerChannel.Label = strLabel;
                        cytometerChannel.UseFluorescence = isSelected;
                    }
                }
            }

            // Order matters. The cytometer signal list is rebuilt and adopted first. Custom
            // signals whose operands vanished are then dropped, checked against the new list.
            // Finally the composed list is rebuilt and compensation is refitted to the new
            // fluorescence channels.
            TubeInfo.CytometerInfo.UpdateTriggerLogicAndWidth();
            TubeInfo.CytometerInfo.UpdateListSignal();
            TubeInfo.ListSignal = TubeInfo.CytometerInfo.ListSignal;

            List<CustomSignalInfo> listValidCustomSignalInfo = CheckVaildCustomSignal(TubeInfo.ListCustomSignal);
            TubeInfo.ListCustomSignal = listValidCustomSignalInfo;
            ComposeListSignal();

            CheckCompensationInfo();

            Notify((int)CollectMessage.COLLECT_CYTOMETERINFOCHANGE_MRI);
        }

        public void SetChannelLabel(Dictionary<ChannelDefine, List<object>> dicFluorescent)
        {
            foreach (KeyValuePair<ChannelDefine, List<object>> item in dicFluorescent)
            {
                List<object> listItem = item.Value;
                // Looser than SetFluorescentChannel: three or more items are accepted, and only
                // selected channels get the label. Labels change no channel set, so compensation
                // is not refitted.
                if (listItem != null && listItem.Count >= 3)
                {
                    string strChannelName = (string)listItem[0];
                    string strLabel = (string)listItem[1];
                    bool isSelected = (bool)listItem[2];

                    if (isSelected)
                    {
                        CytometerChannel cytometerChannel = TubeInfo.CytometerInfo.FindChannel(strChannelName);

                        if (cytometerChannel != null)
                        {
                            cytometerChannel.Label = strLabel;
                        }
                    }
                }
            }

            TubeInfo.CytometerInfo.SynchronizeListSignal();
            TubeInfo.ListSignal = TubeInfo.CytometerInfo.ListSignal;
            ComposeListSignal();

            Notify((int)CollectMessage.COLLECT_CHANNELLABELCHANGE_MRI);
        }

        public void GenerateTubeSummaryInfo()
        {
            // Fills the summary from the header. FileName comes from the cached m_TubeFileName, so
            // GetTubeFileName(bool) or GetAttributeFromTubeInfo must have run first, or an empty
            // name is stored.
            if (m_TubeSummaryInfo == null)
            {
                m_TubeSummaryInfo = new TubeSummaryInfo();
            }

            m_TubeSummaryInfo.Name = m_TubeInfo.Name;
            m_TubeSummaryInfo.UID = m_TubeInfo.UID;
            m_TubeSummaryInfo.FileName = GetTubeFileName();
            m_TubeSummaryInfo.IsFCSImport = m_TubeInfo.IsFCSImport;
            m_TubeSummaryInfo.DateTime = m_TubeInfo.BeginTime;
            m_TubeSummaryInfo.Volume = m_TubeInfo.Volume;
            m_TubeSummaryInfo.SampleNO = m_TubeInfo.SampleNo;

            // Counts are copied only when data is loaded; otherwise the summary keeps its previous
            // counts.
            if (m_bLoadData)
            {
                m_TubeSummaryInfo.EventCount = m_TubeInfo.EventCount;
                m_TubeSummaryInfo.IsEmptyEvent = IsEmptyEvent;
            }
        }

        private void SynchronizeTubeSummaryInfo()
        {
            // Differs from GenerateTubeSummaryInfo in two ways: FileName comes from the header's
            // DataFile, and without loaded data the counts come from the header Total. For
            // example, Total 0 marks the summary empty.
            if(m_TubeSummaryInfo == null)
            {
                m_TubeSummaryInfo = new TubeSummaryInfo();
            }

            m_TubeSummaryInfo.Name = m_TubeInfo.Name;
            m_TubeSummaryInfo.UID = m_TubeInfo.UID;
            m_TubeSummaryInfo.FileName = m_TubeInfo.DataFile;
            m_TubeSummaryInfo.IsFCSImport = m_TubeInfo.IsFCSImport;
            m_TubeSummaryInfo.DateTime = m_TubeInfo.BeginTime;
            m_TubeSummaryInfo.Volume = m_TubeInfo.Volume;
            m_TubeSummaryInfo.SampleNO = m_TubeInfo.SampleNo;

            if(m_bLoadData)
            {
                m_TubeSummaryInfo.EventCount = m_TubeInfo.EventCount;
                m_TubeSummaryInfo.IsEmptyEvent = IsEmptyEvent;
            }
            else
            {
                m_TubeSummaryInfo.EventCount = m_TubeInfo.Total;
                m_TubeSummaryInfo.IsEmptyEvent = m_TubeInfo.Total == 0 ? true : false;
            }
        }

        public string GetUIDFileName()
        {
            // Example: UID "abc" gives "abc.fcs".
            return UID + FCSEXTENSION;
        }

        private const string m_leftBracket = "[";
        private const string m_rightBracket = "]";
        /// <summary>
        /// Cached result of the last GetTubeFileName(bool) or GetAttributeFromTubeInfo call; it
        /// stays empty until one of them runs.
        /// </summary>
        private string m_TubeFileName = string.Empty;

        public string GetTubeFileName(bool panelMode)
        {
            if(panelMode)
            {
                // Example: SampleNO "A01" and Name "Tube1" give "[A01]Tube1.fcs" in panel mode,
                // with no space unlike CompositeName, and "Tube1.fcs" otherwise. The result is
                // also cached for the save methods.
                m_TubeFileName = m_leftBracket + SampleNO + m_rightBracket + Name + FCSEXTENSION;
            }
            else
            {
                m_TubeFileName = Name + FCSEXTENSION;
            }
            return m_TubeFileName ;
        }

        public string GetTubeFileName()
        {
            // Returns the cache without recomputing it.
            return m_TubeFileName ;
        }

        public string GetTubeOldFileName()
        {
            // Example: Name "Tube1" gives "Tube1.fcs3".
            if (m_bLoadText)
            {
                return (m_TubeInfo.Name + OLDFCSEXTENSION);
            }
            else
            {
                return (m_TubeSummaryInfo.Name + OLDFCSEXTENSION);
            }
        }

        public string GetTubeSummaryFileName()
        {
            if(m_TubeSummaryInfo != null)
            {
                return m_TubeSummaryInfo.FileName;
            }
            else
            {
                return string.Empty;
            }
        }

        public virtual void Deserialize_NoEventData(IFormatter formatter, Stream stream)
        {
            // Both flags are cleared first, so if reading throws, the tube is left reading its
            // summary. The stream holds a version number followed by fields in a fixed order that
            // must match Serialize_NoEventData exactly.
            m_bLoadText = false;
            m_bLoadData = false;

            int iSerializeVersion = (int)formatter.Deserialize(stream);
            switch (iSerializeVersion)
            {
                // Versions 1 and 2 have the same layout.
                case 0x01:
                    {
                        m_TubeInfo.Name = (string)formatter.Deserialize(stream);
                        m_TubeInfo.UID = (string)formatter.Deserialize(stream);

                        // Dates are stored as invariant-culture strings; a string that does not
                        // parse leaves DateTime.MinValue.
                        string sTemp = (string)formatter.Deserialize(stream);
                        DateTime tempDateTime = DateTime.MinValue;
                        DateTime.TryParse(
                            sTemp,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out tempDateTime);
                        m_TubeInfo.BeginTime = tempDateTime;

                        sTemp = (string)formatter.Deserialize(stream);
                        tempDateTime = DateTime.MinValue;
                        DateTime.TryParse(
                            sTemp,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out tempDateTime);
                        m_TubeInfo.EndTime = tempDateTime;

                        sTemp = (string)formatter.Deserialize(stream);
                        tempDateTime = DateTime.MinValue;
                        DateTime.TryParse(
                            sTemp,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out tempDateTime);
                        m_TubeInfo.Date = tempDateTime;

                        m_TubeInfo.Parameters = (int)formatter.Deserialize(stream);
                        m_TubeInfo.Experiment = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Project = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Operator = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Institution = (string)formatter.Deserialize(stream);
                        m_TubeInfo.DataFile = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Cytometer = (string)formatter.Deserialize(stream);
                        m_TubeInfo.SampleNo = (string)formatter.Deserialize(stream);
                        m_TubeInfo.SampleSource = (string)formatter.Deserialize(stream);
                        m_TubeInfo.System = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Cells = (string)formatter.Deserialize(stream);
                        m_TubeInfo.IsFCSImport = (bool)formatter.Deserialize(stream);

                        // Counts are read as objects and parsed through ToString, so both numbers
                        // and numeric strings are accepted; anything else becomes 0.
                        long totalValue = long.MinValue;
                        bool isTotalParseSuccess = long.TryParse(formatter.Deserialize(stream).ToString(), out totalValue);
                        if (isTotalParseSuccess)
                        {
                            m_TubeInfo.Total = totalValue;
                        }
                        else
                        {
                            m_TubeInfo.Total = 0;
                        }

                        long lostValue = long.MinValue;
                        bool isLostParseSuccess = long.TryParse(formatter.Deserialize(stream).ToString(), out lostValue);
                        if (isLostParseSuccess)
                        {
                            m_TubeInfo.Lost = lostValue;
                        }
                        else
                        {
                            m_TubeInfo.Lost = 0;
                        }

                        long abortValue = long.MinValue;
                        bool isAbortParseSuccess = long.TryParse(formatter.Deserialize(stream).ToString(), out abortValue);
                        if (isAbortParseSuccess)
                        {
                            m_TubeInfo.Abort = abortValue;
                        }
                        else
                        {
                            m_TubeInfo.Abort = 0;
                        }

                        m_TubeInfo.Trigger = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Comment = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Gate = (int)formatter.Deserialize(stream);
                        m_TubeInfo.Gating = (string)formatter.Deserialize(stream);
                        // The signal list, cytometer and compensation objects come straight from
                        // the formatter and replace the header's current objects.
                        m_TubeInfo.ListSignal = (List<SignalInfo>)formatter.Deserialize(stream);
                        m_TubeInfo.CytometerInfo = (CytometerInfo)formatter.Deserialize(stream);
                        m_TubeInfo.UseCompensation = (bool)formatter.Deserialize(stream);
                        m_TubeInfo.CompensationInfoHeight = (CompensationInfo)formatter.Deserialize(stream);
                        m_TubeInfo.CompensationInfoArea = (CompensationInfo)formatter.Deserialize(stream);
                        m_TubeInfo.Remarks = (string)formatter.Deserialize(stream);
                        m_TubeInfo.IsRecord = (bool)formatter.Deserialize(stream);
                        
                        // The flags are set only after every field of this version has been read.
                        // Compensation is then reconverted against whatever raw list the header
                        // holds, which is not part of this stream.
                        m_bLoadText = true;
                        m_bLoadData = true;

                        if (UseCompensation)
                        {
                            CTG_CalcCompensation.ConvertCompensation(this, m_TubeInfo.ListEventSection, m_ListEventSectionCompensation, true);
                        }

                        TimeStamp.Modify();
                        break;
                    }
                case 0x02:
                    {
                        m_TubeInfo.Name = (string)formatter.Deserialize(stream);
                        m_TubeInfo.UID = (string)formatter.Deserialize(stream);

                        string sTemp = (string)formatter.Deserialize(stream);
                        DateTime tempDateTime = DateTime.MinValue;
                        DateTime.TryParse(
                            sTemp,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out tempDateTime);
                        m_TubeInfo.BeginTime = tempDateTime;

                        sTemp = (string)formatter.Deserialize(stream);
                        tempDateTime = DateTime.MinValue;
                        DateTime.TryParse(
                            sTemp,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out tempDateTime);
                        m_TubeInfo.EndTime = tempDateTime;

                        sTemp = (string)formatter.Deserialize(stream);
                        tempDateTime = DateTime.MinValue;
                        DateTime.TryParse(
                            sTemp,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out tempDateTime);
                        m_TubeInfo.Date = tempDateTime;

                        m_TubeInfo.Parameters = (int)formatter.Deserialize(stream);
                        m_TubeInfo.Experiment = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Project = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Operator = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Institution = (string)formatter.Deserialize(stream);
                        m_TubeInfo.DataFile = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Cytometer = (string)formatter.Deserialize(stream);
                        m_TubeInfo.SampleNo = (string)formatter.Deserialize(stream);
                        m_TubeInfo.SampleSource = (string)formatter.Deserialize(stream);
                        m_TubeInfo.System = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Cells = (string)formatter.Deserialize(stream);
                        m_TubeInfo.IsFCSImport = (bool)formatter.Deserialize(stream);

                        long totalValue = long.MinValue;
                        bool isTotalParseSuccess = long.TryParse(formatter.Deserialize(stream).ToString(), out totalValue);
                        if (isTotalParseSuccess)
                        {
                            m_TubeInfo.Total = totalValue;
                        }
                        else
                        {
                            m_TubeInfo.Total = 0;
                        }

                        long lostValue = long.MinValue;
                        bool isLostParseSuccess = long.TryParse(formatter.Deserialize(stream).ToString(), out lostValue);
                        if (isLostParseSuccess)
                        {
                            m_TubeInfo.Lost = lostValue;
                        }
                        else
                        {
                            m_TubeInfo.Lost = 0;
                        }

                        long abortValue = long.MinValue;
                        bool isAbortParseSuccess = long.TryParse(formatter.Deserialize(stream).ToString(), out abortValue);
                        if (isAbortParseSuccess)
                        {
                            m_TubeInfo.Abort = abortValue;
                        }
                        else
                        {
                            m_TubeInfo.Abort = 0;
                        }

                        m_TubeInfo.Trigger = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Comment = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Gate = (int)formatter.Deserialize(stream);
                        m_TubeInfo.Gating = (string)formatter.Deserialize(stream);
                        m_TubeInfo.ListSignal = (List<SignalInfo>)formatter.Deserialize(stream);
                        m_TubeInfo.CytometerInfo = (CytometerInfo)formatter.Deserialize(stream);
                        m_TubeInfo.UseCompensation = (bool)formatter.Deserialize(stream);
                        m_TubeInfo.CompensationInfoHeight = (CompensationInfo)formatter.Deserialize(stream);
                        m_TubeInfo.CompensationInfoArea = (CompensationInfo)formatter.Deserialize(stream);
                        m_TubeInfo.Remarks = (string)formatter.Deserialize(stream);
                        m_TubeInfo.IsRecord = (bool)formatter.Deserialize(stream);
                        m_bLoadText = true;
                        m_bLoadData = true;

                        if (UseCompensation)
                        {
                            CTG_CalcCompensation.ConvertCompensation(this, m_TubeInfo.ListEventSection, m_ListEventSectionCompensation, true);
                        }

                        TimeStamp.Modify();
                        break;
                    }
                // Version 3 adds AHCompSync right after UseCompensation.
                case 0x03:
                    {
                        m_TubeInfo.Name = (string)formatter.Deserialize(stream);
                        m_TubeInfo.UID = (string)formatter.Deserialize(stream);

                        string sTemp = (string)formatter.Deserialize(stream);
                        DateTime tempDateTime = DateTime.MinValue;
                        DateTime.TryParse(
                            sTemp,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out tempDateTime);
                        m_TubeInfo.BeginTime = tempDateTime;

                        sTemp = (string)formatter.Deserialize(stream);
                        tempDateTime = DateTime.MinValue;
                        DateTime.TryParse(
                            sTemp,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out tempDateTime);
                        m_TubeInfo.EndTime = tempDateTime;

                        sTemp = (string)formatter.Deserialize(stream);
                        tempDateTime = DateTime.MinValue;
                        DateTime.TryParse(
                            sTemp,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out tempDateTime);
                        m_TubeInfo.Date = tempDateTime;

                        m_TubeInfo.Parameters = (int)formatter.Deserialize(stream);
                        m_TubeInfo.Experiment = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Project = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Operator = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Institution = (string)formatter.Deserialize(stream);
                        m_TubeInfo.DataFile = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Cytometer = (string)formatter.Deserialize(stream);
                        m_TubeInfo.SampleNo = (string)formatter.Deserialize(stream);
                        m_TubeInfo.SampleSource = (string)formatter.Deserialize(stream);
                        m_TubeInfo.System = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Cells = (string)formatter.Deserialize(stream);
                        m_TubeInfo.IsFCSImport = (bool)formatter.Deserialize(stream);

                        long totalValue = long.MinValue;
                        bool isTotalParseSuccess = long.TryParse(formatter.Deserialize(stream).ToString(), out totalValue);
                        if (isTotalParseSuccess)
                        {
                            m_TubeInfo.Total = totalValue;
                        }
                        else
                        {
                            m_TubeInfo.Total = 0;
                        }

                        long lostValue = long.MinValue;
                        bool isLostParseSuccess = long.TryParse(formatter.Deserialize(stream).ToString(), out lostValue);
                        if (isLostParseSuccess)
                        {
                            m_TubeInfo.Lost = lostValue;
                        }
                        else
                        {
                            m_TubeInfo.Lost = 0;
                        }

                        long abortValue = long.MinValue;
                        bool isAbortParseSuccess = long.TryParse(formatter.Deserialize(stream).ToString(), out abortValue);
                        if (isAbortParseSuccess)
                        {
                            m_TubeInfo.Abort = abortValue;
                        }
                        else
                        {
                            m_TubeInfo.Abort = 0;
                        }

                        m_TubeInfo.Trigger = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Comment = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Gate = (int)formatter.Deserialize(stream);
                        m_TubeInfo.Gating = (string)formatter.Deserialize(stream);
                        m_TubeInfo.ListSignal = (List<SignalInfo>)formatter.Deserialize(stream);
                        m_TubeInfo.CytometerInfo = (CytometerInfo)formatter.Deserialize(stream);
                        m_TubeInfo.UseCompensation = (bool)formatter.Deserialize(stream);
                        m_TubeInfo.AHCompSync = (bool)formatter.Deserialize(stream);
                        m_TubeInfo.CompensationInfoHeight = (CompensationInfo)formatter.Deserialize(stream);
                        m_TubeInfo.CompensationInfoArea = (CompensationInfo)formatter.Deserialize(stream);
                        m_TubeInfo.Remarks = (string)formatter.Deserialize(stream);
                        m_TubeInfo.IsRecord = (bool)formatter.Deserialize(stream);

                        m_bLoadText = true;
                        m_bLoadData = true;

                        if (UseCompensation)
                        {
                            CTG_CalcCompensation.ConvertCompensation(this, m_TubeInfo.ListEventSection, m_ListEventSectionCompensation, true);
                        }

                        TimeStamp.Modify();
                        break;
                    }
                // Version 4 adds six stopping-rule fields after the version 3 layout. They are
                // read after the stamp and compensation steps, which touch no stream data, so the
                // read order still matches the writer.
                case 0x04:
                    {
                        m_TubeInfo.Name = (string)formatter.Deserialize(stream);
                        m_TubeInfo.UID = (string)formatter.Deserialize(stream);

                        string sTemp = (string)formatter.Deserialize(stream);
                        DateTime tempDateTime = DateTime.MinValue;
                        DateTime.TryParse(
                            sTemp,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out tempDateTime);
                        m_TubeInfo.BeginTime = tempDateTime;

                        sTemp = (string)formatter.Deserialize(stream);
                        tempDateTime = DateTime.MinValue;
                        DateTime.TryParse(
                            sTemp,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out tempDateTime);
                        m_TubeInfo.EndTime = tempDateTime;

                        sTemp = (string)formatter.Deserialize(stream);
                        tempDateTime = DateTime.MinValue;
                        DateTime.TryParse(
                            sTemp,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out tempDateTime);
                        m_TubeInfo.Date = tempDateTime;

                        m_TubeInfo.Parameters = (int)formatter.Deserialize(stream);
                        m_TubeInfo.Experiment = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Project = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Operator = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Institution = (string)formatter.Deserialize(stream);
                        m_TubeInfo.DataFile = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Cytometer = (string)formatter.Deserialize(stream);
                        m_TubeInfo.SampleNo = (string)formatter.Deserialize(stream);
                        m_TubeInfo.SampleSource = (string)formatter.Deserialize(stream);
                        m_TubeInfo.System = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Cells = (string)formatter.Deserialize(stream);
                        m_TubeInfo.IsFCSImport = (bool)formatter.Deserialize(stream);

                        long totalValue = long.MinValue;
                        bool isTotalParseSuccess = long.TryParse(formatter.Deserialize(stream).ToString(), out totalValue);
                        if (isTotalParseSuccess)
                        {
                            m_TubeInfo.Total = totalValue;
                        }
                        else
                        {
                            m_TubeInfo.Total = 0;
                        }

                        long lostValue = long.MinValue;
                        bool isLostParseSuccess = long.TryParse(formatter.Deserialize(stream).ToString(), out lostValue);
                        if (isLostParseSuccess)
                        {
                            m_TubeInfo.Lost = lostValue;
                        }
                        else
                        {
                            m_TubeInfo.Lost = 0;
                        }

                        long abortValue = long.MinValue;
                        bool isAbortParseSuccess = long.TryParse(formatter.Deserialize(stream).ToString(), out abortValue);
                        if (isAbortParseSuccess)
                        {
                            m_TubeInfo.Abort = abortValue;
                        }
                        else
                        {
                            m_TubeInfo.Abort = 0;
                        }

                        m_TubeInfo.Trigger = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Comment = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Gate = (int)formatter.Deserialize(stream);
                        m_TubeInfo.Gating = (string)formatter.Deserialize(stream);
                        m_TubeInfo.ListSignal = (List<SignalInfo>)formatter.Deserialize(stream);
                        m_TubeInfo.CytometerInfo = (CytometerInfo)formatter.Deserialize(stream);
                        m_TubeInfo.UseCompensation = (bool)formatter.Deserialize(stream);
                        m_TubeInfo.AHCompSync = (bool)formatter.Deserialize(stream);
                        m_TubeInfo.CompensationInfoHeight = (CompensationInfo)formatter.Deserialize(stream);
                        m_TubeInfo.CompensationInfoArea = (CompensationInfo)formatter.Deserialize(stream);
                        m_TubeInfo.Remarks = (string)formatter.Deserialize(stream);
                        m_TubeInfo.IsRecord = (bool)formatter.Deserialize(stream);

                        m_bLoadText = true;
                        m_bLoadData = true;

                        if (UseCompensation)
                        {
                            CTG_CalcCompensation.ConvertCompensation(this, m_TubeInfo.ListEventSection, m_ListEventSectionCompensation, true);
                        }

                        TimeStamp.Modify();

                        // These fields exist from version 4 on; earlier versions leave the
                        // header's current values in place.
                        m_TubeInfo.RecordCriteriaEventCount = (int)formatter.Deserialize(stream);
                        m_TubeInfo.UseRecordCriteriaEventCount = (bool)formatter.Deserialize(stream);
                        m_TubeInfo.CriteriaGateName = (string)formatter.Deserialize(stream);
                        m_TubeInfo.CriteriaGateNameUID = (string)formatter.Deserialize(stream);
                        m_TubeInfo.RecordCriteriaTime_Second = (int)formatter.Deserialize(stream);
                        m_TubeInfo.UseRecordCriteriaTime = (bool)formatter.Deserialize(stream);

                        break;
                    }
                // Version 5 adds a count followed by that many custom signals.
                case 0x05:
                    {
                        m_TubeInfo.Name = (string)formatter.Deserialize(stream);
                        m_TubeInfo.UID = (string)formatter.Deserialize(stream);

                        string sTemp = (string)formatter.Deserialize(stream);
                        DateTime tempDateTime = DateTime.MinValue;
                        DateTime.TryParse(
                            sTemp,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out tempDateTime);
                        m_TubeInfo.BeginTime = tempDateTime;

                        sTemp = (string)formatter.Deserialize(stream);
                        tempDateTime = DateTime.MinValue;
                        DateTime.TryParse(
                            sTemp,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out tempDateTime);
                        m_TubeInfo.EndTime = tempDateTime;

                        sTemp = (string)formatter.Deserialize(stream);
                        tempDateTime = DateTime.MinValue;
                        DateTime.TryParse(
                            sTemp,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out tempDateTime);
                        m_TubeInfo.Date = tempDateTime;

                        m_TubeInfo.Parameters = (int)formatter.Deserialize(stream);
                        m_TubeInfo.Experiment = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Project = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Operator = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Institution = (string)formatter.Deserialize(stream);
                        m_TubeInfo.DataFile = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Cytometer = (string)formatter.Deserialize(stream);
                        m_TubeInfo.SampleNo = (string)formatter.Deserialize(stream);
                        m_TubeInfo.SampleSource = (string)formatter.Deserialize(stream);
                        m_TubeInfo.System = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Cells = (string)formatter.Deserialize(stream);
                        m_TubeInfo.IsFCSImport = (bool)formatter.Deserialize(stream);

                        long totalValue = long.MinValue;
                        bool isTotalParseSuccess = long.TryParse(formatter.Deserialize(stream).ToString(), out totalValue);
                        if (isTotalParseSuccess)
                        {
                            m_TubeInfo.Total = totalValue;
                        }
                        else
                        {
                            m_TubeInfo.Total = 0;
                        }

                        long lostValue = long.MinValue;
                        bool isLostParseSuccess = long.TryParse(formatter.Deserialize(stream).ToString(), out lostValue);
                        if (isLostParseSuccess)
                        {
                            m_TubeInfo.Lost = lostValue;
                        }
                        else
                        {
                            m_TubeInfo.Lost = 0;
                        }

                        long abortValue = long.MinValue;
                        bool isAbortParseSuccess = long.TryParse(formatter.Deserialize(stream).ToString(), out abortValue);
                        if (isAbortParseSuccess)
                        {
                            m_TubeInfo.Abort = abortValue;
                        }
                        else
                        {
                            m_TubeInfo.Abort = 0;
                        }

                        m_TubeInfo.Trigger = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Comment = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Gate = (int)formatter.Deserialize(stream);
                        m_TubeInfo.Gating = (string)formatter.Deserialize(stream);
                        m_TubeInfo.ListSignal = (List<SignalInfo>)formatter.Deserialize(stream);
                        m_TubeInfo.CytometerInfo = (CytometerInfo)formatter.Deserialize(stream);
                        m_TubeInfo.UseCompensation = (bool)formatter.Deserialize(stream);
                        m_TubeInfo.AHCompSync = (bool)formatter.Deserialize(stream);
                        m_TubeInfo.CompensationInfoHeight = (CompensationInfo)formatter.Deserialize(stream);
                        m_TubeInfo.CompensationInfoArea = (CompensationInfo)formatter.Deserialize(stream);
                        m_TubeInfo.Remarks = (string)formatter.Deserialize(stream);
                        m_TubeInfo.IsRecord = (bool)formatter.Deserialize(stream);

                        m_bLoadText = true;
                        m_bLoadData = true;

                        if (UseCompensation)
                        {
                            CTG_CalcCompensation.ConvertCompensation(this, m_TubeInfo.ListEventSection, m_ListEventSectionCompensation, true);
                        }

                        TimeStamp.Modify();

                        m_TubeInfo.RecordCriteriaEventCount = (int)formatter.Deserialize(stream);
                        m_TubeInfo.UseRecordCriteriaEventCount = (bool)formatter.Deserialize(stream);
                        m_TubeInfo.CriteriaGateName = (string)formatter.Deserialize(stream);

                        m_TubeInfo.CriteriaGateNameUID = (string)formatter.Deserialize(stream);
                        m_TubeInfo.RecordCriteriaTime_Second = (int)formatter.Deserialize(stream);
                        m_TubeInfo.UseRecordCriteriaTime = (bool)formatter.Deserialize(stream);

                        // The custom signals are appended to the header's existing list instead of
                        // replacing it.
                        int iCountSignal = (int)formatter.Deserialize(stream);
                        for(int i = 0; i < iCountSignal; i++)
                        {
                            CustomSignalInfo tempSignal = (CustomSignalInfo)formatter.Deserialize(stream);
                            TubeInfo.ListCustomSignal.Add(tempSignal);
                        }

                        break;
                    }
                // Version 6 adds the parameter relation string and its timestamp, which go to the
                // summary. This is the version the writer produces.
                case 0x06:
                    {
                        m_TubeInfo.Name = (string)formatter.Deserialize(stream);
                        m_TubeInfo.UID = (string)formatter.Deserialize(stream);

                        string sTemp = (string)formatter.Deserialize(stream);
                        DateTime tempDateTime = DateTime.MinValue;
                        DateTime.TryParse(
                            sTemp,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out tempDateTime);
                        m_TubeInfo.BeginTime = tempDateTime;

                        sTemp = (string)formatter.Deserialize(stream);
                        tempDateTime = DateTime.MinValue;
                        DateTime.TryParse(
                            sTemp,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out tempDateTime);
                        m_TubeInfo.EndTime = tempDateTime;

                        sTemp = (string)formatter.Deserialize(stream);
                        tempDateTime = DateTime.MinValue;
                        DateTime.TryParse(
                            sTemp,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out tempDateTime);
                        m_TubeInfo.Date = tempDateTime;

                        m_TubeInfo.Parameters = (int)formatter.Deserialize(stream);
                        m_TubeInfo.Experiment = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Project = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Operator = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Institution = (string)formatter.Deserialize(stream);
                        m_TubeInfo.DataFile = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Cytometer = (string)formatter.Deserialize(stream);
                        m_TubeInfo.SampleNo = (string)formatter.Deserialize(stream);
                        m_TubeInfo.SampleSource = (string)formatter.Deserialize(stream);
                        m_TubeInfo.System = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Cells = (string)formatter.Deserialize(stream);
                        m_TubeInfo.IsFCSImport = (bool)formatter.Deserialize(stream);

                        long totalValue = long.MinValue;
                        bool isTotalParseSuccess = long.TryParse(formatter.Deserialize(stream).ToString(), out totalValue);
                        if (isTotalParseSuccess)
                        {
                            m_TubeInfo.Total = totalValue;
                        }
                        else
                        {
                            m_TubeInfo.Total = 0;
                        }

                        long lostValue = long.MinValue;
                        bool isLostParseSuccess = long.TryParse(formatter.Deserialize(stream).ToString(), out lostValue);
                        if (isLostParseSuccess)
                        {
                            m_TubeInfo.Lost = lostValue;
                        }
                        else
                        {
                            m_TubeInfo.Lost = 0;
                        }

                        long abortValue = long.MinValue;
                        bool isAbortParseSuccess = long.TryParse(formatter.Deserialize(stream).ToString(), out abortValue);
                        if (isAbortParseSuccess)
                        {
                            m_TubeInfo.Abort = abortValue;
                        }
                        else
                        {
                            m_TubeInfo.Abort = 0;
                        }

                        m_TubeInfo.Trigger = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Comment = (string)formatter.Deserialize(stream);
                        m_TubeInfo.Gate = (int)formatter.Deserialize(stream);
                        m_TubeInfo.Gating = (string)formatter.Deserialize(stream);
                        m_TubeInfo.ListSignal = (List<SignalInfo>)formatter.Deserialize(stream);
                        m_TubeInfo.CytometerInfo = (CytometerInfo)formatter.Deserialize(stream);
                        m_TubeInfo.UseCompensation = (bool)formatter.Deserialize(stream);
                        m_TubeInfo.AHCompSync = (bool)formatter.Deserialize(stream);
                        m_TubeInfo.CompensationInfoHeight = (CompensationInfo)formatter.Deserialize(stream);
                        m_TubeInfo.CompensationInfoArea = (CompensationInfo)formatter.Deserialize(stream);
                        m_TubeInfo.Remarks = (string)formatter.Deserialize(stream);
                        m_TubeInfo.IsRecord = (bool)formatter.Deserialize(stream);

                        m_bLoadText = true;
                        m_bLoadData = true;

                        if (UseCompensation)
                        {
                            CTG_CalcCompensation.ConvertCompensation(this, m_TubeInfo.ListEventSection, m_ListEventSectionCompensation, true);
                        }

                        TimeStamp.Modify();

                        m_TubeInfo.RecordCriteriaEventCount = (int)formatter.Deserialize(stream);
                        m_TubeInfo.UseRecordCriteriaEventCount = (bool)formatter.Deserialize(stream);
                        m_TubeInfo.CriteriaGateName = (string)formatter.Deserialize(stream);

                        m_TubeInfo.CriteriaGateNameUID = (string)formatter.Deserialize(stream);
                        m_TubeInfo.RecordCriteriaTime_Second = (int)formatter.Deserialize(stream);
                        m_TubeInfo.UseRecordCriteriaTime = (bool)formatter.Deserialize(stream);

                        int iCountSignal = (int)formatter.Deserialize(stream);
                        for (int i = 0; i < iCountSignal; i++)
                        {
                            CustomSignalInfo tempSignal = (CustomSignalInfo)formatter.Deserialize(stream);
                            TubeInfo.ListCustomSignal.Add(tempSignal);
                        }

                        m_TubeSummaryInfo.ParameterRelation = (string)formatter.Deserialize(stream);

                        m_TubeSummaryInfo.ParameterTimeStamp = (long)formatter.Deserialize(stream);

                        break;
                    }
                // An unknown version throws and leaves both load flags false.
                default:
                    {
                        throw new SerializationException("Unreadable data version.");
                    }
            }

            // Rebuilt after every version so the composed list includes any custom signals just
            // read.
            ComposeListSignal();
        }

        public virtual void Serialize_NoEventData(IFormatter formatter, Stream stream)
        {
            // Always writes version 6; Deserialize_NoEventData needs a matching case for any other
            // number written here.
            const int iSerializeVersion = 0x06;
            formatter.Serialize(stream, iSerializeVersion);
            formatter.Serialize(stream, m_TubeInfo.Name);
            formatter.Serialize(stream, m_TubeInfo.UID);
            // Dates are written as invariant strings in the form "yyyy-MM-dd HH:mm:ss" (date only
            // for Date), and the reader parses them back with the invariant culture.
            formatter.Serialize(stream, m_TubeInfo.BeginTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            formatter.Serialize(stream, m_TubeInfo.EndTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            formatter.Serialize(stream, m_TubeInfo.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            formatter.Serialize(stream, m_TubeInfo.Parameters);
            formatter.Serialize(stream, m_TubeInfo.Experiment);
            formatter.Serialize(stream, m_TubeInfo.Project);
            formatter.Serialize(stream, m_TubeInfo.Operator);
            formatter.Serialize(stream, m_TubeInfo.Institution);
            formatter.Serialize(stream, m_TubeInfo.DataFile);
            formatter.Serialize(stream, m_TubeInfo.Cytometer);
            formatter.Serialize(stream, m_TubeInfo.SampleNo);
            formatter.Serialize(stream, m_TubeInfo.SampleSource);
            formatter.Serialize(stream, m_TubeInfo.System);
            formatter.Serialize(stream, m_TubeInfo.Cells);
            formatter.Serialize(stream, m_TubeInfo.IsFCSImport);
            // The Total, Lost and Abort slots are written as the integer 0. The reader parses each
            // slot through ToString and so restores 0 for all three.
            formatter.Serialize(stream, 0);
            formatter.Serialize(stream, 0);
            formatter.Serialize(stream, 0);
            formatter.Serialize(stream, m_TubeInfo.Trigger);
            formatter.Serialize(stream, m_TubeInfo.Comment);
            formatter.Serialize(stream, m_TubeInfo.Gate);
            formatter.Serialize(stream, m_TubeInfo.Gating);
            formatter.Serialize(stream, m_TubeInfo.ListSignal);
            formatter.Serialize(stream, m_TubeInfo.CytometerInfo);
            formatter.Serialize(stream, m_TubeInfo.UseCompensation);
            formatter.Serialize(stream, m_TubeInfo.AHCompSync);
            formatter.Serialize(stream, m_TubeInfo.CompensationInfoHeight);
            formatter.Serialize(stream, m_TubeInfo.CompensationInfoArea);
            formatter.Serialize(stream, m_TubeInfo.Remarks);
            formatter.Serialize(stream, m_TubeInfo.IsRecord);

            formatter.Serialize(stream, m_TubeInfo.RecordCriteriaEventCount);
            formatter.Serialize(stream, m_TubeInfo.UseRecordCriteriaEventCount);
            formatter.Serialize(stream, m_TubeInfo.CriteriaGateName);

            formatter.Serialize(stream, m_TubeInfo.CriteriaGateNameUID);
            formatter.Serialize(stream, m_TubeInfo.RecordCriteriaTime_Second);
            formatter.Serialize(stream, m_TubeInfo.UseRecordCriteriaTime);

            // The count comes first, then each signal, which is the layout versions 5 and 6 read.
            int iCountSignal = TubeInfo.ListCustomSignal.Count;
            formatter.Serialize(stream, iCountSignal);
            for(int i = 0; i < iCountSignal; i++)
            {
                CustomSignalInfo tempSignal = TubeInfo.ListCustomSignal[i];
                formatter.Serialize(stream, tempSignal);
            }

            formatter.Serialize(stream, m_TubeSummaryInfo.ParameterRelation);
            formatter.Serialize(stream, m_TubeSummaryInfo.ParameterTimeStamp);
        }

        public void SetFCSTubeSignal(List<SignalInfo> ListSignal)
        {                   
            // Refills the existing list object in place rather than assigning a new one, so other
            // holders of the same list see the change.
            m_TubeInfo.ListSignal.Clear();

            for (int i = 0; i < ListSignal.Count; i++) 
            {
                m_TubeInfo.ListSignal.Add(ListSignal[i]);
            }
        }

        public void UnloadData()
        {
            // A tube that is already unloaded returns at once. Clearing the flag first makes
            // EventCount and IsEmptyEvent answer from the summary. The raw, compensated and
            // snapshot lists are freed while m_ObjSync is held.
            lock (m_ObjSync)
            {
                if (!m_bLoadData)
                {
                    return;
                }

                m_bLoadData = false;

                m_ceEventSection.ReleaseListSection(m_TubeInfo.ListEventSection, m_ListEventSectionCompensation);
                m_ceEventSection.ReleaseListSection(m_ListEventSectionDeal);
            }
        }

        public bool IsHaveFile
        {
            get
            {
                return m_bHaveFile;
            }
            set
            {
                // Setting false notifies observers with the UID; setting true is silent.
                m_bHaveFile = value;
                if (!value)
                {
                    Notify((int)CollectMessage.COLLECT_TUBEHAVENOFILETYPE_MRI, UID);
                }
            }
        }

        public string SampleNO
        {
            get
            {
                if (m_bLoadText)
                {
                    return m_TubeInfo.SampleNo;
                }
                else
                {
                    return m_TubeSummaryInfo.SampleNO;
                }
            }
            set
            {
                if(m_TubeInfo != null)
                {
                    m_TubeInfo.SampleNo = value;
                }

                if(m_TubeSummaryInfo != null)
                {
                    m_TubeSummaryInfo.SampleNO = value;
                }
            }
        }

        public int Load(string strTubePath)
        {
            // Reads a whole FCS file, header and events, into a new TubeInfo and adopts it only if
            // its name (ignoring case) and UID (exact) equal the summary's. Each failure returns
            // an error code with both flags still false. A mismatch frees the events just read and
            // returns MSG_ERR_COMMON.
            m_bLoadText = false;
            m_bLoadData = false;

            List<TubeInfo> ListTubeInfo = new List<TubeInfo>();

            FCS fcs = new FCS();
            // A nonzero reader result is returned to the caller unchanged.
            int nRetVal = fcs.ReadFCS(strTubePath);

            if (nRetVal == 0)
            {
                try
                {
                    CTG_FCSConvert.IFCSConvert iFcsConvert = CTG_FCSConvert.CTG_FCSConvert_Factory.CreateFCSConvert();
                    TubeInfo tubeInfo = new TubeInfo();
                    iFcsConvert.ConvertFcsToTube(fcs, tubeInfo);

                    bool bRealtion = CheckTubeConsistency(tubeInfo);

                    if (bRealtion)
                    {
                        m_TubeInfo = tubeInfo;
                        m_bLoadText = true;
                        m_bLoadData = true;
                        m_bCanSaveText = true;
                    }
                    else
                    {
                        m_ceEventSection.ReleaseListSection(tubeInfo.ListEventSection);
                        return (int)ViewMessage.MSG_ERR_COMMON;
                    }
                }
                catch (OutOfMemoryException exp)
                {
                    if (m_log.IsFatalEnabled)
                    {
                        m_log.Fatal(exp.Message);
                    }
                    return (int)ViewMessage.MSG_ERR_OUT_OF_MEMORY;
                }
                catch (Exception exp)
                {
                    if (m_log.IsFatalEnabled)
                    {
                        m_log.Fatal(exp.Message);
                    }
                    return (int)ViewMessage.MSG_ERR_OPENFILE_IS_ERROR;
                }
            }
            else
            {
                return nRetVal;
            }

            // After adopting the file, compensation is refitted to the channels before converting,
            // concentration is computed, and the custom-signal columns are inserted and filled.
            CheckCompensationInfo();

            if (UseCompensation)
            {
                CTG_CalcCompensation.ConvertCompensation(this, m_TubeInfo.ListEventSection, m_ListEventSectionCompensation, true);
            }

            m_TubeInfo.CalcConcentration();

            SetupCustomSignalValue();

            TimeStamp.Modify();

            return (int)ViewMessage.MSG_ERR_OK;
        }

        public int LoadData(string strTubePath)
        {
            // Like Load, but keeps the current header and takes only the event sections from the
            // file, after the same name and UID check. The text flag is not touched.
            m_bLoadData = false;

            List<TubeInfo> ListTubeInfo = new List<TubeInfo>();

            FCS fcs = new FCS();
            int nRetVal = fcs.ReadFCS(strTubePath);

            if (nRetVal == 0)
            {
                try
                {
                    CTG_FCSConvert.IFCSConvert iFcsConvert = CTG_FCSConvert.CTG_FCSConvert_Factory.CreateFCSConvert();
                    TubeInfo tubeInfo = new TubeInfo();
                    iFcsConvert.ConvertFcsToTube(fcs, tubeInfo);

                    bool bRealtion = CheckTubeConsistency(tubeInfo);

                    if (bRealtion)
                    {
                        m_TubeInfo.ListEventSection = tubeInfo.ListEventSection;
                        m_bLoadData = true;
                        m_bCanSaveText = true;
                    }
                    else
                    {
                        m_ceEventSection.ReleaseListSection(tubeInfo.ListEventSection);
                        return (int)ViewMessage.MSG_ERR_COMMON;
                    }
                }
                catch (OutOfMemoryException exp)
                {
                    if (m_log.IsFatalEnabled)
                    {
                        m_log.Fatal(exp.Message);
                    }

                    return (int)ViewMessage.MSG_ERR_OUT_OF_MEMORY;
                }
                catch (Exception exp)
                {
                    if (m_log.IsFatalEnabled)
                    {
                        m_log.Fatal(exp.Message);
                    }

                    return (int)ViewMessage.MSG_ERR_OPENFILE_IS_ERROR;
                }
            }
            else
            {
                return nRetVal;
            }

            CheckCompensationInfo();

            if (UseCompensation)
            {
                CTG_CalcCompensation.ConvertCompensation(this, m_TubeInfo.ListEventSection, m_ListEventSectionCompensation, true);
            }

            m_TubeInfo.CalcConcentration();

            SetupCustomSignalValue();

            TimeStamp.Modify();

            return (int)ViewMessage.MSG_ERR_OK;
        }

        public int LoadText(string strTubePath)
        {
            // Reads only the header. A mismatch returns MSG_ERR_COMMON with nothing to free, since
            // no events were read.
            m_bLoadText = false;

            List<TubeInfo> ListTubeInfo = new List<TubeInfo>();

            FCS fcs = new FCS();
            int nRetVal = fcs.ReadFCSText(strTubePath);

            if (nRetVal == 0)
            {
                try
                {
                    CTG_FCSConvert.IFCSConvert iFcsConvert = CTG_FCSConvert.CTG_FCSConvert_Factory.CreateFCSConvert();
                    TubeInfo tubeInfo = new TubeInfo();
                    iFcsConvert.ConvertFcsToTube(fcs, tubeInfo);

                    bool bRealtion = CheckTubeConsistency(tubeInfo);
                    if (bRealtion)
                    {
                        m_TubeInfo = tubeInfo;
                        m_bLoadText = true;
                        m_bCanSaveText = true;
                    }
                    else
                    {
                        return (int)ViewMessage.MSG_ERR_COMMON;
                    }
                }
                catch (OutOfMemoryException exp)
                {
                    if (m_log.IsFatalEnabled)
                    {
                        m_log.Fatal(exp.Message);
                    }

                    return (int)ViewMessage.MSG_ERR_OUT_OF_MEMORY;
                }
                catch (Exception exp)
                {
                    if (m_log.IsFatalEnabled)
                    {
                        m_log.Fatal(exp.Message);
                    }

                    return (int)ViewMessage.MSG_ERR_OPENFILE_IS_ERROR;
                }
            }
            else
            {
                return nRetVal;
            }

            // The cached file name is taken from DataFile before SynchronizeTubeSummaryInfo copies
            // the header values, and the composed signal list is rebuilt for the new header.
            GetAttributeFromTubeInfo();

            m_TubeInfo.CalcConcentration();

            SynchronizeTubeSummaryInfo();

            ComposeListSignal();

            TimeStamp.Modify();

            return (int)ViewMessage.MSG_ERR_OK;
        }

        public TubeInfo LoadTubeInfo(string strTubePath)
        {
            // Parses a file header into a separate TubeInfo without touching this tube. A read
            // failure or a conversion exception gives null.
            FCS fcs = new FCS();
            int nRetVal = fcs.ReadFCSText(strTubePath);

            TubeInfo tubeInfo = null;
            if (nRetVal == 0)
            {
                try
                {
                    CTG_FCSConvert.IFCSConvert iFcsConvert = CTG_FCSConvert.CTG_FCSConvert_Factory.CreateFCSConvert();
                    tubeInfo = new TubeInfo();
                    iFcsConvert.ConvertFcsToTube(fcs, tubeInfo);
                }
                catch (Exception)
                {
                    tubeInfo = null;
                }
            }
            else
            {
                return null;
            }

            return tubeInfo;
        }

        public void GetAttributeFromTubeInfo()
        {
            // Sets the cached file name that GetTubeFileName() returns and GenerateTubeSummaryInfo
            // stores.
            m_TubeFileName = m_TubeInfo.DataFile;
        }

        private bool CheckTubeConsistency(TubeInfo tubeInfo)
        {
            // The name comparison ignores case, while the UID comparison is exact. The summary is
            // the reference the file must match.
            if(!string.Equals(m_TubeSummaryInfo.Name, tubeInfo.Name, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if(!string.Equals(m_TubeSummaryInfo.UID, tubeInfo.UID, StringComparison.Ordinal))
            {
                return false;
            }

            return true;
        }

        public int ImportFCSText(string strTubePath)
        {
            // Adopts a file's header without the name and UID check used by LoadText, so any FCS
            // header can be brought in.
            m_bLoadText = false;

            List<TubeInfo> ListTubeInfo = new List<TubeInfo>();

            FCS fcs = new FCS();
            int nRetVal = fcs.ReadFCSText(strTubePath);

            if (nRetVal == 0)
            {
                try
                {
                    CTG_FCSConvert.IFCSConvert iFcsConvert = CTG_FCSConvert.CTG_FCSConvert_Factory.CreateFCSConvert();
                    TubeInfo tubeInfo = new TubeInfo();
                    iFcsConvert.ConvertFcsToTube(fcs, tubeInfo);

                    m_TubeInfo = tubeInfo;
                    m_bLoadText = true;
                }
                catch (OutOfMemoryException exp)
                {
                    if (m_log.IsFatalEnabled)
                    {
                        m_log.Fatal(exp.Message);
                    }

                    return (int)ViewMessage.MSG_ERR_OUT_OF_MEMORY;
                }
                catch (Exception exp)
                {
                    if (m_log.IsFatalEnabled)
                    {
                        m_log.Fatal(exp.Message);
                    }

                    return (int)ViewMessage.MSG_ERR_OPENFILE_IS_ERROR;
                }
            }
            else
            {
                return nRetVal;
            }

            m_TubeInfo.CalcConcentration();

            TimeStamp.Modify();

            return (int)ViewMessage.MSG_ERR_OK;
        }

        public int ImportFCSFile(string path , FCS fcs)
        {
             // Reads into the FCS object the caller supplies and adopts header and events without
             // the consistency check. It then reconverts compensation if the file enabled it and
             // keeps only custom signals whose operands exist.
             m_bLoadText = false;
             m_bLoadData = false;

            List<TubeInfo> ListTubeInfo = new List<TubeInfo>();

            int nRetVal = fcs.ReadFCS(path);

            if (nRetVal == 0)
            {
                try
                {
                    CTG_FCSConvert.IFCSConvert iFcsConvert = CTG_FCSConvert.CTG_FCSConvert_Factory.CreateFCSConvert();
                    TubeInfo tubeInfo = new TubeInfo();
                    iFcsConvert.ConvertFcsToTube(fcs, tubeInfo);

                    m_TubeInfo = tubeInfo;
                    m_bLoadText = true;
                    m_bLoadData = true;
                }
                catch (OutOfMemoryException exp)
                {
                    if (m_log.IsFatalEnabled)
                    {
                        m_log.Fatal(exp.Message);
                    }

                    return (int)ViewMessage.MSG_ERR_OUT_OF_MEMORY;
                }
                catch (Exception exp)
                {
                    if (m_log.IsFatalEnabled)
                    {
                        m_log.Fatal(exp.Message);
                    }

                    return (int)ViewMessage.MSG_ERR_OPENFILE_IS_ERROR;
                }
            }
            else
            {
                return nRetVal;
            }

            if (UseCompensation)
            {
                CTG_CalcCompensation.ConvertCompensation(this, m_TubeInfo.ListEventSection, m_ListEventSectionCompensation, true);
            }

            m_TubeInfo.CalcConcentration();

            List<CustomSignalInfo> listValidCustomSignalInfo = CheckVaildCustomSignal(TubeInfo.ListCustomSignal);
            TubeInfo.ListCustomSignal = listValidCustomSignalInfo;

            SetupCustomSignalValue();

            TimeStamp.Modify();

            return (int)ViewMessage.MSG_ERR_OK;
        }

        // 既保存头文件, 又保存数据文件
        public int Save(string strTubePath)
        {
            // Total is set to the in-memory count before the summary is regenerated, so the
            // summary and the file agree. DataFile comes from the cached name, which must already
            // be set.
            m_TubeInfo.Total = m_TubeInfo.EventCount;
            m_TubeInfo.DataFile = GetTubeFileName();
            GenerateTubeSummaryInfo();

            FCS fcs = new FCS();

            CTG_FCSConvert.IFCSConvert iFcsConvert = CTG_FCSConvert.CTG_FCSConvert_Factory.CreateFCSConvert();
            iFcsConvert.ConvertTubeToFcs(fcs, m_TubeInfo);

            int nRetVal = fcs.WriteFcs(strTubePath);

            if (nRetVal == 0)
            {
                m_bCanSaveText = true;
            }

            return nRetVal;
        }

        public int SaveData(string strTubePath, EventSection eventSection, ref FCSPara fcsPara)
        {
            // Incremental save: Total grows by the saved batch, so 20000 plus 5000 gives 25000.
            // fcsPara is passed by reference to WriteFcsData so the caller can keep it across
            // calls.
            m_TubeInfo.Total += eventSection.Count;
            GenerateTubeSummaryInfo();

            FCS fcs = new FCS();

            CTG_FCSConvert.IFCSConvert iFcsConvert = CTG_FCSConvert.CTG_FCSConvert_Factory.CreateFCSConvert();
            iFcsConvert.ConvertTubeToFcs_AddData(fcs, m_TubeInfo, eventSection);

            int nRetVal = fcs.WriteFcsData(strTubePath, ref fcsPara);

            if (nRetVal == 0)
            {
                m_bCanSaveText = true;
            }

            return nRetVal;
        }

        public int SaveData(string strTubePath, VListEventSection listEventSection, ref FCSPara fcsPara)
        {
            // Same as the single-section overload, with Total growing by the event count of all
            // sections in the list.
            m_TubeInfo.Total += m_ceEventSection.GetTotalCount(listEventSection);
            GenerateTubeSummaryInfo();

            FCS fcs = new FCS();

            CTG_FCSConvert.IFCSConvert iFcsConvert = CTG_FCSConvert.CTG_FCSConvert_Factory.CreateFCSConvert();
            iFcsConvert.ConvertTubeToFcs_AddData(fcs, m_TubeInfo, listEventSection);

            int nRetVal = fcs.WriteFcsData(strTubePath, ref fcsPara);

            if (nRetVal == 0)
            {
                m_bCanSaveText = true;
            }

            return nRetVal;
        }

        public bool GetFCSPara(ref FCSPara fcsPara)
        {
            // Builds the FCS layout in memory only to read its parameters; it returns true in
            // every case.
            FCS fcs = new FCS();

            CTG_FCSConvert.IFCSConvert iFcsConvert = CTG_FCSConvert.CTG_FCSConvert_Factory.CreateFCSConvert();
            iFcsConvert.ConvertTubeToFcs(fcs, m_TubeInfo);
            fcs.GetFCSPara(ref fcsPara);

            return true;
        }

        public int SaveText(string strTubePath)
        {
            // With data loaded, Total becomes the raw count plus, during an append, the previously
            // recorded count: 30000 earlier and 12000 new give 42000. Unloaded data keeps the
            // stored Total.
            if (m_bLoadData)
            {
                int nTotal = m_ceEventSection.GetTotalCount(TubeInfo.ListEventSection);
                if (m_ListEventSectionOrigin != null)
                {
                    nTotal += m_ceEventSection.GetTotalCount(m_ListEventSectionOrigin);
                }
                m_TubeInfo.Total = nTotal;
            }

            m_TubeInfo.DataFile = GetTubeFileName();
            GenerateTubeSummaryInfo();

            FCS fcs = new FCS();

            CTG_FCSConvert.IFCSConvert iFcsConvert = CTG_FCSConvert.CTG_FCSConvert_Factory.CreateFCSConvert();
            iFcsConvert.ConvertTubeToFcs(fcs, m_TubeInfo);

            try
            {
                // Clearing the read-only attribute lets the header be rewritten. Failures, such as
                // a missing file, are ignored.
                File.SetAttributes(strTubePath, FileAttributes.Normal);
            }
            catch (Exception)
            {
            }

            int nRetVal = fcs.WriteFcsText(strTubePath);

            if ( nRetVal == 0 )
            {
                m_bCanSaveText = true;
            }

            return nRetVal;
        }

        public int SaveName(string strTubePath)
        {
            // Rewrites only the header with the current name and DataFile, without changing Total
            // or file attributes.
            m_TubeInfo.DataFile = GetTubeFileName();
            GenerateTubeSummaryInfo();

            FCS fcs = new FCS();

            CTG_FCSConvert.IFCSConvert iFcsConvert = CTG_FCSConvert.CTG_FCSConvert_Factory.CreateFCSConvert();
            iFcsConvert.ConvertTubeToFcs(fcs, m_TubeInfo);

            int nRetVal = fcs.WriteFcsText(strTubePath);

            if (nRetVal == 0)
            {
                m_bCanSaveText = true;
            }

            return nRetVal;
        }

        private void UpdateWidthSignal(List<SignalInfo> listSignal, string widthChannelName)
        {
            // Only the first width signal is renamed, to the channel name plus "-Width"; for
            // example, "FSC" gives "FSC-Width".
            for (int i = 0; i < listSignal.Count; i++)
            {
                if (listSignal[i].ChannelSignalType == ChannelSignalType.CHANNELSIGNALTYPE_WIDTH)
                {
                    SignalInfo signal = listSignal[i];
                    signal.SignalName = widthChannelName + "-Width";

                    listSignal[i] = signal;

                    break;
                }
            }
        }

        public void ModifyWidthChannel(string widthChannelName)
        {
            // The probe carries the new width name and type. Both signal lists are renamed before
            // FindSignalIndex runs, so the probe can match.
            SignalInfo signalInfo = new SignalInfo();
            signalInfo.ChannelName = string.Empty;
            signalInfo.SignalName = widthChannelName + "-Width";
            signalInfo.ChannelID = ChannelDefine.CHANNEL_WIDTH;
            signalInfo.ChannelSignalType = ChannelSignalType.CHANNELSIGNALTYPE_WIDTH;

            TubeInfo.CytometerInfo.WidthChannelName = widthChannelName;
            UpdateWidthSignal(TubeInfo.CytometerInfo.ListSignal, widthChannelName);

            UpdateWidthSignal(TubeInfo.ListSignal, widthChannelName);

            int nWidth = FindSignalIndex(signalInfo);
            int nArea = FindSignalIndex(widthChannelName, ChannelSignalType.CHANNELSIGNALTYPE_AREA);
            int nHeight = FindSignalIndex(widthChannelName, ChannelSignalType.CHANNELSIGNALTYPE_HEIGHT);

            // Width values are recomputed from the channel's area and height columns only when
            // area, height and width signals are all found. Otherwise the names change, but the
            // values and observers are left as they are.
            if (nArea != -1 && nHeight != -1 && nWidth != -1)
            {
                m_ceEventSection.CalcWidthSignalValue(TubeInfo.ListEventSection, nArea, nHeight, nWidth, 1024);
                ComposeListSignal();

                TubeInfo.TimeStamp.Modify();
                Notify((int)CollectMessage.COLLECT_SIGNALVALUEDEALED_MRI);
            }
        }

        public int FindSignalIndex(string strChannelName, ChannelSignalType signalType)
        {
            // Searches regular signals only, matching the channel name ignoring case and the exact
            // signal type. The index equals the composed index because regular signals come first.
            for (int i = 0; i < m_TubeInfo.ListSignal.Count; i++)
            {
               SignalInfo signal = m_TubeInfo.ListSignal[i];
               if (string.Equals(signal.ChannelName, strChannelName, StringComparison.OrdinalIgnoreCase))
               {
                   if(m_TubeInfo.ListSignal[i].ChannelSignalType == signalType)
                   {
                       return i;
                   }
               }
            }

            return -1;
        }

        public int ImportFCSFile(string strTubePath)
        {
            // The cast selects the overload that takes a cytometer layout, passing none.
            return ImportFCSFile(strTubePath, (CytometerInfo)null);
        }

        public int ImportFCSFile(string strTubePath, CytometerInfo info)
        {
            List<TubeInfo> ListTubeInfo = new List<TubeInfo>();

            FCS fcs = new FCS();
            int nRetVal = fcs.ReadFCS(strTubePath);

            if (nRetVal == 0)
            {
                try
                {
                    CTG_FCSConvert.IFCSConvert iFcsConvert = CTG_FCSConvert.CTG_FCSConvert_Factory.CreateFCSConvert();
                    TubeInfo tubeInfo = new TubeInfo();
                    iFcsConvert.ConvertFcsToTube(fcs, tubeInfo);

                    // The imported file replaces data and settings, but this tube keeps its own
                    // name and UID. Current events are freed before the new TubeInfo is adopted.
                    string previousName = m_TubeInfo.Name;
                    string previousUid = m_TubeInfo.UID;

                    UnloadData();


                    m_TubeInfo = tubeInfo;
                    m_TubeInfo.Name = previousName;
                    m_TubeInfo.UID = previousUid;

                    // UnloadData has just cleared m_bLoadData, so the UseCompensation setter skips
                    // its custom-signal recalculation.
                    UseCompensation = false;
                    AHCompSync = false;
                    m_bLoadText = true;
                    m_bLoadData = true;

                }
                catch (OutOfMemoryException exp)
                {
                    if (m_log.IsFatalEnabled)
                    {
                        m_log.Fatal(exp.Message);
                    }

                    return (int)ViewMessage.MSG_ERR_OUT_OF_MEMORY;
                }
                catch (Exception exp)
                {
                    if (m_log.IsFatalEnabled)
                    {
                        m_log.Fatal(exp.Message);
                    }
                    return (int)ViewMessage.MSG_ERR_OPENFILE_IS_ERROR;
                }
            }
            else
            {
                return nRetVal;
            }

            // With a target layout, every target signal is looked up in the imported data (-1 when
            // absent). Thresholds, gains and the width channel of the imported cytometer are then
            // copied into the target, which becomes the tube's cytometer and signal list. A failed
            // rebuild unloads everything and reports out of memory.
            if (info != null)
            {
                VListInt listSignalIndex = new VListInt();
                foreach(SignalInfo temp in info.ListSignal)
                {
                    int index = FindSignalIndex(temp);
                    listSignalIndex.Add(index);
                }

                VListEventSection dest = new VListEventSection();
                // Sections are rebuilt with one column per target signal, in target order; -1
                // entries mark signals the file lacks.
                bool sucess = m_ceEventSection.InitListEventSectionData(ref dest, TubeInfo.ListEventSection, listSignalIndex);
                if (sucess)
                {
                    TubeInfo.ListEventSection = dest;
                    info.CopyThreshold(TubeInfo.CytometerInfo);
                    info.CopyGain(TubeInfo.CytometerInfo);
                    info.CopyWidthChannel(TubeInfo.CytometerInfo);

                    info.WidthChannelName = TubeInfo.CytometerInfo.WidthChannelName;
                    info.UpdateTriggerLogicAndWidth();
                    info.UpdateListSignal();

                    TubeInfo.CytometerInfo = info;
                    TubeInfo.ListSignal = TubeInfo.CytometerInfo.ListSignal;
                }
                else
                {
                    UnloadData();
                    return (int)ViewMessage.MSG_ERR_OUT_OF_MEMORY;
                }
            }

            // UseCompensation was set to false above, so compensation is not converted on import.
            if (UseCompensation)
            {
                CTG_CalcCompensation.ConvertCompensation(this, m_TubeInfo.ListEventSection, m_ListEventSectionCompensation, true);
            }

            m_TubeInfo.CalcConcentration();

            // Custom signals are dropped because the imported signal set may not contain their
            // operands.
            m_TubeInfo.ListCustomSignal.Clear();

            TimeStamp.Modify();

            return (int)ViewMessage.MSG_ERR_OK;
        }

        public void ExportTubeToFCSFile(string strTubePath, FCS fcs, FCSConvertConfig fCSConvertConfig)
        {
            CTG_FCSConvert.IFCSConvert iFcsConvert = CTG_FCSConvert.CTG_FCSConvert_Factory.CreateFCSConvert();

            TubeInfo tubeInfo = new TubeInfo();

            // Data source FCSKeyValue.O exports the live header and events unchanged. With
            // compensation on, a copy is exported whose events are the compensated list and whose
            // compensation infos carry only the channel names. Otherwise the live header is used;
            // nothing is released afterwards.
            if (string.Equals(fCSConvertConfig.DataSource, FCSKeyValue.O, StringComparison.Ordinal))
            {
                tubeInfo = m_TubeInfo;
            }
            else if (m_TubeInfo.UseCompensation)
            {
                tubeInfo.CopyAttribute(m_TubeInfo);
                tubeInfo.UID = m_TubeInfo.UID;
                tubeInfo.Volume = m_TubeInfo.Volume;
                tubeInfo.Concentration = m_TubeInfo.Concentration;
                tubeInfo.BeginTime = m_TubeInfo.BeginTime;
                tubeInfo.EndTime = m_TubeInfo.EndTime;
                tubeInfo.Date = m_TubeInfo.Date;
                tubeInfo.Total = m_TubeInfo.Total;
                tubeInfo.Lost = m_TubeInfo.Lost;
                tubeInfo.Abort = m_TubeInfo.Abort;                
               
                tubeInfo.CompensationInfoArea = new CompensationInfo(new List<string>(m_TubeInfo.CompensationInfoArea.ArrayChannelName));
                tubeInfo.CompensationInfoHeight = new CompensationInfo(new List<string>(m_TubeInfo.CompensationInfoHeight.ArrayChannelName));
                
                // compensation channel may be changed ,so do not copy compensationy value.

                tubeInfo.Location = m_TubeInfo.Location;
                tubeInfo.DurationTimeS = m_TubeInfo.DurationTimeS;

                tubeInfo.ListEventSection = ListEventSectionCompensation;
            }
            else
            {
                tubeInfo = m_TubeInfo;
            }
            iFcsConvert.ConvertTubeToFcsByConfig(fcs, tubeInfo, fCSConvertConfig);
            fcs.WriteFcs(strTubePath);
        }

        // 导出FCS之前先执行相应的补偿计算
        public void ExportTubeToFCSFile(string strTubePath, FCS fcs, VListFilterSection listGateFilterSection, FCSConvertConfig fCSConvertConfig)
        {
            // Export with an optional gate. FCS 2.0 with compensation on exports compensated
            // values as data and copies no matrix values. FCS 3.0 marked for other software, with
            // compensation on, rebuilds the fluorescence columns through a matrix. Any other case
            // exports raw data with the matrices copied.
            bool bFilter = false;

            bool bCompensationUse = false;
            bool bCompensationExport = false;
            if(string.Equals(fCSConvertConfig.Version, FCSKeyWords.FCS2_0, StringComparison.Ordinal))
            {
                if(m_TubeInfo.UseCompensation)
                {
                    bCompensationUse = true;
                }
            }
            else if(string.Equals(fCSConvertConfig.Version, FCSKeyWords.FCS3_0, StringComparison.Ordinal))
            {
                if (fCSConvertConfig.ExportToOther)
                {
                    if(m_TubeInfo.UseCompensation)
                    {
                        bCompensationExport = true;
                    }
                }
            }

            TubeInfo tubeInfo = new TubeInfo();
            // The export copy takes attributes, counts, stopping rules, append history and
            // duration from the live header, but not its events, which are chosen below.
            tubeInfo.CopyAttribute(m_TubeInfo);
            tubeInfo.UID = m_TubeInfo.UID;
            tubeInfo.Volume = m_TubeInfo.Volume;
            tubeInfo.Concentration = m_TubeInfo.Concentration;
            tubeInfo.BeginTime = m_TubeInfo.BeginTime;
            tubeInfo.EndTime = m_TubeInfo.EndTime;
            tubeInfo.Date = m_TubeInfo.Date;
            tubeInfo.Lost = m_TubeInfo.Lost;
            tubeInfo.Abort = m_TubeInfo.Abort;            

            tubeInfo.Location = m_TubeInfo.Location;

            tubeInfo.RecordCriteriaEventCount = m_TubeInfo.RecordCriteriaEventCount;
            tubeInfo.UseRecordCriteriaEventCount = m_TubeInfo.UseRecordCriteriaEventCount;
            tubeInfo.CriteriaGateName = m_TubeInfo.CriteriaGateName;
            tubeInfo.CriteriaGateNameUID = m_TubeInfo.CriteriaGateNameUID;
            tubeInfo.RecordCriteriaTime_Second = m_TubeInfo.RecordCriteriaTime_Second;
            tubeInfo.UseRecordCriteriaTime = m_TubeInfo.UseRecordCriteriaTime;

            tubeInfo.ListAppendHistory.Clear();
            tubeInfo.ListAppendHistory.AddRange(m_TubeInfo.ListAppendHistory);

            tubeInfo.DurationTimeS = m_TubeInfo.DurationTimeS;

            tubeInfo.CompensationInfoArea = new CompensationInfo(new List<string>(m_TubeInfo.CompensationInfoArea.ArrayChannelName));
            tubeInfo.CompensationInfoHeight = new CompensationInfo(new List<string>(m_TubeInfo.CompensationInfoHeight.ArrayChannelName));

            // Matrix values are copied only when the exported data is not itself the compensated
            // list.
            if (!bCompensationUse)
            {
                tubeInfo.CompensationInfoArea.Copy_Exist(m_TubeInfo.CompensationInfoArea);
                tubeInfo.CompensationInfoHeight.Copy_Exist(m_TubeInfo.CompensationInfoHeight);
            }

            // 扩展补偿数据到源FCS文件的所有通道
            VListEventSection listEventSectionCompensation = new VListEventSection();
            VListEventSection listEventSectionCompensationHeight = new VListEventSection();

            VListEventSection listEventSectionCompensationArea = new VListEventSection();
            if (bCompensationExport)
            {
                // Autofluorescence ratios are zeroed and the matrix is rebuilt before the matrices
                // are applied to the compensated columns.
                Array.Clear(tubeInfo.CompensationInfoArea.ArrayAutoFluoRadio, 0, tubeInfo.CompensationInfoArea.ArrayAutoFluoRadio.GetLength(0));
                Array.Clear(tubeInfo.CompensationInfoHeight.ArrayAutoFluoRadio, 0, tubeInfo.CompensationInfoHeight.ArrayAutoFluoRadio.GetLength(0));
                tubeInfo.CompensationInfoArea.UpdateCompensationMatrix((byte)FluoSum.FOURCOLORFLUO);
                tubeInfo.CompensationInfoHeight.UpdateCompensationMatrix((byte)FluoSum.FOURCOLORFLUO);

                // Collects the positions of fluorescence area and height signals in the export
                // copy's signal list.
                VListInt listHeight = new VListInt();
                VListInt listArea = new VListInt();
                int nCountSignal = tubeInfo.ListSignal.Count;
                for (int i = 0; i < nCountSignal; i++)
                {
                    SignalInfo signal = tubeInfo.ListSignal[i];
                    if (signal.IsFluorescenceChannel())
                    {
                        if (signal.ChannelSignalType == ChannelSignalType.CHANNELSIGNALTYPE_AREA)
                        {
                            listArea.Add(i);
                        }
                        else if (signal.ChannelSignalType == ChannelSignalType.CHANNELSIGNALTYPE_HEIGHT)
                        {
                            listHeight.Add(i);
                        }
                    }
                }

                VListEventSection listEventSectionExtractArea = new VListEventSection();
                // Area columns are extracted from the compensated list and multiplied by the area
                // matrix into a new list this method owns, and the shared extraction is released
                // straight away. Height columns follow the same path.
                m_ceEventSection.ExtractEventSection(listEventSectionExtractArea, ListEventSectionCompensation, listArea);

                Matrix matrixArea = tubeInfo.CompensationInfoArea.GetCompensationMatrix();
                m_ceEventSection.ListEventSection_Multi_Matrix(listEventSectionExtractArea, matrixArea, ref listEventSectionCompensationArea);

                m_ceEventSection.ReleaseListSectionShare(listEventSectionExtractArea);

                VListEventSection listEventSectionExtractHeight = new VListEventSection();
                m_ceEventSection.ExtractEventSection(listEventSectionExtractHeight, ListEventSectionCompensation, listHeight);

                Matrix matrixHigh = tubeInfo.CompensationInfoHeight.GetCompensationMatrix();
                m_ceEventSection.ListEventSection_Multi_Matrix(listEventSectionExtractHeight, matrixHigh, ref listEventSectionCompensationHeight);

                m_ceEventSection.ReleaseListSectionShare(listEventSectionExtractHeight);

                // One output section is built per compensated section, keeping the same event
                // counts.
                int nCountEventSection = m_ListEventSectionCompensation.Count;
                for (int i = 0; i < nCountEventSection; i++)
                {
                    // A new section of the full signal count whose columns are shared from the
                    // sources, so no event values are copied here.
                    EventSection eventSection = new EventSection(nCountSignal, true);
                    EventSection eventSectionCompensation = m_ListEventSectionCompensation[i];
                    EventSection eventSectionCompensationA = listEventSectionCompensationArea[i];
                    EventSection eventSectionCompensationH = listEventSectionCompensationHeight[i];

                    eventSection.SignalCount = nCountSignal;
                    eventSection.Count = eventSectionCompensation.Count;

                    for (int j = 0; j < nCountSignal; j++)
                    {
                        // IndexOf gives the position of signal j within the area or height list,
                        // which is its column in the matrix result. Example: area positions [3, 5]
                        // make position 5 take column 1 of the area result; a position in neither
                        // list takes its own column from the compensated section.
                        int indexH = listHeight.IndexOf(j);
                        int indexA = listArea.IndexOf(j);

                        if (indexA != -1)
                        {
                            eventSection.SetSignalShare(j, indexA, eventSectionCompensationA);
                        }
                        else if(indexH != -1)
                        {
                            eventSection.SetSignalShare(j, indexH, eventSectionCompensationH);
                        }
                        else 
                        {
                            eventSection.SetSignalShare(j, j, eventSectionCompensation);
                        }
                    }
                    
                    listEventSectionCompensation.Add(eventSection);
                }                

                // With a gate, the gated events of the exported signals are extracted into a new
                // list this method owns. Without one, the shared sections are exported directly.
                if (listGateFilterSection != null)
                {
                    VListInt listSignalIndex = GetListSignalIndex(m_TubeInfo.ListSignal);

                    m_ceEventSection.ExtractEventSection(tubeInfo.ListEventSection, listEventSectionCompensation, listGateFilterSection, listSignalIndex);
                    
                    bFilter = true;
                }
                else
                {
                    tubeInfo.ListEventSection = listEventSectionCompensation;
                }
            }
            else if (listGateFilterSection != null)
            {
                // Without the matrix rebuild, a gate extracts from the compensated list for FCS
                // 2.0 with compensation, and from the raw list otherwise.
                VListInt listSignalIndex = GetListSignalIndex(m_TubeInfo.ListSignal);

                if (bCompensationUse)
                {
                    m_ceEventSection.ExtractEventSection(tubeInfo.ListEventSection, ListEventSectionCompensation, listGateFilterSection, listSignalIndex);
                }
                else
                {
                    m_ceEventSection.ExtractEventSection(tubeInfo.ListEventSection, m_TubeInfo.ListEventSection, listGateFilterSection, listSignalIndex);
                }

                bFilter = true;
            }
            else if (bCompensationUse)
            {
                tubeInfo.ListEventSection = ListEventSectionCompensation;
            }
            else
            {
                tubeInfo.ListEventSection = m_TubeInfo.ListEventSection;
            }

            // An export with no events throws DataMisalignedException before anything is written.
            if (tubeInfo.EventCount <= 0)
            {
                throw new DataMisalignedException();
            }
            tubeInfo.Total = tubeInfo.EventCount;

            try
            {
                CTG_FCSConvert.IFCSConvert iFcsConvert = CTG_FCSConvert.CTG_FCSConvert_Factory.CreateFCSConvert();
                iFcsConvert.ConvertTubeToFcsByConfig(fcs, tubeInfo, fCSConvertConfig);
                fcs.WriteFcs(strTubePath);
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                // Cleanup follows ownership. Lists built by the matrix step and by gate extraction
                // are fully released, while lists that only share sections are released as shares,
                // so the tube's own sections stay intact.
                if (bCompensationExport)
                {
                    m_ceEventSection.ReleaseListSection(listEventSectionCompensationArea);
                    m_ceEventSection.ReleaseListSection(listEventSectionCompensationHeight);
                }
                else
                {
                    m_ceEventSection.ReleaseListSectionShare(listEventSectionCompensationArea);
                    m_ceEventSection.ReleaseListSectionShare(listEventSectionCompensationHeight);
                }
                if (bFilter)
                {
                    m_ceEventSection.ReleaseListSection(tubeInfo.ListEventSection);
                }
                else
                {
                    m_ceEventSection.ReleaseListSectionShare(tubeInfo.ListEventSection);
                }
                m_ceEventSection.ReleaseListSectionShare(listEventSectionCompensation);
            }
        }

        private VListInt GetListSignalIndex(List<SignalInfo> listSignal)
        {
            // Maps each signal to its composed index in this tube, -1 when absent, in the order of
            // the given list.
            VListInt listSignalIndex = new VListInt();
            foreach (SignalInfo temp in listSignal)
            {
                int index = FindSignalIndex(temp);
                listSignalIndex.Add(index);
            }

            return listSignalIndex;
        }

        // 导出选中的FCS通道
        public void ExportTubeToFCSFile(string strTubePath, FCS fcs, List<SignalInfo> ListExportSignal, VListInt ListExportSignalIndex, VListFilterSection listGateFilterSection, FCSConvertConfig fCSConvertConfig, bool isAllEventsGate)
        {
            // Needs at least one export signal or index, and a non-empty gate unless all events
            // are wanted. Each violation throws DataMisalignedException before any work is done.
            if (ListExportSignal.Count < 1 && ListExportSignalIndex.Count < 1)
            {
                throw new DataMisalignedException();
            }

            if (!isAllEventsGate)
            {
                if (listGateFilterSection == null || listGateFilterSection.Count == 0)
                {
                    throw new DataMisalignedException();
                }
            }            

            bool bFilter = false;

            bool bCompensationUse = false;
            bool bCompensationExport = false;

            VListEventSection listEventSectionCompensationArea = new VListEventSection();
            VListEventSection listEventSectionCompensationHeight = new VListEventSection();

            TubeInfo tubeInfo = new TubeInfo();

            try
            {
                // An existing read-only target throws UnauthorizedAccessException. The catch
                // rethrows it after the finally block has released the still-empty lists.
                bool isFileExist = File.Exists(strTubePath);
                FileInfo fileInfo;
                if (isFileExist)
                {
                    fileInfo = new FileInfo(strTubePath);
                    if (fileInfo.IsReadOnly)
                    {
                        throw new UnauthorizedAccessException();
                    }
                }

                if (string.Equals(fCSConvertConfig.Version, FCSKeyWords.FCS2_0, StringComparison.Ordinal))
                {
                    if (m_TubeInfo.UseCompensation)
                    {
                        bCompensationUse = true;
                    }
                }
                else if (string.Equals(fCSConvertConfig.Version, FCSKeyWords.FCS3_0, StringComparison.Ordinal))
                {
                    if (fCSConvertConfig.ExportToOther)
                    {
                        if (m_TubeInfo.UseCompensation)
                        {
                            bCompensationExport = true;
                        }
                    }
                }

                tubeInfo.CopyAttribute(m_TubeInfo);
                tubeInfo.UID = m_TubeInfo.UID;
                tubeInfo.Volume = m_TubeInfo.Volume;
                tubeInfo.Concentration = m_TubeInfo.Concentration;
                tubeInfo.BeginTime = m_TubeInfo.BeginTime;
                tubeInfo.EndTime = m_TubeInfo.EndTime;
                tubeInfo.Date = m_TubeInfo.Date;
                tubeInfo.Lost = m_TubeInfo.Lost;
                tubeInfo.Abort = m_TubeInfo.Abort;
                tubeInfo.Location = m_TubeInfo.Location;

                // A .fcs name is kept as it is in DataFile; any other extension is stripped, so
                // "sample.txt" gives "sample".
                string extension = Path.GetExtension(strTubePath);
                if (!string.Equals(extension, FCSEXTENSION, StringComparison.OrdinalIgnoreCase))
                {
                    tubeInfo.DataFile = Path.GetFileNameWithoutExtension(strTubePath);
                }
                else
                {
                    tubeInfo.DataFile = Path.GetFileName(strTubePath);
                }

                tubeInfo.ListAppendHistory.Clear();
                tubeInfo.ListAppendHistory.AddRange(m_TubeInfo.ListAppendHistory);
                tubeInfo.DurationTimeS = m_TubeInfo.DurationTimeS;

                // 选中的信号
                tubeInfo.ListSignal.Clear();
                // The copy carries only the exported signals, and its custom signals are kept only
                // if both operands exist among them.
                tubeInfo.ListSignal.AddRange(ListExportSignal);

                List<CustomSignalInfo> listValidCustomSignalInfo = CheckVaildCustomSignal(tubeInfo, tubeInfo.ListCustomSignal);
                tubeInfo.ListCustomSignal = listValidCustomSignalInfo;
               
                List<string> listAreaName = new List<string>();
                List<string> listHeightName = new List<string>();

                foreach (SignalInfo signal in ListExportSignal)
                {
                    if (signal.IsFluorescenceChannel())
                    {
                        if (signal.ChannelSignalType == ChannelSignalType.CHANNELSIGNALTYPE_AREA)
                        {
                            listAreaName.Add(signal.ChannelName);
                        }
                        else if (signal.ChannelSignalType == ChannelSignalType.CHANNELSIGNALTYPE_HEIGHT)
                        {
                            listHeightName.Add(signal.ChannelName);
                        }
                    }
                }

                // Compensation infos are built only for the exported fluorescence channels.
                tubeInfo.CompensationInfoArea = new CompensationInfo(listAreaName);
                tubeInfo.CompensationInfoHeight = new CompensationInfo(listHeightName);

                if (!bCompensationUse)
                {
                    tubeInfo.CompensationInfoArea.Copy_Exist(m_TubeInfo.CompensationInfoArea);
                    tubeInfo.CompensationInfoHeight.Copy_Exist(m_TubeInfo.CompensationInfoHeight);
                }

                tubeInfo.RecordCriteriaEventCount = m_TubeInfo.RecordCriteriaEventCount;
                tubeInfo.UseRecordCriteriaEventCount = m_TubeInfo.UseRecordCriteriaEventCount;
                tubeInfo.CriteriaGateName = m_TubeInfo.CriteriaGateName;
                tubeInfo.CriteriaGateNameUID = m_TubeInfo.CriteriaGateNameUID;
                tubeInfo.RecordCriteriaTime_Second = m_TubeInfo.RecordCriteriaTime_Second;
                tubeInfo.UseRecordCriteriaTime = m_TubeInfo.UseRecordCriteriaTime;
                
                // 扩展补偿数据到源FCS文件的所有通道
                if (bCompensationExport)
                {
                    // A singular matrix (determinant 0) cannot be used, so the export falls back
                    // to the path without the matrix rebuild. A null matrix passes this test.
                    Matrix compensationAreaMatrix = tubeInfo.CompensationInfoArea.GetCompensationMatrix();
                    Matrix compensationHeightMatrix = tubeInfo.CompensationInfoHeight.GetCompensationMatrix();

                    if (compensationAreaMatrix != null && compensationAreaMatrix.Determinant() == 0)
                    {
                        bCompensationExport = false;
                    }
                    if (compensationHeightMatrix != null && compensationHeightMatrix.Determinant() == 0)
                    {
                       bCompensationExport = false;
                    }
                }

                if (bCompensationExport)
                {
                    VListEventSection listEventSectionCompensation =  new VListEventSection();
                    Array.Clear(tubeInfo.CompensationInfoArea.ArrayAutoFluoRadio, 0, tubeInfo.CompensationInfoArea.ArrayAutoFluoRadio.GetLength(0));
                    Array.Clear(tubeInfo.CompensationInfoHeight.ArrayAutoFluoRadio, 0, tubeInfo.CompensationInfoHeight.ArrayAutoFluoRadio.GetLength(0));
                    tubeInfo.CompensationInfoArea.UpdateCompensationMatrix((byte)FluoSum.FOURCOLORFLUO);
                    tubeInfo.CompensationInfoHeight.UpdateCompensationMatrix((byte)FluoSum.FOURCOLORFLUO);

                    // Area and height positions come from the live signal list, keeping only those
                    // among the exported indices.
                    VListInt listHeight = new VListInt();
                    VListInt listArea = new VListInt();
                    int nCountSignal = m_TubeInfo.ListSignal.Count;
                    for (int i = 0; i < nCountSignal; i++)
                    {
                        SignalInfo signal = m_TubeInfo.ListSignal[i];
                        if (signal.IsFluorescenceChannel())
                        {
                            if (signal.ChannelSignalType == ChannelSignalType.CHANNELSIGNALTYPE_AREA && ListExportSignalIndex.Contains(i))
                            {
                                listArea.Add(i);
                            }
                            else if (signal.ChannelSignalType == ChannelSignalType.CHANNELSIGNALTYPE_HEIGHT && ListExportSignalIndex.Contains(i))
                            {
                                listHeight.Add(i);
                            }
                        }
                    }

                    // Each side is built only when it has channels. A missing side leaves its
                    // section null, and those columns fall back to the compensated section.
                    if (listArea.Count > 0)
                    {
                        VListEventSection listEventSectionExtractArea = new VListEventSection();
                        m_ceEventSection.ExtractEventSection(listEventSectionExtractArea, ListEventSectionCompensation, listArea);

                        Matrix matrixArea = tubeInfo.CompensationInfoArea.GetCompensationMatrix();
                        m_ceEventSection.ListEventSection_Multi_Matrix(listEventSectionExtractArea, matrixArea, ref listEventSectionCompensationArea);

                        m_ceEventSection.ReleaseListSectionShare(listEventSectionExtractArea);
                    }

                    if (listHeight.Count > 0)
                    {
                        VListEventSection listEventSectionExtractHeight = new VListEventSection();
                        m_ceEventSection.ExtractEventSection(listEventSectionExtractHeight, ListEventSectionCompensation, listHeight);

                        Matrix matrixHigh = tubeInfo.CompensationInfoHeight.GetCompensationMatrix();
                        m_ceEventSection.ListEventSection_Multi_Matrix(listEventSectionExtractHeight, matrixHigh, ref listEventSectionCompensationHeight);

                        m_ceEventSection.ReleaseListSectionShare(listEventSectionExtractHeight);
                    }
                
                    // One output section is built per compensated section, keeping the same event
                    // counts.
                    int nCountEventSection = m_ListEventSectionCompensation.Count;
                    for (int i = 0; i < nCountEventSection; i++)
                    {
                        EventSection eventSection = new EventSection(nCountSignal, true);
                        EventSection eventSectionCompensation = m_ListEventSectionCompensation[i];

                        EventSection eventSectionCompensationA = null;
                        if (listArea.Count > 0)
                        {
                            eventSectionCompensationA = listEventSectionCompensationArea[i];
                        }

                        EventSection eventSectionCompensationH = null;
                        if (listHeight.Count > 0)
                        {
                            eventSectionCompensationH = listEventSectionCompensationHeight[i];
                        }
                
                        eventSection.SignalCount = nCountSignal;
                        eventSection.Count = eventSectionCompensation.Count;

                        for (int j = 0; j < nCountSignal; j++)
                        {
                            int indexH = listHeight.IndexOf(j);
                            int indexA = listArea.IndexOf(j);

                            if (indexA != -1 && eventSectionCompensationA != null)
                            {
                                eventSection.SetSignalShare(j, indexA, eventSectionCompensationA);
                            }
                            else if (indexH != -1 && eventSectionCompensationH != null)
                            {
                                eventSection.SetSignalShare(j, indexH, eventSectionCompensationH);
                            }
                            else
                            {
                                eventSection.SetSignalShare(j, j, eventSectionCompensation);
                            }
                        }
                    
                        listEventSectionCompensation.Add(eventSection);
                    }

                    // The rebuilt full-width sections are reduced to the exported columns, gated
                    // or not, and the intermediate shared list is released right after.
                    if (listGateFilterSection != null)
                    { 
                        m_ceEventSection.ExtractEventSection(tubeInfo.ListEventSection, listEventSectionCompensation, listGateFilterSection, ListExportSignalIndex);
                        bFilter = true;
                    }
                    else
                    {
                        m_ceEventSection.ExtractEventSection(tubeInfo.ListEventSection, listEventSectionCompensation, ListExportSignalIndex);
                    }

                    m_ceEventSection.ReleaseListSectionShare(listEventSectionCompensation);
                }
                else if (listGateFilterSection != null)
                {
                    if (bCompensationUse)
                    {
                        m_ceEventSection.ExtractEventSection(tubeInfo.ListEventSection, ListEventSectionCompensation, listGateFilterSection, ListExportSignalIndex);
                    }
                    else
                    {
                        m_ceEventSection.ExtractEventSection(tubeInfo.ListEventSection, m_TubeInfo.ListEventSection, listGateFilterSection, ListExportSignalIndex);
                    }

                    bFilter = true;
                }
                else if (bCompensationUse)
                {
                    m_ceEventSection.ExtractEventSection(tubeInfo.ListEventSection, ListEventSectionCompensation, ListExportSignalIndex);               
                }
                else
                {
                    m_ceEventSection.ExtractEventSection(tubeInfo.ListEventSection, m_TubeInfo.ListEventSection, ListExportSignalIndex);
                }

                if (tubeInfo.EventCount <= 0)
                {
                    throw new DataMisalignedException();
                }
                tubeInfo.Total = tubeInfo.EventCount;

                CTG_FCSConvert.IFCSConvert iFcsConvert = CTG_FCSConvert.CTG_FCSConvert_Factory.CreateFCSConvert();
                iFcsConvert.ConvertTubeToFcsByConfig(fcs, tubeInfo, fCSConvertConfig);

                fcs.WriteFcs(strTubePath);
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                // Cleanup follows ownership in the same way as the other gated export.
                if (bFilter)
                {
                    m_ceEventSection.ReleaseListSection(tubeInfo.ListEventSection);
                }
                else
                {
                    m_ceEventSection.ReleaseListSectionShare(tubeInfo.ListEventSection);
                }

                if (bCompensationExport)
                {
                    m_ceEventSection.ReleaseListSection(listEventSectionCompensationArea);
                    m_ceEventSection.ReleaseListSection(listEventSectionCompensationHeight);
                }
                else
                {
                    m_ceEventSection.ReleaseListSectionShare(listEventSectionCompensationArea);
                    m_ceEventSection.ReleaseListSectionShare(listEventSectionCompensationHeight);
                }
            }
        }

        public bool CopyParam(ITube tube)
        {
            // Copies thresholds and gains from another tube's cytometer, then copies the width
            // channel and recomputes width values through ModifyWidthChannel. It returns true in
            // every case.
            CytometerInfo cytometerInfo = tube.TubeInfo.CytometerInfo;

            TubeInfo.CytometerInfo.CopyThreshold(cytometerInfo);
            TubeInfo.CytometerInfo.CopyGain(cytometerInfo);

            for (int i = 0; i < TubeInfo.CytometerInfo.ListChannels.Count; i++)
            {
                // Every cytometer channel's gain is pushed into both compensation infos, and their
                // compensation data is recomputed once afterwards.
                CompensationInfoArea.SetGainAndUpdateCompensation(TubeInfo.CytometerInfo.ListChannels[i].Channel.ChannelName,
                    TubeInfo.CytometerInfo.ListChannels[i].Gain);
                CompensationInfoHeight.SetGainAndUpdateCompensation(TubeInfo.CytometerInfo.ListChannels[i].Channel.ChannelName,
                    TubeInfo.CytometerInfo.ListChannels[i].Gain);
            }

            CompensationInfoHeight.CalcCompensationData();
            CompensationInfoArea.CalcCompensationData();

            TubeInfo.CytometerInfo.CopyWidthChannel(cytometerInfo);
            ModifyWidthChannel(cytometerInfo.WidthChannelName);

            TimeStamp.Modify();

            return true;
        }

        public void ChannelNamesDifferentFromCytometerInfo(CytometerInfo info,
                                                         List<string> listMore,
                                                         List<string> listLack)
        {
            // Names are compared in upper case, so "fl1" and "FL1" count as one channel. listMore
            // gets channels only in this tube and listLack channels only in info, both in their
            // original spelling; the caller's lists are appended to, not cleared. Example: tube
            // {FL1, FL2, FL3} and info {FL1, FL2, FL4} give FL3 and FL4.
            List<string> listTubeChannelName = new List<string>();
            List<string> listInfoChannelName = new List<string>();

            foreach (CytometerChannel temp in TubeInfo.CytometerInfo.ListChannels)
            {
                listTubeChannelName.Add(temp.Channel.ChannelName.ToUpperInvariant());
            }

            foreach (CytometerChannel temp in info.ListChannels)
            {
                listInfoChannelName.Add(temp.Channel.ChannelName.ToUpperInvariant());
            }

            foreach (string temp in listTubeChannelName)
            {
                if (!listInfoChannelName.Contains(temp))
                {
                    CytometerChannel channel = TubeInfo.CytometerInfo.FindChannel(temp);
                    listMore.Add(channel.Channel.ChannelName);
                }
            }

            foreach (string temp in listInfoChannelName)
            {
                if (!listTubeChannelName.Contains(temp))
                {
                    CytometerChannel channel = info.FindChannel(temp);
                    listLack.Add(channel.Channel.ChannelName);
                }
            }
        }

        public object HandleGuardLock
        {
            get
            {
                // Lock object exposed so callers using HandleValue can coordinate on the same
                // instance.
                return _handleGuardLock;
            }
        }

        private object _handleGuardLock = new object();

        public Microsoft.Win32.SafeHandles.SafeFileHandle HandleValue
        {
            get;
            set;
        }

        public bool IsStoppingRulesReadOnly
        {
            get
            {
                // Rules are read-only without a file, for imported FCS data, or for a recorded
                // tube that holds events or is collecting. A recorded but empty, idle tube stays
                // editable.
                if (!IsHaveFile)
                {
                    return true;
                }

                if (IsFCSImport)
                {
                    return true;
                }

                if (IsRecord)
                {
                    if (!IsEmptyEvent || IsCollecting)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public  void CopyStoppingRules(ITube tubeFrom)
        {
            // Both enable flags are copied, but values are copied only for enabled rules, so a
            // disabled rule keeps this tube's previous value.
            TubeInfo.UseRecordCriteriaTime = tubeFrom.TubeInfo.UseRecordCriteriaTime;
            TubeInfo.UseRecordCriteriaEventCount = tubeFrom.TubeInfo.UseRecordCriteriaEventCount;

            if (TubeInfo.UseRecordCriteriaEventCount)
            {
                TubeInfo.RecordCriteriaEventCount = tubeFrom.TubeInfo.RecordCriteriaEventCount;

                TubeInfo.CriteriaGateName = tubeFrom.TubeInfo.CriteriaGateName;
                TubeInfo.CriteriaGateNameUID = tubeFrom.TubeInfo.CriteriaGateNameUID;
            }

            if (TubeInfo.UseRecordCriteriaTime)
            {
                TubeInfo.RecordCriteriaTime_Second = tubeFrom.TubeInfo.RecordCriteriaTime_Second;
            }
        }

        public void ClearCompensationValue()
        {
            // Does nothing when no compensated sections exist.
            if (m_ListEventSectionCompensation.Count > 0)
            {
                m_ceEventSection.ReleaseListSectionCompensation(m_TubeInfo.ListEventSection, m_ListEventSectionCompensation);
            }
        }

        public bool GetTimeInfoAppend(float intervalTime, float clockTimePerSecond, ref int timeSignalIndex, ref float lastTime)
        {
            // Used only during an append. Finds the time signal and takes the later of the last
            // recorded time and the history duration converted to clock ticks, then adds the gap.
            // Example: clock 100 per second and history 12 s give 1200; a last time of 1150 keeps
            // 1200; interval 2 gives 1200 + 200 + 1 = 1401.
            if (m_ListEventSectionOrigin != null)
            {
                SignalInfo timeSignal = new SignalInfo();
                timeSignal.SignalName = "Time";
                timeSignal.ChannelID = ChannelDefine.CHANNEL_TIME;
                timeSignalIndex = FindSignalIndex(timeSignal);
                float lastTimeOrigin = m_ceEventSection.GetLastValue(m_ListEventSectionOrigin, timeSignalIndex);

                float AppendTime = DurationTimeS_History * clockTimePerSecond;
                lastTime = lastTimeOrigin > AppendTime ? lastTimeOrigin : AppendTime;

                // A start of zero gets no gap added.
                if (lastTime > 0)
                {
                    lastTime = lastTime + (intervalTime * clockTimePerSecond + 1);  // 工控机上的时钟频率为10^7,必须加1
                }

                return true;
            }

            return false;
        }

        public void AppendEventSection(float intervalTime, float clockTimePerSecond)
        {
            if (m_ListEventSectionOrigin != null)
            {
                //调整计数
                int timeSignalIndex = 0;
                // Ends an append. It shifts the new events' time values past the earlier data,
                // drops the compensated sections, and merges the first new section into the last
                // recorded one when it fits. It then joins both lists into the tube and restores
                // the counters.
                float lastTime = 0;
                GetTimeInfoAppend(intervalTime, clockTimePerSecond, ref  timeSignalIndex, ref lastTime);
                 
                // Every new event's time value gets lastTime added, so times keep rising across
                // the join.
                m_ceEventSection.SignalValueAddValue(TubeInfo.ListEventSection, timeSignalIndex, lastTime);                                         

                ClearCompensationValue();

                if (TubeInfo.ListEventSection.Count > 0 && m_ListEventSectionOrigin.Count > 0)
                {
                    EventSection eventSectionLast = m_ListEventSectionOrigin[m_ListEventSectionOrigin.Count - 1];
                    EventSection eventSection = TubeInfo.ListEventSection[0];

                    // Example: the last recorded section holds 7000 of 10000 and the first new one
                    // holds 2500; 9500 fits, so it is merged. The reduced first-section capacity
                    // in AddSignalValue is what makes this fit.
                    if ((eventSection.Count + eventSectionLast.Count) <= eventSectionLast.Capacity)
                    {
                        VListEventSection listEventSection = new VListEventSection();
                        listEventSection.Add(eventSection);
                        m_ceEventSection.AppendEventSection(listEventSection, m_ListEventSectionOrigin);

                        // The merged section leaves the new list and its storage is released.
                        TubeInfo.ListEventSection.Remove(eventSection);
                        eventSection.Release();                  
                    }
                }

                // Recorded sections come first, then the new ones. The origin reference is cleared
                // so AddSignalValue and SaveText stop treating the tube as mid-append.
                m_ListEventSectionOrigin.AddRange(TubeInfo.ListEventSection);
                TubeInfo.ListEventSection = m_ListEventSectionOrigin;   

                m_ListEventSectionOrigin = null;
                // The backed-up abort, lost and volume values are added to the new acquisition's
                // values before concentration is recomputed.
                TubeInfo.Abort += m_AbortOrigin;
                TubeInfo.Lost += m_LostOrigin;
                TubeInfo.Volume += m_VolumeOrigin;
                m_TubeInfo.CalcConcentration();

                // The compensated sections were dropped above, so they are rebuilt for the whole
                // joined list when compensation is on.
                if(UseCompensation)
                {
                    CompensationSignalValue();
                }
            }
        }

        public void BackupEventSectionOrigin()
        {
            // Starts an append: stashes the recorded sections and counters, records the previous
            // begin time and duration in the append history, drops the compensated sections and
            // gives the header a fresh empty list for new events.
            m_ListEventSectionOrigin = m_TubeInfo.ListEventSection;
            m_AbortOrigin = TubeInfo.Abort;
            m_LostOrigin = TubeInfo.Lost;
            m_VolumeOrigin = TubeInfo.Volume;
            m_AppendTime = new AppendInfo(TubeInfo.BeginTime, TubeInfo.DurationTimeS);
            TubeInfo.ListAppendHistory.Add(m_AppendTime);

            ClearCompensationValue();

            m_TubeInfo.ListEventSection = new VListEventSection();
        }

        public bool IsNeedAppend()
        {
            // True exactly between BackupEventSectionOrigin and AppendEventSection.
            if (m_ListEventSectionOrigin == null)
            {
                return false;
            }
            return true;
        }

        public int GetOriginEventCount()
        {
            if (m_ListEventSectionOrigin != null)
            {
                return m_ceEventSection.GetTotalCount(m_ListEventSectionOrigin);
            }
            else
            {
                return 0;
            }
        }

        #endregion

        #region custom signal

        /// <summary>
        /// Regular signals followed by custom signals. It is empty when there are no custom
        /// signals, and then the getter answers ListSignal itself.
        /// </summary>
        private List<SignalInfo> m_ListSignalCompose = new List<SignalInfo>();

        public List<SignalInfo> ListSignalCompose
        {
            get
            {
                if (m_ListSignalCompose.Count == 0)
                {
                    return TubeInfo.ListSignal;
                }
                else
                {
                    return m_ListSignalCompose;
                }
            }
        }

        public void ComposeListSignal()
        {
            // The composed order matches the index space of FindSignalIndex and the custom columns
            // inserted in each section, so it must be rebuilt whenever either signal list changes.
            m_ListSignalCompose.Clear();
            if (TubeInfo.ListCustomSignal.Count > 0)
            {
                m_ListSignalCompose.AddRange(TubeInfo.ListSignal);
                foreach (CustomSignalInfo info in TubeInfo.ListCustomSignal)
                {
                    m_ListSignalCompose.Add(info.SignalInfo);
                }
            }
        }

        public void SetupCustomSignalValue()
        {
            // For each custom signal, inserts its column into the sections and fills it, then
            // rebuilds the composed list. Both steps do nothing when no data is loaded.
            for (int i = 0; i < m_TubeInfo.ListCustomSignal.Count; i++)
            {
                AddCustomSignalSection(i);
                CalcCustomSignalValue(i);
            }

            ComposeListSignal();
        }

        public void RecalcCustomSignalValue()
        {
            // Recomputes custom signals after compensation changes; both callers in this class run
            // it then. Formulas whose operands cannot be found are skipped, and a formula is
            // recomputed only when at least one operand is a fluorescence signal.
            if (IsEmptyEvent)
            {
                return;
            }

            for (int i = 0; i < m_TubeInfo.ListCustomSignal.Count; i++)
            {
                CustomSignalInfo customInfo = m_TubeInfo.ListCustomSignal[i];
                // The formula text is parsed afresh for each custom signal.
                FormulaInfo formulaInfo = new FormulaInfo();
                formulaInfo.ConvertFromString(customInfo.Formula);

                int nA = FindSignalIndex(formulaInfo.SignalNameA);
                int nB = FindSignalIndex(formulaInfo.SignalNameB);
                if (nA == -1 || nB == -1)
                {
                    continue;
                }

                // nA and nB are composed indices, so they are looked up in ListSignalCompose
                // rather than ListSignal.
                SignalInfo signalA = this.ListSignalCompose[nA];

                if (!signalA.IsFluorescenceChannel() && !ListSignalCompose[nB].IsFluorescenceChannel())
                {
                    continue;
                }
                else
                {
                    CalcCustomSignalValue(i);
                }
            }
        }

        public void CalcCustomSignalValue_AddSignalValue(VListEventSection listEventSection)
        {
            // Fills every custom column of an incoming batch at its composed index. When called
            // from AddSignalValue, an Events operand counts the batch, not the whole tube.
            int nSignal = TubeInfo.ListSignal.Count;
            for (int i = 0; i < m_TubeInfo.ListCustomSignal.Count; i++)
            {
                CustomSignalInfo customInfo = m_TubeInfo.ListCustomSignal[i];
                FormulaInfo formulaInfo = new FormulaInfo();
                formulaInfo.ConvertFromString(customInfo.Formula);

                CalcCustomSignalValue(listEventSection, i + nSignal, formulaInfo);
            }
        }

        public void AddCustomSignalInfo(string signalName, string formula)
        {
            // Appends the definition, inserts and fills its column, then writes an audit record.
            // The composed list is not rebuilt here; SetCustomSignal does that after its batch.
            // With a duplicate name, the lookups by name find the earlier entry.
            CustomSignalInfo customInfo = new CustomSignalInfo(signalName, formula);
            m_TubeInfo.ListCustomSignal.Add(customInfo);

            AddCustomSignalSection(signalName);
            CalcCustomSignalValue(signalName);

            // The audit index holds the UID, and the key pairs the tube name with the signal name
            // when the record type supports it.
            AuditTrailInfo.IAuditTrailLog addLog = AuditTrailInfo.CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(AuditTrailInfo.EnumOperateID.CustomChannelAdd);
            addLog.Index.Add(this.UID);
           
            AuditTrailInfo.RecordInfo.RecordKeyDoubleString key = addLog.RecordKey as AuditTrailInfo.RecordInfo.RecordKeyDoubleString;
            if (key != null)
            {
                key.Key1 = Name;
                key.Key2 = signalName;
            }

            AuditTrailInfo.CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLog(addLog);
        }

        public void DeleteCustomSignalInfo(string customSignalName)
        {
            // An unknown name does nothing. The column is removed while the definition still
            // exists, because its position is counted from the definition's index.
            int customSignalIndex = FindCustomSignalIndex(customSignalName);
            if (customSignalIndex == -1)
            {
                return;
            }

            RemoveCustomSignalSection(customSignalIndex);
            m_TubeInfo.ListCustomSignal.RemoveAt(customSignalIndex);
            
            AuditTrailInfo.IAuditTrailLog delLog = AuditTrailInfo.CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(AuditTrailInfo.EnumOperateID.CustomChannelDelete);
            delLog.Index.Add(this.UID);
            AuditTrailInfo.RecordInfo.RecordKeyDoubleString key = delLog.RecordKey as AuditTrailInfo.RecordInfo.RecordKeyDoubleString;
            if (key != null)
            {
                key.Key1 = Name;
                key.Key2 = customSignalName;
            }
            AuditTrailInfo.CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLog(delLog);
        }

        public void ModifyCustomSignalInfo(string signalNameOrigin, string signalNameNew, string formula)
        {
            // A new name that differs only in letter case is not applied. The formula is compared
            // ignoring case as well.
            CustomSignalInfo customInfo = FindCustomSignal(signalNameOrigin);
            if (customInfo != null)
            {
                if (!string.Equals(signalNameOrigin, signalNameNew, StringComparison.OrdinalIgnoreCase))
                {
                    customInfo.SignalName = signalNameNew;

                    AuditTrailInfo.IAuditTrailLog editNameLog = AuditTrailInfo.CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(AuditTrailInfo.EnumOperateID.CustomChannelModifyName);
                    editNameLog.Index.Add(this.UID);

                    AuditTrailInfo.RecordInfo.RecordKeyDoubleString key = editNameLog.RecordKey as AuditTrailInfo.RecordInfo.RecordKeyDoubleString;
                    if (key != null)
                    {
                        key.Key1 = Name;
                        key.Key2 = signalNameOrigin;
                    }

                    AuditTrailInfo.RecordInfo.RecordValueSingleValue<string> oldName = editNameLog.OldValue as AuditTrailInfo.RecordInfo.RecordValueSingleValue<string>;
                    if (oldName != null)
                    {
                        oldName.Value = signalNameOrigin;
                    }

                    AuditTrailInfo.RecordInfo.RecordValueSingleValue<string> newName = editNameLog.NewValue as AuditTrailInfo.RecordInfo.RecordValueSingleValue<string>;
                    if (newName != null)
                    {
                        newName.Value = signalNameNew;
                    }
                    AuditTrailInfo.CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLog(editNameLog);
                }

                string preformula = customInfo.Formula;

                if (!string.Equals(preformula, formula, StringComparison.OrdinalIgnoreCase))
                {

                    customInfo.Formula = formula;
                    // Recalculation runs before the audit record and uses the new name, since the
                    // rename above has already happened.
                    CalcCustomSignalValue(signalNameNew);

                    AuditTrailInfo.IAuditTrailLog editFormulaLog = AuditTrailInfo.CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(AuditTrailInfo.EnumOperateID.CustomChannelModifyFormula);
                    editFormulaLog.Index.Add(this.UID);

                    AuditTrailInfo.RecordInfo.RecordKeyDoubleString key = editFormulaLog.RecordKey as AuditTrailInfo.RecordInfo.RecordKeyDoubleString;
                    if (key != null)
                    {
                        key.Key1 = Name;
                        key.Key2 = signalNameNew;
                    }

                    AuditTrailInfo.RecordInfo.RecordValueSingleValue<string> oldFormula = editFormulaLog.OldValue as AuditTrailInfo.RecordInfo.RecordValueSingleValue<string>;
                    if (oldFormula != null)
                    {
                        oldFormula.Value = preformula;
                    }

                    AuditTrailInfo.RecordInfo.RecordValueSingleValue<string> newFormula = editFormulaLog.NewValue as AuditTrailInfo.RecordInfo.RecordValueSingleValue<string>;
                    if (newFormula != null)
                    {
                        newFormula.Value = formula;
                    }

                    AuditTrailInfo.CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLog(editFormulaLog);
                }
            }
        }

        public int FindCustomSignalIndex(string signalName)
        {
            // Case-insensitive; returns the first match.
            for (int i = 0; i < m_TubeInfo.ListCustomSignal.Count; i++)
            {
                CustomSignalInfo signalCustom = m_TubeInfo.ListCustomSignal[i];
                if (string.Equals(signalName, signalCustom.SignalName, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        public CustomSignalInfo FindCustomSignal(string signalName)
        {
            for (int i = 0; i < m_TubeInfo.ListCustomSignal.Count; i++)
            {
                CustomSignalInfo signalCustom = m_TubeInfo.ListCustomSignal[i];
                if (string.Equals(signalName, signalCustom.SignalName, StringComparison.OrdinalIgnoreCase))
                {
                    return signalCustom;
                }
            }

            return null;
        }

        public void AddCustomSignalSection(string customSignalName)
        {
            int nCustomSignal = FindCustomSignalIndex(customSignalName);
            if (nCustomSignal == -1)
            {
                return;
            }

            AddCustomSignalSection(nCustomSignal);
        }

        private void AddCustomSignalSection(int idxCustomSignal)
        {
            // Nothing to insert without loaded events. The column goes at the regular-signal count
            // plus the custom index in each raw section.
            if (IsEmptyEvent || !IsLoadData)
            {
                return;
            }

            int nSignal = idxCustomSignal + m_TubeInfo.ListSignal.Count;

            VListEventSection listEventSection = m_TubeInfo.ListEventSection;
            int nCount = listEventSection.Count;
            for (int i = 0; i < nCount; i++)
            {
                EventSection eventSection = listEventSection[i];
                eventSection.InsertSignal(nSignal);
            }

            int nCountEventSectionCompensation = m_ListEventSectionCompensation.Count;
            for (int i = 0; i < nCountEventSectionCompensation; i++)
            {
                EventSection eventSectionCompensation = m_ListEventSectionCompensation[i];
                // Compensated section i is paired with raw section i and gets a reference to that
                // raw section's new column.
                EventSection eventSectionRef = listEventSection[i];
                eventSectionCompensation.InsertSignalRef(nSignal, nSignal, eventSectionRef);
            }
        }

        private void RemoveCustomSignalSection(int idxCustomSignal)
        {
             // Mirror of AddCustomSignalSection: removes the column from the raw sections and the
             // reference from the compensated ones.
             if (IsEmptyEvent || !IsLoadData)
            {
                return;
            }

            int nSignal = idxCustomSignal + m_TubeInfo.ListSignal.Count;

            VListEventSection listEventSection = m_TubeInfo.ListEventSection;
            int nCount = listEventSection.Count;
            for (int i = 0; i < nCount; i++)
            {
                EventSection eventSection = listEventSection[i];

                eventSection.RemoveSignal(nSignal);
            }

            int nCountEventSectionCompensation = m_ListEventSectionCompensation.Count;
            for (int i = 0; i < nCountEventSectionCompensation; i++)
            {
                EventSection eventSectionCompensation = m_ListEventSectionCompensation[i];
                eventSectionCompensation.RemoveSignalRef(nSignal);
            }
        }

        public void CalcCustomSignalValue(string customSignalName)
        {
            int nCustomSignal = FindCustomSignalIndex(customSignalName);
            if (nCustomSignal == -1)
            {
                return;
            }

            CalcCustomSignalValue(nCustomSignal);
        }

        private void CalcCustomSignalValue(int idxCustomSignal)
        {
            // Fills one custom column in the compensated list when compensation is on, and in the
            // raw list otherwise, matching where reads happen.
            if (IsEmptyEvent || !IsLoadData)
            {
                return;
            }

            int nCustomSignal = m_TubeInfo.ListSignal.Count + idxCustomSignal;
            CustomSignalInfo customInfo = m_TubeInfo.ListCustomSignal[idxCustomSignal];
            FormulaInfo formulaInfo = new FormulaInfo();
            formulaInfo.ConvertFromString(customInfo.Formula);

            if (UseCompensation)
            {
                CalcCustomSignalValue(m_ListEventSectionCompensation, nCustomSignal, formulaInfo);
            }
            else
            {
                CalcCustomSignalValue(m_TubeInfo.ListEventSection, nCustomSignal, formulaInfo);
            }
        }

        private void CalcCustomSignalValue(VListEventSection listEventSection, int idxDest, FormulaInfo formulaInfo)
        {
            // Dispatches one formula to the engine. Operands resolve to composed indices, and the
            // constant is converted with the invariant culture, so "0.5" means one half on any
            // locale. Four shapes are handled: two signals, Events as A, Events as B, and Events
            // for both.
            int nA = FindSignalIndex(formulaInfo.SignalNameA);
            int nB = FindSignalIndex(formulaInfo.SignalNameB);
            float C = Convert.ToSingle(formulaInfo.ConstNumber, CultureInfo.InvariantCulture);

            // Each pairing of the first operator with the second selects one engine method. An
            // unknown operator returns without computing.
            if (nA != -1 && nB != -1)
            {
                switch (formulaInfo.OperatorAB)
                {
                    case OperatorType.OPERATORTYPE_ADD:
                        {
                            switch (formulaInfo.OperatorC)
                            {
                                case OperatorType.OPERATORTYPE_ADD:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_ADD_B_ADD_C(listEventSection, idxDest, nA, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_SUBCLASS:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_ADD_B_SUB_C(listEventSection, idxDest, nA, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_MULTIPLY:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_ADD_B_MUL_C(listEventSection, idxDest, nA, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_DIVIDE:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_ADD_B_DIV_C(listEventSection, idxDest, nA, nB, C);
                                        break;
                                    }
                                default:
                                    {
                                        return;
                                    }
                            }

                            break;
                        }
                    case OperatorType.OPERATORTYPE_SUBCLASS:
                        {
                            switch (formulaInfo.OperatorC)
                            {
                                case OperatorType.OPERATORTYPE_ADD:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_SUB_B_ADD_C(listEventSection, idxDest, nA, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_SUBCLASS:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_SUB_B_SUB_C(listEventSection, idxDest, nA, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_MULTIPLY:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_SUB_B_MUL_C(listEventSection, idxDest, nA, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_DIVIDE:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_SUB_B_DIV_C(listEventSection, idxDest, nA, nB, C);
                                        break;
                                    }
                                default:
                                    {
                                        return;
                                    }
                            }

                            break;
                        }
                    case OperatorType.OPERATORTYPE_MULTIPLY:
                        {
                            switch (formulaInfo.OperatorC)
                            {
                                case OperatorType.OPERATORTYPE_ADD:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_MUL_B_ADD_C(listEventSection, idxDest, nA, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_SUBCLASS:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_MUL_B_SUB_C(listEventSection, idxDest, nA, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_MULTIPLY:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_MUL_B_MUL_C(listEventSection, idxDest, nA, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_DIVIDE:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_MUL_B_DIV_C(listEventSection, idxDest, nA, nB, C);
                                        break;
                                    }
                                default:
                                    {
                                        return;
                                    }
                            }

                            break;
                        }
                    case OperatorType.OPERATORTYPE_DIVIDE:
                        {
                            switch (formulaInfo.OperatorC)
                            {
                                case OperatorType.OPERATORTYPE_ADD:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_DIV_B_ADD_C(listEventSection, idxDest, nA, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_SUBCLASS:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_DIV_B_SUB_C(listEventSection, idxDest, nA, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_MULTIPLY:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_DIV_B_MUL_C(listEventSection, idxDest, nA, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_DIVIDE:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_DIV_B_DIV_C(listEventSection, idxDest, nA, nB, C);
                                        break;
                                    }
                                default:
                                    {
                                        return;
                                    }
                            }
                            break;
                        }
                    default:
                        {
                            return;
                        }
                }
            }

            if (nA == -1 && nB != -1 &&
                string.Equals(formulaInfo.SignalNameA, "Events", StringComparison.OrdinalIgnoreCase))
            {
                // Events stands for the total event count of the given list, passed in place of
                // the operand index.
                int nTotalCount = m_ceEventSection.GetTotalCount(listEventSection);

                switch (formulaInfo.OperatorAB)
                {
                    case OperatorType.OPERATORTYPE_ADD:
                        {
                            switch (formulaInfo.OperatorC)
                            {
                                case OperatorType.OPERATORTYPE_ADD:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_ADD_B_ADD_C(listEventSection, idxDest, nTotalCount, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_SUBCLASS:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_ADD_B_SUB_C(listEventSection, idxDest, nTotalCount, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_MULTIPLY:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_ADD_B_MUL_C(listEventSection, idxDest, nTotalCount, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_DIVIDE:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_ADD_B_DIV_C(listEventSection, idxDest, nTotalCount, nB, C);
                                        break;
                                    }
                                default:
                                    {
                                        return;
                                    }
                            }

                            break;
                        }
                    case OperatorType.OPERATORTYPE_SUBCLASS:
                        {
                            switch (formulaInfo.OperatorC)
                            {
                                case OperatorType.OPERATORTYPE_ADD:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_SUB_B_ADD_C(listEventSection, idxDest, nTotalCount, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_SUBCLASS:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_SUB_B_SUB_C(listEventSection, idxDest, nTotalCount, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_MULTIPLY:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_SUB_B_MUL_C(listEventSection, idxDest, nTotalCount, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_DIVIDE:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_SUB_B_DIV_C(listEventSection, idxDest, nTotalCount, nB, C);
                                        break;
                                    }
                                default:
                                    {
                                        return;
                                    }
                            }

                            break;
                        }
                    case OperatorType.OPERATORTYPE_MULTIPLY:
                        {
                            switch (formulaInfo.OperatorC)
                            {
                                case OperatorType.OPERATORTYPE_ADD:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_MUL_B_ADD_C(listEventSection, idxDest, nTotalCount, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_SUBCLASS:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_MUL_B_SUB_C(listEventSection, idxDest, nTotalCount, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_MULTIPLY:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_MUL_B_MUL_C(listEventSection, idxDest, nTotalCount, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_DIVIDE:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_MUL_B_DIV_C(listEventSection, idxDest, nTotalCount, nB, C);
                                        break;
                                    }
                                default:
                                    {
                                        return;
                                    }
                            }

                            break;
                        }
                    case OperatorType.OPERATORTYPE_DIVIDE:
                        {
                            switch (formulaInfo.OperatorC)
                            {
                                case OperatorType.OPERATORTYPE_ADD:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_DIV_B_ADD_C(listEventSection, idxDest, nTotalCount, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_SUBCLASS:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_DIV_B_SUB_C(listEventSection, idxDest, nTotalCount, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_MULTIPLY:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_DIV_B_MUL_C(listEventSection, idxDest, nTotalCount, nB, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_DIVIDE:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_DIV_B_DIV_C(listEventSection, idxDest, nTotalCount, nB, C);
                                        break;
                                    }
                                default:
                                    {
                                        return;
                                    }
                            }

                            break;
                        }
                    default:
                        {
                            return;
                        }
                }
            }

            if (nA != -1 && nB == -1 &&
                string.Equals(formulaInfo.SignalNameB, "Events", StringComparison.OrdinalIgnoreCase))
            {
                // Same as above, with Events as the second operand.
                int nTotalCount = m_ceEventSection.GetTotalCount(listEventSection);

                switch (formulaInfo.OperatorAB)
                {
                    case OperatorType.OPERATORTYPE_ADD:
                        {
                            switch (formulaInfo.OperatorC)
                            {
                                case OperatorType.OPERATORTYPE_ADD:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_ADD_E_ADD_C(listEventSection, idxDest, nA, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_SUBCLASS:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_ADD_E_SUB_C(listEventSection, idxDest, nA, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_MULTIPLY:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_ADD_E_MUL_C(listEventSection, idxDest, nA, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_DIVIDE:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_ADD_E_DIV_C(listEventSection, idxDest, nA, nTotalCount, C);
                                        break;
                                    }
                                default:
                                    {
                                        return;
                                    }
                            }

                            break;
                        }
                    case OperatorType.OPERATORTYPE_SUBCLASS:
                        {
                            switch (formulaInfo.OperatorC)
                            {
                                case OperatorType.OPERATORTYPE_ADD:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_SUB_E_ADD_C(listEventSection, idxDest, nA, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_SUBCLASS:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_SUB_E_SUB_C(listEventSection, idxDest, nA, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_MULTIPLY:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_SUB_E_MUL_C(listEventSection, idxDest, nA, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_DIVIDE:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_SUB_E_DIV_C(listEventSection, idxDest, nA, nTotalCount, C);
                                        break;
                                    }
                                default:
                                    {
                                        return;
                                    }
                            }

                            break;
                        }
                    case OperatorType.OPERATORTYPE_MULTIPLY:
                        {
                            switch (formulaInfo.OperatorC)
                            {
                                case OperatorType.OPERATORTYPE_ADD:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_MUL_E_ADD_C(listEventSection, idxDest, nA, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_SUBCLASS:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_MUL_E_SUB_C(listEventSection, idxDest, nA, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_MULTIPLY:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_MUL_E_MUL_C(listEventSection, idxDest, nA, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_DIVIDE:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_MUL_E_DIV_C(listEventSection, idxDest, nA, nTotalCount, C);
                                        break;
                                    }
                                default:
                                    {
                                        return;
                                    }
                            }

                            break;
                        }
                    case OperatorType.OPERATORTYPE_DIVIDE:
                        {
                            switch (formulaInfo.OperatorC)
                            {
                                case OperatorType.OPERATORTYPE_ADD:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_DIV_E_ADD_C(listEventSection, idxDest, nA, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_SUBCLASS:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_DIV_E_SUB_C(listEventSection, idxDest, nA, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_MULTIPLY:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_DIV_E_MUL_C(listEventSection, idxDest, nA, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_DIVIDE:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_A_DIV_E_DIV_C(listEventSection, idxDest, nA, nTotalCount, C);
                                        break;
                                    }
                                default:
                                    {
                                        return;
                                    }
                            }

                            break;
                        }
                    default:
                        {
                            return;
                        }
                }
            }

            if (nA == -1 && nB == -1 &&
                string.Equals(formulaInfo.SignalNameA, "Events", StringComparison.OrdinalIgnoreCase) &&
                string.Equals(formulaInfo.SignalNameB, "Events", StringComparison.OrdinalIgnoreCase))
            {
                // Both operands are the event count, so only that count and the constant reach the
                // engine. A formula matching none of the four shapes, such as one with a missing
                // ordinary operand, leaves the column untouched.
                int nTotalCount = m_ceEventSection.GetTotalCount(listEventSection);
                switch (formulaInfo.OperatorAB)
                {
                    case OperatorType.OPERATORTYPE_ADD:
                        {
                            switch (formulaInfo.OperatorC)
                            {
                                case OperatorType.OPERATORTYPE_ADD:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_ADD_E_ADD_C(listEventSection, idxDest, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_SUBCLASS:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_ADD_E_SUB_C(listEventSection, idxDest, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_MULTIPLY:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_ADD_E_MUL_C(listEventSection, idxDest, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_DIVIDE:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_ADD_E_DIV_C(listEventSection, idxDest, nTotalCount, C);
                                        break;
                                    }
                                default:
                                    {
                                        return;
                                    }
                            }

                            break;
                        }
                    case OperatorType.OPERATORTYPE_SUBCLASS:
                        {
                            switch (formulaInfo.OperatorC)
                            {
                                case OperatorType.OPERATORTYPE_ADD:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_SUB_E_ADD_C(listEventSection, idxDest, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_SUBCLASS:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_SUB_E_SUB_C(listEventSection, idxDest, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_MULTIPLY:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_SUB_E_MUL_C(listEventSection, idxDest, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_DIVIDE:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_SUB_E_DIV_C(listEventSection, idxDest, nTotalCount, C);
                                        break;
                                    }
                                default:
                                    {
                                        return;
                                    }
                            }

                            break;
                        }
                    case OperatorType.OPERATORTYPE_MULTIPLY:
                        {
                            switch (formulaInfo.OperatorC)
                            {
                                case OperatorType.OPERATORTYPE_ADD:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_MUL_E_ADD_C(listEventSection, idxDest, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_SUBCLASS:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_MUL_E_SUB_C(listEventSection, idxDest, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_MULTIPLY:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_MUL_E_MUL_C(listEventSection, idxDest, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_DIVIDE:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_MUL_E_DIV_C(listEventSection, idxDest, nTotalCount, C);
                                        break;
                                    }
                                default:
                                    {
                                        return;
                                    }
                            }

                            break;
                        }
                    case OperatorType.OPERATORTYPE_DIVIDE:
                        {
                            switch (formulaInfo.OperatorC)
                            {
                                case OperatorType.OPERATORTYPE_ADD:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_DIV_E_ADD_C(listEventSection, idxDest, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_SUBCLASS:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_DIV_E_SUB_C(listEventSection, idxDest, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_MULTIPLY:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_DIV_E_MUL_C(listEventSection, idxDest, nTotalCount, C);
                                        break;
                                    }
                                case OperatorType.OPERATORTYPE_DIVIDE:
                                    {
                                        m_ceCustomSignal.CalcSignalValue_E_DIV_E_DIV_C(listEventSection, idxDest, nTotalCount, C);
                                        break;
                                    }
                                default:
                                    {
                                        return;
                                    }
                            }

                            break;
                        }
                    default:
                        {
                            return;
                        }
                }
            }
        }

        // 检查当前Tube存在的自定义信号是否为有效信号
        public List<CustomSignalInfo> CheckVaildCustomSignal(List<CustomSignalInfo> listCustomSignal)
        {
            // Keeps, in their original order, the definitions whose two operands both resolve in
            // this tube or are the literal Width. Lookups include the current custom signals, so a
            // formula may refer to another custom signal.
            List<CustomSignalInfo> listValidSignal = new List<CustomSignalInfo>();

            FormulaInfo formulaInfo = new FormulaInfo();
            foreach (CustomSignalInfo info in listCustomSignal)
            {
                formulaInfo.ConvertFromString(info.Formula);

                if (FindSignalIndex(formulaInfo.SignalNameA) != -1 || string.Equals(formulaInfo.SignalNameA, "Width", StringComparison.OrdinalIgnoreCase))
                {                 
                    if (FindSignalIndex(formulaInfo.SignalNameB) != -1 || string.Equals(formulaInfo.SignalNameB, "Width", StringComparison.OrdinalIgnoreCase))
                    {
                        listValidSignal.Add(info);
                    }
                }
            }

            return listValidSignal;
        }

        /// <summary>
        /// 检查当前Tube存在的自定义信号是否为有效信号
        /// </summary>
        /// <param name="tubeInfo">需要判断的tubeInfo</param>
        /// <param name="listCustomSignal">需要判断的CustomSignalInfo列表</param>
        /// <returns></returns>
        public List<CustomSignalInfo> CheckVaildCustomSignal(TubeInfo tubeInfo, List<CustomSignalInfo> listCustomSignal)
        {
            // Same check against another TubeInfo, used by the selective export on its copy.
            List<CustomSignalInfo> listValidSignal = new List<CustomSignalInfo>();

            FormulaInfo formulaInfo = new FormulaInfo();
            foreach (CustomSignalInfo customSignalInfo in listCustomSignal)
            {
                formulaInfo.ConvertFromString(customSignalInfo.Formula);

                if (FindSignalIndex(tubeInfo, formulaInfo.SignalNameA) != -1 || string.Equals(formulaInfo.SignalNameA, "Width", StringComparison.OrdinalIgnoreCase))
                {
                    if (FindSignalIndex(tubeInfo, formulaInfo.SignalNameB) != -1 || string.Equals(formulaInfo.SignalNameB, "Width", StringComparison.OrdinalIgnoreCase))
                    {
                        listValidSignal.Add(customSignalInfo);
                    }
                }
            }

            return listValidSignal;
        }

        public List<string> CheckCustomSignalUse(List<string> listRemoveName)
        {
            // Lists the channels about to be removed that some custom formula refers to, each at
            // most once. Operands are looked up among regular signals only. An unknown operand
            // gives a default SignalInfo, whose channel name is its default value.
            List<string> listUsedChannel = new List<string>();

            FormulaInfo formulaInfo = new FormulaInfo();
            foreach (string strChannelName in listRemoveName)
            {
                foreach (CustomSignalInfo customSignalInfo in TubeInfo.ListCustomSignal)
                {
                    formulaInfo.ConvertFromString(customSignalInfo.Formula);
                    SignalInfo signalInfoA = FindSignalInfo(formulaInfo.SignalNameA);
                    SignalInfo signalInfoB = FindSignalInfo(formulaInfo.SignalNameB);

                    if (string.Equals(signalInfoA.ChannelName, strChannelName, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(signalInfoB.ChannelName, strChannelName, StringComparison.OrdinalIgnoreCase))
                    {
                        listUsedChannel.Add(strChannelName);
                        break;
                    }
                }
            }

            return listUsedChannel;
        }

        public List<string> GetLackSignal(List<CustomSignalInfo> listCustomSignal)
        {
            // Collects operand names missing from this tube, skipping Width and repeats. Example:
            // two formulas using the same absent operand list that name once. The repeat check
            // compares exactly, so names differing only in case are both listed.
            List<string> listLackSignalName = new List<string>();

            FormulaInfo formulaInfo = new FormulaInfo();
            foreach (CustomSignalInfo info in listCustomSignal)
            {
                formulaInfo.ConvertFromString(info.Formula);

                string signalA = formulaInfo.SignalNameA;
                if (FindSignalIndex(TubeInfo, signalA) == -1 && !(string.Equals(signalA, "Width", StringComparison.OrdinalIgnoreCase)) && !listLackSignalName.Contains(signalA))
                {
                    listLackSignalName.Add(signalA);
                }

                string signalB = formulaInfo.SignalNameB;
                if (FindSignalIndex(TubeInfo, signalB) == -1 && !(string.Equals(signalB, "Width", StringComparison.OrdinalIgnoreCase)) && !listLackSignalName.Contains(signalB))
                {
                    listLackSignalName.Add(signalB);
                }
            }

            return listLackSignalName;
        }

        public bool SetCustomSignal(List<CustomSignalInfo> listCustomSignal)
        {
            // All-or-nothing: if any definition fails validation, it returns false with nothing
            // changed. Otherwise the lists are compared by position: differing entries are
            // modified, extra current entries are deleted and extra new entries are added.
            CTG_MessageNotify.Msg_Tube_CustomSignalChange_Parameter changeInfo = new CTG_MessageNotify.Msg_Tube_CustomSignalChange_Parameter();

            List<CustomSignalInfo> listValidCustomSignalInfo = CheckVaildCustomSignal(listCustomSignal);
            if (listValidCustomSignalInfo.Count == listCustomSignal.Count)
            {
                bool isCustomSignalChanged = false;

                // Only the positions present in both lists are compared. Example: current [R1, R2,
                // R3] and new [R1, X] change R2 to X at position 1, then delete R3.
                int validCount = listValidCustomSignalInfo.Count;
                int preCount = TubeInfo.ListCustomSignal.Count;
                int minCount = Math.Min(validCount, preCount);
                for (int i = 0; i < minCount; i++)
                {
                    CustomSignalInfo customSignalInfo = listValidCustomSignalInfo[i];
                    CustomSignalInfo customSignalInfoCur = TubeInfo.ListCustomSignal[i];

                    if (!customSignalInfo.IsEqual(customSignalInfoCur))
                    {
                        changeInfo.ModifyCustomSignalNameList.Add(customSignalInfoCur.SignalName, customSignalInfo.SignalName);

                        isCustomSignalChanged = true;

                        ModifyCustomSignalInfo(customSignalInfoCur.SignalName, customSignalInfo.SignalName, customSignalInfo.Formula);
                    }
                }

                if (validCount != preCount)
                {
                    if (minCount < preCount)
                    {
                        // Deletes from the end backwards so the earlier indices stay valid during
                        // removal.
                        for (int i = preCount - 1; i >= minCount; i--)
                        {
                            CustomSignalInfo customSignalInfo = TubeInfo.ListCustomSignal[i];

                            changeInfo.DeletedCustomSignalNameList.Add(customSignalInfo.SignalName);

                            DeleteCustomSignalInfo(customSignalInfo.SignalName);
                            isCustomSignalChanged = true;
                        }
                    }
                    else
                    {
                        for (int i = minCount; i < validCount; i++)
                        {
                            CustomSignalInfo customSignalInfo = listValidCustomSignalInfo[i];

                            AddCustomSignalInfo(customSignalInfo.SignalName, customSignalInfo.Formula);
                            changeInfo.AddedCustomSignalNameList.Add(customSignalInfo.SignalName);

                            isCustomSignalChanged = true;
                        }
                    }
                }

                // One rebuild and one notification cover the whole batch, carrying the added,
                // modified and deleted names.
                if (isCustomSignalChanged)
                {
                    ComposeListSignal();
                    Notify((int)CollectMessage.COLLECT_CUSTOMSIGNALCHANGE_MRI, changeInfo);
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        public float DurationTimeS_History
        {
            get
            {
                // Example: history durations of 30 and 45 give 75 seconds.
                double durationTime_history = 0;
                foreach (AppendInfo info in TubeInfo.ListAppendHistory)
                {
                    durationTime_history += info.DurationTime;
                }

                return (float)durationTime_history;
            }
        }

        public float DurationTimeS_Total
        {
            get
            {
                // The current duration plus the history: 20 now, with history 30 and 45, gives 95.
                double durationTime_total = TubeInfo.DurationTimeS;
                foreach (AppendInfo info in TubeInfo.ListAppendHistory)
                {
                    durationTime_total += info.DurationTime;
                }

                return (float)durationTime_total;
            }
        }

        public float DurationTimeS
        {

            get
            {
                return TubeInfo.DurationTimeS;
            }

            set
            {
                TubeInfo.DurationTimeS = value;
            }
        }

        public void UpdateCompensationInfoByChannelGains(CompensationInfo info_H, CompensationInfo info_A)
        {
            // Only fluorescence channels are pushed into the two infos.
            List<CytometerChannel> list = TubeInfo.CytometerInfo.ListChannels;
            foreach (CytometerChannel channel in list)
            {
                if (channel.IsFluorescence())
                {
                    UpdateCompensationInfoByChannelGain(info_H, channel);
                    UpdateCompensationInfoByChannelGain(info_A, channel);
                }
            }
        }

        private void UpdateCompensationInfoByChannelGain(CompensationInfo info, CytometerChannel channel)
        {
            // A null info is skipped. The gain is set only when the info has the channel and its
            // stored gain differs.
            if (info == null)
            {
                return;
            }

            int ichannel = info.FindChannelIdx(channel.Channel.ChannelName);
            if(ichannel!= -1 && channel.Gain != info.ArrayGain[ichannel])
            {
                info.SetGainAndUpdateCompensation(channel.Channel.ChannelName, channel.Gain);
            }
        }

        public TubeInfo CloneTubeInfo(bool copyData)
        {
            // Copies under m_ObjSync so an append cannot interleave. Total is set to the cloned
            // event count, and UID and Location are copied explicitly.
            TubeInfo tubeInfo = new TubeInfo();
            lock (m_ObjSync)
            {
                tubeInfo.Copy(m_TubeInfo, copyData);
                tubeInfo.Total = tubeInfo.EventCount;
                tubeInfo.UID = m_TubeInfo.UID;
                tubeInfo.Location = m_TubeInfo.Location;
            }

            return tubeInfo;
        }

        public void AddUseCompensationAuditTrailLog(bool preUseCompensation)
        {
            // Called after the change with the previous value; an unchanged value writes nothing.
            if (preUseCompensation == UseCompensation)
            {
                return;
            }

            AuditTrailInfo.IAuditTrailLog editUseCompensation = AuditTrailInfo.CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(AuditTrailInfo.EnumOperateID.CompensationUse);
            editUseCompensation.Index.Add(this.UID);

            AuditTrailInfo.RecordInfo.RecordKeySingleString key = editUseCompensation.RecordKey as AuditTrailInfo.RecordInfo.RecordKeySingleString;
            if (key != null)
            {
                key.Key = Name;
            }

            AuditTrailInfo.RecordInfo.RecordValueSingleValue<bool> oldValue = editUseCompensation.OldValue as AuditTrailInfo.RecordInfo.RecordValueSingleValue<bool>;
            if (oldValue != null)
            {
                oldValue.Value = preUseCompensation;
            }

            AuditTrailInfo.RecordInfo.RecordValueSingleValue<bool> newValue = editUseCompensation.NewValue as AuditTrailInfo.RecordInfo.RecordValueSingleValue<bool>;
            if (newValue != null)
            {
                newValue.Value = UseCompensation;
            }

            AuditTrailInfo.CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLog(editUseCompensation);
        }

        public void AddCompensationAuditTrailLog(CompensationInfo preCompensation, bool modifyHeight)
        {
            // Aligns the previous info to the current channel list so cells can be compared by
            // index, then logs every matrix cell that differs; 3 channels compare 9 cells. Row i
            // is the Y channel and column j the X channel.
            CompensationInfo compensationInfo = TidyCompensationInfByNewChannelList(preCompensation, modifyHeight);

            List<AuditTrailInfo.IAuditTrailLog> listAuditLog = new List<AuditTrailInfo.IAuditTrailLog>();

            int nCount = compensationInfo.ArrayChannelName.Length;
            for (int i = 0; i < nCount; i++)
            {
                string strY = compensationInfo.ArrayChannelName[i];
                for (int j = 0; j < nCount; j++)
                {
                    string strX = compensationInfo.ArrayChannelName[j];
                    float preValue = compensationInfo.CompensationMatrix[i, j];
                  
                    float curValue;
                    if (modifyHeight)
                    {
                        curValue = CompensationInfoHeight.CompensationMatrix[i, j];
                    }
                    else
                    {
                        curValue = CompensationInfoArea.CompensationMatrix[i, j];
                    }

                    // Any nonzero difference is logged. A NaN on either side makes the comparison
                    // false, so it is not logged.
                    if (Math.Abs(preValue - curValue) > 0)
                    {
                        AuditTrailInfo.IAuditTrailLog editCompensation;
                        if (modifyHeight)
                        {
                            editCompensation = AuditTrailInfo.CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(AuditTrailInfo.EnumOperateID.CompensationHModify);
                        }
                        else
                        {
                            editCompensation = AuditTrailInfo.CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(AuditTrailInfo.EnumOperateID.CompensationAModify);
                        }

                        editCompensation.Index.Add(this.UID);

                        string strChannelX = string.Empty;
                        // The cytometer channel ID text is preferred in the index; a channel the
                        // cytometer does not know falls back to its matrix name.
                        CytometerChannel channelX = TubeInfo.CytometerInfo.FindChannel(strX);
                        if (channelX != null)
                        {
                            strChannelX = channelX.Channel.ChannelID.ToString();
                        }
                        else
                        {
                            strChannelX = strX;
                        }

                        editCompensation.Index.Add(strChannelX);

                        string strChannelY = string.Empty;
                        CytometerChannel channelY = TubeInfo.CytometerInfo.FindChannel(strY);
                        if (channelY != null)
                        {
                            strChannelY = channelY.Channel.ChannelID.ToString();
                        }
                        else
                        {
                            strChannelY = strY;
                        }

                        editCompensation.Index.Add(strChannelY);

                        AuditTrailInfo.RecordInfo.RecordKeyCompensation compIndex = editCompensation.RecordKey as AuditTrailInfo.RecordInfo.RecordKeyCompensation;
                        if (compIndex != null)
                        {
                            compIndex.TubeName = Name;
                            compIndex.XChannelName = strX;
                            compIndex.YChannelName = strY;
                        }

                        AuditTrailInfo.RecordInfo.RecordValueSingleValue<float> oldValue = editCompensation.OldValue as AuditTrailInfo.RecordInfo.RecordValueSingleValue<float>;
                        if (oldValue != null)
                        {
                            oldValue.Value = preValue;
                        }
                        AuditTrailInfo.RecordInfo.RecordValueSingleValue<float> newValue = editCompensation.NewValue as AuditTrailInfo.RecordInfo.RecordValueSingleValue<float>;
                        if (newValue != null)
                        {
                            newValue.Value = curValue;
                        }

                        listAuditLog.Add(editCompensation);
                    }
                }
            }

            // All changed cells are written in one batch.
            if (listAuditLog.Count > 0)
            {
                AuditTrailInfo.CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLogs(listAuditLog);
            }
        }

        public void AddAHSyncAuditTrailLog(bool preAHSync)
        {
            // Same pattern as the compensation-use log, applied to the area/height sync flag.
            if (preAHSync == AHCompSync)
            {
                return;
            }
            AuditTrailInfo.IAuditTrailLog syncCompensation = AuditTrailInfo.CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(AuditTrailInfo.EnumOperateID.CompensationSyncAH);
            syncCompensation.Index.Add(this.UID);

            AuditTrailInfo.RecordInfo.RecordKeySingleString key = syncCompensation.RecordKey as AuditTrailInfo.RecordInfo.RecordKeySingleString;
            if (key != null)
            {
                key.Key = Name;
            }

            AuditTrailInfo.RecordInfo.RecordValueSingleValue<bool> oldValue = syncCompensation.OldValue as AuditTrailInfo.RecordInfo.RecordValueSingleValue<bool>;
            if (oldValue != null)
            {
                oldValue.Value = preAHSync;
            }

            AuditTrailInfo.RecordInfo.RecordValueSingleValue<bool> newValue = syncCompensation.NewValue as AuditTrailInfo.RecordInfo.RecordValueSingleValue<bool>;
            if (newValue != null)
            {
                newValue.Value = AHCompSync;
            }

            AuditTrailInfo.CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLog(syncCompensation);
        }

        public void AddAutofluorenscenceAuditTrailLog(CompensationInfo preCompensation, bool modifyHeight)
        {
            List<AuditTrailInfo.IAuditTrailLog> listAuditLog = new List<AuditTrailInfo.IAuditTrailLog>();

            // Logs each channel whose autofluorescence ratio differs from the aligned previous
            // info, using the channel ID as index when it is known.
            CompensationInfo compensationInfo = TidyCompensationInfByNewChannelList(preCompensation, modifyHeight);
            for (int i = 0; i < compensationInfo.ArrayChannelName.Length; i++)
            {
                string strChannelName = compensationInfo.ArrayChannelName[i];

                float preValue = compensationInfo.FindAutoFluoRadio(strChannelName);

                float curValue = 0;
                if (modifyHeight)
                {
                    curValue = CompensationInfoHeight.FindAutoFluoRadio(strChannelName);
                }
                else
                {
                    curValue = CompensationInfoArea.FindAutoFluoRadio(strChannelName);
                }

                if (Math.Abs(preValue - curValue) > 0)
                {
                    AuditTrailInfo.IAuditTrailLog editAutofluorescence;
                    if (modifyHeight)
                    {
                        editAutofluorescence = AuditTrailInfo.CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(AuditTrailInfo.EnumOperateID.CompensationHAutoFluModify);
                    }
                    else
                    {
                        editAutofluorescence = AuditTrailInfo.CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(AuditTrailInfo.EnumOperateID.CompensationAAutoFluModify);
                    }

                    editAutofluorescence.Index.Add(this.UID);

                    string strChannelIndex = strChannelName;
                    CytometerChannel channel = TubeInfo.CytometerInfo.FindChannel(strChannelName);
                    if (channel != null)
                    {
                        strChannelIndex = channel.Channel.ChannelID.ToString();
                    }

                    editAutofluorescence.Index.Add(strChannelIndex);

                    AuditTrailInfo.RecordInfo.RecordKeyDoubleString key = editAutofluorescence.RecordKey as AuditTrailInfo.RecordInfo.RecordKeyDoubleString;
                    if (key != null)
                    {
                        key.Key1 = Name;
                        key.Key2 = strChannelName;
                    }

                    AuditTrailInfo.RecordInfo.RecordValueSingleValue<float> oldValue = editAutofluorescence.OldValue as AuditTrailInfo.RecordInfo.RecordValueSingleValue<float>;
                    if (oldValue != null)
                    {
                        oldValue.Value = preValue;
                    }
                    AuditTrailInfo.RecordInfo.RecordValueSingleValue<float> newValue = editAutofluorescence.NewValue as AuditTrailInfo.RecordInfo.RecordValueSingleValue<float>;
                    if (newValue != null)
                    {
                        newValue.Value = curValue;
                    }

                    listAuditLog.Add(editAutofluorescence);
                }
            }

            if(listAuditLog.Count > 0)
            {
                AuditTrailInfo.CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLogs(listAuditLog);
            }
        }

        private CompensationInfo TidyCompensationInfByNewChannelList(CompensationInfo preCompensation, bool modifyHeight)
        {
            // Builds an info for the current fluorescence channels of the chosen type and copies
            // matching values from the previous info, so both share the same layout.
            ChannelSignalType signalType = ChannelSignalType.CHANNELSIGNALTYPE_HEIGHT;
            if (!modifyHeight)
            {
                signalType = ChannelSignalType.CHANNELSIGNALTYPE_AREA;
            }

            List<string> list = new List<string>();
            foreach (SignalInfo info in TubeInfo.ListSignal)
            {
                if (info.IsFluorescenceChannel() && info.ChannelSignalType == signalType)
                {
                    list.Add(info.ChannelName);
                }
            }

            CompensationInfo compensationInfo = new CompensationInfo(list);
            compensationInfo.Copy_Exist(preCompensation);

            return compensationInfo;
        }

        public ITube TubeSource
        {
            get;
            set;
        }

        public bool IsReacquired
        {
            get;
            set;
        }

        public void ClearRelation()
        {
            // Clears the relation data kept on the summary.
            m_TubeSummaryInfo.ClearRealtion();
        }

        public void RepareSignals()
        {
            // Rebuilds the cytometer signal list, adopts it, recomposes and refits compensation,
            // in that order.
            TubeInfo.CytometerInfo.UpdateListSignal(false);

            TubeInfo.ListSignal = TubeInfo.CytometerInfo.ListSignal;
            ComposeListSignal();

            CheckCompensationInfo();            
        }
        #endregion

        private SignalInfo FindSignalInfo(string signalName)
        {
            // Searches regular signals only, by label-free name and ignoring case. No match
            // returns a new default SignalInfo rather than null.
            List<SignalInfo> listSignalInfo = m_TubeInfo.ListSignal;
            int count = listSignalInfo.Count;

            for (int i = 0; i < count; i++)
            {
                SignalInfo signalInfo = listSignalInfo[i];
                if (string.Equals(signalInfo.SignalNameWithoutLable, signalName, StringComparison.OrdinalIgnoreCase))
                {
                    return signalInfo;
                }
            }

            return new SignalInfo();
        }

        /// <summary>
        /// Static log4net logger named after this class, used by the load and import methods to
        /// record failures.
        /// </summary>
        private static ILog m_log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
