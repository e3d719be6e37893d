/*
 * Text and event data of one sample tube (TubeInfo), its light-weight summary read from the tube
 * list (TubeSummaryInfo), the audit state of a tube (AuditInfo), the acquisition history of an
 * appended tube (AppendInfo) and the tube set of a worksheet item (SetTubeInfo).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using CMN_Patterns.TimeStamp;
using Compute;
using CTG_Cytometer_RDC;
using CTG_Signal_RDC;

namespace CTG_Tube_RDC
{
    /// <summary>
    /// Deep copy of serializable objects through BinaryFormatter.
    /// </summary>
    internal static class TubeCloneHelper
    {
        public static T DeepClone<T>(T source) where T : class
        {
            if (source == null)
            {
                return null;
            }

            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, source);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }

    /// <summary>
    /// Full description of a tube: identity, descriptive text, acquisition counters, signals,
    /// cytometer settings, compensation, stopping rules and the event data.
    /// </summary>
    [Serializable]
    public class TubeInfo
    {
        private TimeStamp m_TimeStamp = new TimeStamp();

        public TubeInfo()
        {
            UID = Guid.NewGuid().ToString();
            Name = string.Empty;
            Experiment = string.Empty;
            Project = string.Empty;
            Operator = string.Empty;
            Institution = string.Empty;
            DataFile = string.Empty;
            Cytometer = string.Empty;
            SampleNo = string.Empty;
            SampleSource = string.Empty;
            System = string.Empty;
            Cells = string.Empty;
            Trigger = string.Empty;
            Comment = string.Empty;
            Gating = string.Empty;
            Remarks = string.Empty;
            Location = string.Empty;
            PlateID = string.Empty;
            CriteriaGateName = string.Empty;
            CriteriaGateNameUID = string.Empty;
            BeginTime = DateTime.MinValue;
            EndTime = DateTime.MinValue;
            Date = DateTime.MinValue;
            IsFollow = true;
            ListSignal = new List<SignalInfo>();
            ListCustomSignal = new List<CustomSignalInfo>();
            ListAppendHistory = new List<AppendInfo>();
            ListEventSection = new VListEventSection();
            CytometerInfo = new CytometerInfo();
            CompensationInfoHeight = new CompensationInfo(new List<string>());
            CompensationInfoArea = new CompensationInfo(new List<string>());
        }

        // identity and descriptive text
        public string UID { get; set; }
        public string Name { get; set; }
        public string Experiment { get; set; }
        public string Project { get; set; }
        public string Operator { get; set; }
        public string Institution { get; set; }
        public string DataFile { get; set; }
        public string Cytometer { get; set; }
        public string SampleNo { get; set; }
        public string SampleSource { get; set; }
        public string System { get; set; }
        public string Cells { get; set; }
        public string Trigger { get; set; }
        public string Comment { get; set; }
        public int Gate { get; set; }
        public string Gating { get; set; }
        public string Remarks { get; set; }
        public string Location { get; set; }
        public string PlateID { get; set; }
        public int Parameters { get; set; }

        // acquisition
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime Date { get; set; }
        public float DurationTimeS { get; set; }
        public long Total { get; set; }
        public long Lost { get; set; }
        public long Abort { get; set; }
        public float Volume { get; set; }
        public float Concentration { get; set; }
        public bool IsFCSImport { get; set; }
        public bool IsRecord { get; set; }
        public List<AppendInfo> ListAppendHistory { get; set; }

        // stopping rules
        public int RecordCriteriaEventCount { get; set; }
        public bool UseRecordCriteriaEventCount { get; set; }
        public string CriteriaGateName { get; set; }
        public string CriteriaGateNameUID { get; set; }
        public int RecordCriteriaTime_Second { get; set; }
        public bool UseRecordCriteriaTime { get; set; }

        // signals, cytometer and compensation
        public List<SignalInfo> ListSignal { get; set; }
        public List<CustomSignalInfo> ListCustomSignal { get; set; }
        public CytometerInfo CytometerInfo { get; set; }
        public bool UseCompensation { get; set; }
        public bool AHCompSync { get; set; }
        /// <summary>Gain changes of this tube are carried into its compensation matrices.</summary>
        public bool IsFollow { get; set; }
        public CompensationInfo CompensationInfoHeight { get; set; }
        public CompensationInfo CompensationInfoArea { get; set; }

        // event data
        public VListEventSection ListEventSection { get; set; }

        public TimeStamp TimeStamp
        {
            get
            {
                return m_TimeStamp;
            }
        }

        /// <summary>
        /// Number of events held in ListEventSection.
        /// </summary>
        public long EventCount
        {
            get
            {
                long count = 0;
                if (ListEventSection != null)
                {
                    for (int i = 0; i < ListEventSection.Count; i++)
                    {
                        EventSection section = ListEventSection[i];
                        if (section != null)
                        {
                            count += (long)section.Count;
                        }
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Number of events ListEventSection can hold without new sections.
        /// </summary>
        public long Capacity
        {
            get
            {
                long capacity = 0;
                if (ListEventSection != null)
                {
                    for (int i = 0; i < ListEventSection.Count; i++)
                    {
                        EventSection section = ListEventSection[i];
                        if (section != null)
                        {
                            capacity += (long)section.Capacity;
                        }
                    }
                }
                return capacity;
            }
        }

        /// <summary>
        /// Concentration = events / volume (0 without volume). Uses the loaded events, or Total
        /// when no events are loaded.
        /// </summary>
        public void CalcConcentration()
        {
            long count = EventCount;
            if (count == 0)
            {
                count = Total;
            }

            Concentration = Volume > 0 ? (float)(count / (double)Volume) : 0;
            m_TimeStamp.Modify();
        }

        /// <summary>
        /// Copies the descriptive attributes, signals, custom signals, cytometer settings and
        /// compensation switches (deep copies). Not copied: UID, Location, counters, times,
        /// stopping rules, compensation matrices and event data.
        /// </summary>
        public void CopyAttribute(TubeInfo source)
        {
            if (source == null)
            {
                return;
            }

            Name = source.Name;
            Experiment = source.Experiment;
            Project = source.Project;
            Operator = source.Operator;
            Institution = source.Institution;
            DataFile = source.DataFile;
            Cytometer = source.Cytometer;
            SampleNo = source.SampleNo;
            SampleSource = source.SampleSource;
            System = source.System;
            Cells = source.Cells;
            Trigger = source.Trigger;
            Comment = source.Comment;
            Gate = source.Gate;
            Gating = source.Gating;
            Remarks = source.Remarks;
            PlateID = source.PlateID;
            Parameters = source.Parameters;
            IsFCSImport = source.IsFCSImport;
            IsRecord = source.IsRecord;
            UseCompensation = source.UseCompensation;
            AHCompSync = source.AHCompSync;
            IsFollow = source.IsFollow;

            ListSignal = source.ListSignal == null ? new List<SignalInfo>() : TubeCloneHelper.DeepClone(source.ListSignal);
            ListCustomSignal = source.ListCustomSignal == null ? new List<CustomSignalInfo>() : TubeCloneHelper.DeepClone(source.ListCustomSignal);
            CytometerInfo = TubeCloneHelper.DeepClone(source.CytometerInfo);

            m_TimeStamp.Modify();
        }

        /// <summary>
        /// Deep copy of a tube for a new tube: attributes, stopping rules and compensation, and
        /// with copyData also the counters, times, append history and event data (the copy is
        /// then an empty, unrecorded tube without it). UID and Location are kept.
        /// </summary>
        public void Copy(TubeInfo source, bool copyData)
        {
            if (source == null)
            {
                return;
            }

            CopyAttribute(source);

            RecordCriteriaEventCount = source.RecordCriteriaEventCount;
            UseRecordCriteriaEventCount = source.UseRecordCriteriaEventCount;
            CriteriaGateName = source.CriteriaGateName;
            CriteriaGateNameUID = source.CriteriaGateNameUID;
            RecordCriteriaTime_Second = source.RecordCriteriaTime_Second;
            UseRecordCriteriaTime = source.UseRecordCriteriaTime;

            CompensationInfoHeight = source.CompensationInfoHeight == null ? null : new CompensationInfo(source.CompensationInfoHeight);
            CompensationInfoArea = source.CompensationInfoArea == null ? null : new CompensationInfo(source.CompensationInfoArea);

            ListAppendHistory = new List<AppendInfo>();
            if (copyData)
            {
                BeginTime = source.BeginTime;
                EndTime = source.EndTime;
                Date = source.Date;
                DurationTimeS = source.DurationTimeS;
                Total = source.Total;
                Lost = source.Lost;
                Abort = source.Abort;
                Volume = source.Volume;
                Concentration = source.Concentration;
                if (source.ListAppendHistory != null)
                {
                    ListAppendHistory.AddRange(source.ListAppendHistory);
                }
                ListEventSection = source.ListEventSection == null ? new VListEventSection() : TubeCloneHelper.DeepClone(source.ListEventSection);
            }
            else
            {
                BeginTime = DateTime.MinValue;
                EndTime = DateTime.MinValue;
                Date = DateTime.MinValue;
                DurationTimeS = 0;
                Total = 0;
                Lost = 0;
                Abort = 0;
                Volume = 0;
                Concentration = 0;
                IsRecord = false;
                IsFCSImport = false;
                ListEventSection = new VListEventSection();
            }

            m_TimeStamp.Modify();
        }
    }

    /// <summary>
    /// What the tube list shows of a tube whose text is not loaded.
    /// </summary>
    [Serializable]
    public class TubeSummaryInfo
    {
        public TubeSummaryInfo()
        {
            UID = string.Empty;
            Name = string.Empty;
            SampleNO = string.Empty;
            FileName = string.Empty;
            DateTime = DateTime.MinValue;
            ParameterRelation = string.Empty;
            AuditInfo = new AuditInfo();
        }

        public string UID { get; set; }
        public string Name { get; set; }
        public string SampleNO { get; set; }
        public string FileName { get; set; }
        public DateTime DateTime { get; set; }
        public long EventCount { get; set; }
        public float Volume { get; set; }
        public bool IsEmptyEvent { get; set; }
        public bool IsFCSImport { get; set; }
        public bool IsRecord { get; set; }
        /// <summary>Serialized parameter relation of the tube; empty when it has none.</summary>
        public string ParameterRelation { get; set; }
        public long ParameterTimeStamp { get; set; }
        public AuditInfo AuditInfo { get; private set; }

        /// <summary>
        /// Copies everything but the identity of the tube (UID and FileName); AuditInfo is
        /// copied deeply.
        /// </summary>
        public void Copy(TubeSummaryInfo source)
        {
            if (source == null)
            {
                return;
            }

            Name = source.Name;
            SampleNO = source.SampleNO;
            DateTime = source.DateTime;
            EventCount = source.EventCount;
            Volume = source.Volume;
            IsEmptyEvent = source.IsEmptyEvent;
            IsFCSImport = source.IsFCSImport;
            IsRecord = source.IsRecord;
            ParameterRelation = source.ParameterRelation;
            ParameterTimeStamp = source.ParameterTimeStamp;

            AuditInfo = new AuditInfo();
            if (source.AuditInfo != null)
            {
                AuditInfo.CopyAnalysisInfo(source.AuditInfo);
                AuditInfo.CopyReviewInfo(source.AuditInfo);
            }
        }

        /// <summary>
        /// Removes the parameter relation of the tube.
        /// </summary>
        public void ClearRealtion()
        {
            ParameterRelation = string.Empty;
            ParameterTimeStamp = 0;
        }
    }

    /// <summary>
    /// Who analysed and who reviewed a tube, and when. Times are stored as text
    /// "yyyy-MM-dd HH:mm:ss"; empty when not set.
    /// </summary>
    [Serializable]
    public class AuditInfo
    {
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        public AuditInfo()
        {
            ClearAnalysisInfo();
            ClearReviewInfo();
        }

        public string Analyser { get; private set; }
        public string AnalysisTime { get; private set; }
        public string Reviewer { get; private set; }
        public string ReviewTime { get; private set; }
        public string ReviewComment { get; private set; }

        public void SetAnalysisInfo(string analyser, DateTime analysisTime)
        {
            Analyser = analyser ?? string.Empty;
            AnalysisTime = analysisTime.ToString(TimeFormat, global::System.Globalization.CultureInfo.InvariantCulture);
        }

        public void ClearAnalysisInfo()
        {
            Analyser = string.Empty;
            AnalysisTime = string.Empty;
        }

        public void CopyAnalysisInfo(AuditInfo source)
        {
            if (source == null)
            {
                ClearAnalysisInfo();
                return;
            }

            Analyser = source.Analyser;
            AnalysisTime = source.AnalysisTime;
        }

        public void SetReviewInfo(string reviewer, string comment, DateTime reviewTime)
        {
            Reviewer = reviewer ?? string.Empty;
            ReviewComment = comment ?? string.Empty;
            ReviewTime = reviewTime.ToString(TimeFormat, global::System.Globalization.CultureInfo.InvariantCulture);
        }

        public void ClearReviewInfo()
        {
            Reviewer = string.Empty;
            ReviewTime = string.Empty;
            ReviewComment = string.Empty;
        }

        public void CopyReviewInfo(AuditInfo source)
        {
            if (source == null)
            {
                ClearReviewInfo();
                return;
            }

            Reviewer = source.Reviewer;
            ReviewTime = source.ReviewTime;
            ReviewComment = source.ReviewComment;
        }
    }

    /// <summary>
    /// One earlier acquisition of an appended tube: when it began and how long it ran (seconds).
    /// </summary>
    [Serializable]
    public class AppendInfo
    {
        private DateTime m_BeginTime;
        private float m_DurationTime;

        public AppendInfo(DateTime beginTime, float durationTime)
        {
            m_BeginTime = beginTime;
            m_DurationTime = durationTime;
        }

        public float DurationTime
        {
            get
            {
                return m_DurationTime;
            }
        }
    }

    public enum SetTubeType
    {
        AllFollowTubes,
        AllPrepareTubes,
        SpecifyTubes
    }

    /// <summary>
    /// Tubes of a worksheet item: the listed tubes, or the tubes before / after them.
    /// </summary>
    [Serializable]
    public class SetTubeInfo
    {
        public SetTubeInfo()
        {
            Type = SetTubeType.SpecifyTubes;
            SetTubeObjectID = new List<UInt32>();
        }

        public SetTubeType Type { get; set; }
        public List<UInt32> SetTubeObjectID { get; set; }
    }
}
