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
        #region "private variable"

        private TimeStamp m_TimeStamp = new TimeStamp();

        #endregion

        #region "contruction and destruction"

        /// <summary>
        /// A tube with a new UID, empty texts, no signals, events or compensation channels.
        /// </summary>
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

        #endregion

        #region "identity and descriptive text"

        /// <summary>
        /// Unique id of the tube.
        /// </summary>
        public string UID { get; set; }
        /// <summary>
        /// Tube name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Experiment name.
        /// </summary>
        public string Experiment { get; set; }
        /// <summary>
        /// Project name.
        /// </summary>
        public string Project { get; set; }
        /// <summary>
        /// Operator who made the tube.
        /// </summary>
        public string Operator { get; set; }
        /// <summary>
        /// Institution.
        /// </summary>
        public string Institution { get; set; }
        /// <summary>
        /// Name of the tube's data file.
        /// </summary>
        public string DataFile { get; set; }
        /// <summary>
        /// Name of the cytometer.
        /// </summary>
        public string Cytometer { get; set; }
        /// <summary>
        /// Sample number.
        /// </summary>
        public string SampleNo { get; set; }
        /// <summary>
        /// Source or type of the sample.
        /// </summary>
        public string SampleSource { get; set; }
        /// <summary>
        /// Name of the system.
        /// </summary>
        public string System { get; set; }
        /// <summary>
        /// Cells or comment text of the sample.
        /// </summary>
        public string Cells { get; set; }
        /// <summary>
        /// Trigger description.
        /// </summary>
        public string Trigger { get; set; }
        /// <summary>
        /// Comment text.
        /// </summary>
        public string Comment { get; set; }
        /// <summary>
        /// Number of gates.
        /// </summary>
        public int Gate { get; set; }
        /// <summary>
        /// Gating description.
        /// </summary>
        public string Gating { get; set; }
        /// <summary>
        /// Remarks text.
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// Where the sample is kept.
        /// </summary>
        public string Location { get; set; }
        /// <summary>
        /// Bar code of the 96-well plate.
        /// </summary>
        public string PlateID { get; set; }
        /// <summary>
        /// Number of parameters in the data file.
        /// </summary>
        public int Parameters { get; set; }

        #endregion

        #region "acquisition"

        /// <summary>
        /// Start of the acquisition.
        /// </summary>
        public DateTime BeginTime { get; set; }
        /// <summary>
        /// End of the acquisition.
        /// </summary>
        public DateTime EndTime { get; set; }
        /// <summary>
        /// Date of the acquisition.
        /// </summary>
        public DateTime Date { get; set; }
        /// <summary>
        /// Acquisition time in seconds.
        /// </summary>
        public float DurationTimeS { get; set; }
        /// <summary>
        /// Number of events acquired.
        /// </summary>
        public long Total { get; set; }
        /// <summary>
        /// Number of events lost.
        /// </summary>
        public long Lost { get; set; }
        /// <summary>
        /// Number of events aborted.
        /// </summary>
        public long Abort { get; set; }
        /// <summary>
        /// Sample volume acquired.
        /// </summary>
        public float Volume { get; set; }
        /// <summary>
        /// Events per volume; see CalcConcentration.
        /// </summary>
        public float Concentration { get; set; }
        /// <summary>
        /// The data came from an imported FCS file.
        /// </summary>
        public bool IsFCSImport { get; set; }
        /// <summary>
        /// The tube has been acquired.
        /// </summary>
        public bool IsRecord { get; set; }
        /// <summary>
        /// Earlier acquisitions of an appended tube.
        /// </summary>
        public List<AppendInfo> ListAppendHistory { get; set; }

        #endregion

        #region "stopping rules"

        /// <summary>
        /// Event count that stops the acquisition.
        /// </summary>
        public int RecordCriteriaEventCount { get; set; }
        /// <summary>
        /// The event count rule is on.
        /// </summary>
        public bool UseRecordCriteriaEventCount { get; set; }
        /// <summary>
        /// Gate whose events the count rule counts.
        /// </summary>
        public string CriteriaGateName { get; set; }
        /// <summary>
        /// Unique id of that gate.
        /// </summary>
        public string CriteriaGateNameUID { get; set; }
        /// <summary>
        /// Acquisition time, in seconds, that stops the acquisition.
        /// </summary>
        public int RecordCriteriaTime_Second { get; set; }
        /// <summary>
        /// The time rule is on.
        /// </summary>
        public bool UseRecordCriteriaTime { get; set; }

        #endregion

        #region "signals, cytometer and compensation"

        /// <summary>
        /// Signals of the tube.
        /// </summary>
        public List<SignalInfo> ListSignal { get; set; }
        /// <summary>
        /// Custom (formula) signals of the tube.
        /// </summary>
        public List<CustomSignalInfo> ListCustomSignal { get; set; }
        /// <summary>
        /// Acquisition settings of the tube.
        /// </summary>
        public CytometerInfo CytometerInfo { get; set; }
        /// <summary>
        /// Compensation is applied to the data.
        /// </summary>
        public bool UseCompensation { get; set; }
        /// <summary>
        /// Area and height compensation are kept in step.
        /// </summary>
        public bool AHCompSync { get; set; }
        /// <summary>
        /// Gain changes of this tube are carried into its compensation matrices.
        /// </summary>
        public bool IsFollow { get; set; }
        /// <summary>
        /// Compensation of the height signals.
        /// </summary>
        public CompensationInfo CompensationInfoHeight { get; set; }
        /// <summary>
        /// Compensation of the area signals.
        /// </summary>
        public CompensationInfo CompensationInfoArea { get; set; }

        #endregion

        #region "event data"

        /// <summary>
        /// The event data.
        /// </summary>
        public VListEventSection ListEventSection { get; set; }

        #endregion

        #region "property"

        /// <summary>
        /// Time stamp of the last change made through CalcConcentration, CopyAttribute or Copy.
        /// </summary>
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
                            count += section.Count;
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
                            capacity += section.Capacity;
                        }
                    }
                }
                return capacity;
            }
        }

        #endregion

        #region "public method"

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

        #endregion
    }

    /// <summary>
    /// What the tube list shows of a tube whose text is not loaded.
    /// </summary>
    [Serializable]
    public class TubeSummaryInfo
    {
        #region "contruction and destruction"

        /// <summary>
        /// A summary with empty texts and a new AuditInfo.
        /// </summary>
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

        #endregion

        #region "property"

        /// <summary>
        /// Unique id of the tube.
        /// </summary>
        public string UID { get; set; }
        /// <summary>
        /// Tube name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Sample number.
        /// </summary>
        public string SampleNO { get; set; }
        /// <summary>
        /// Name of the tube's data file.
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// Date of the acquisition.
        /// </summary>
        public DateTime DateTime { get; set; }
        /// <summary>
        /// Number of events acquired.
        /// </summary>
        public long EventCount { get; set; }
        /// <summary>
        /// Sample volume acquired.
        /// </summary>
        public float Volume { get; set; }
        /// <summary>
        /// The tube has no events.
        /// </summary>
        public bool IsEmptyEvent { get; set; }
        /// <summary>
        /// The data came from an imported FCS file.
        /// </summary>
        public bool IsFCSImport { get; set; }
        /// <summary>
        /// The tube has been acquired.
        /// </summary>
        public bool IsRecord { get; set; }
        /// <summary>
        /// Serialized parameter relation of the tube; empty when it has none.
        /// </summary>
        public string ParameterRelation { get; set; }
        /// <summary>
        /// Time stamp of the parameter relation.
        /// </summary>
        public long ParameterTimeStamp { get; set; }
        /// <summary>
        /// Analysis and review sign-offs.
        /// </summary>
        public AuditInfo AuditInfo { get; private set; }

        #endregion

        #region "public method"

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

        #endregion
    }

    /// <summary>
    /// Who analysed and who reviewed a tube, and when. Times are stored as text
    /// "yyyy-MM-dd HH:mm:ss"; empty when not set.
    /// </summary>
    [Serializable]
    public class AuditInfo
    {
        #region "private variable"

        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        #endregion

        #region "contruction and destruction"

        /// <summary>
        /// Neither analysed nor reviewed.
        /// </summary>
        public AuditInfo()
        {
            ClearAnalysisInfo();
            ClearReviewInfo();
        }

        #endregion

        #region "property"

        /// <summary>
        /// Who analysed the tube.
        /// </summary>
        public string Analyser { get; private set; }
        /// <summary>
        /// When it was analysed.
        /// </summary>
        public string AnalysisTime { get; private set; }
        /// <summary>
        /// Who reviewed the tube.
        /// </summary>
        public string Reviewer { get; private set; }
        /// <summary>
        /// When it was reviewed.
        /// </summary>
        public string ReviewTime { get; private set; }
        /// <summary>
        /// Comment of the review.
        /// </summary>
        public string ReviewComment { get; private set; }

        #endregion

        #region "public method"

        /// <summary>
        /// Records who analysed the tube and when.
        /// </summary>
        public void SetAnalysisInfo(string analyser, DateTime analysisTime)
        {
            Analyser = analyser ?? string.Empty;
            AnalysisTime = analysisTime.ToString(TimeFormat, global::System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Clears the analysis sign-off.
        /// </summary>
        public void ClearAnalysisInfo()
        {
            Analyser = string.Empty;
            AnalysisTime = string.Empty;
        }

        /// <summary>
        /// Takes the analysis sign-off of another one; null clears it.
        /// </summary>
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

        /// <summary>
        /// Records who reviewed the tube, the comment and when.
        /// </summary>
        public void SetReviewInfo(string reviewer, string comment, DateTime reviewTime)
        {
            Reviewer = reviewer ?? string.Empty;
            ReviewComment = comment ?? string.Empty;
            ReviewTime = reviewTime.ToString(TimeFormat, global::System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Clears the review sign-off.
        /// </summary>
        public void ClearReviewInfo()
        {
            Reviewer = string.Empty;
            ReviewTime = string.Empty;
            ReviewComment = string.Empty;
        }

        /// <summary>
        /// Takes the review sign-off of another one; null clears it.
        /// </summary>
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

        #endregion
    }

    /// <summary>
    /// One earlier acquisition of an appended tube: when it began and how long it ran (seconds).
    /// </summary>
    [Serializable]
    public class AppendInfo
    {
        private DateTime m_BeginTime;
        private float m_DurationTime;

        /// <summary>
        /// An acquisition that began at beginTime and ran durationTime seconds.
        /// </summary>
        public AppendInfo(DateTime beginTime, float durationTime)
        {
            m_BeginTime = beginTime;
            m_DurationTime = durationTime;
        }

        /// <summary>
        /// How long the acquisition ran, in seconds.
        /// </summary>
        public float DurationTime
        {
            get
            {
                return m_DurationTime;
            }
        }
    }

    /// <summary>
    /// Which tubes a worksheet item takes.
    /// </summary>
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
        /// <summary>
        /// The listed tubes, none listed yet.
        /// </summary>
        public SetTubeInfo()
        {
            Type = SetTubeType.SpecifyTubes;
            SetTubeObjectID = new List<UInt32>();
        }

        /// <summary>
        /// Which tubes are taken.
        /// </summary>
        public SetTubeType Type { get; set; }
        /// <summary>
        /// Object ids of the listed tubes.
        /// </summary>
        public List<UInt32> SetTubeObjectID { get; set; }
    }
}
