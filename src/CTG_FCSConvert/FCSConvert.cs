/*
 * Conversion between a tube (TubeInfo: text, signals, event sections) and an FCS data set.
 * One FCS parameter per signal of TubeInfo.ListSignal ($PnN = SignalName); events are copied
 * event-major. Tube text goes to standard keywords ($FIL, $SMNO, $OP, $DATE, $BTIM, $ETIM, $VOL,
 * $COM, ...) and to private "TUBE ..." keywords so that a tube written here reads back the same;
 * the tube's settings (signals, custom signals, cytometer, compensation, append history) go to
 * keyword "TUBE SETTINGS", BinaryFormatter-serialized as the tube files do, in base64.
 * Argument errors are returned as FCSErrorDefine codes; exceptions (out of memory, a broken
 * event section) are not caught, because callers catch them and discard the half-made result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using CMN_FCS;
using CTG_Cytometer_RDC;
using Compute;
using CTG_Signal_RDC;
using CTG_Tube_RDC;

namespace CTG_FCSConvert
{
    /// <summary>
    /// Converts tubes to FCS data sets and back. Every Convert method returns an FCSErrorDefine
    /// code as int.
    /// </summary>
    public interface IFCSConvert
    {
        /// <summary>Channel range written as $PnR of every parameter; 0 or less keeps the FCS default.</summary>
        int Range { get; set; }

        /// <summary>Clears fcs and fills it with the text, signals and all events of tubeInfo.</summary>
        int ConvertTubeToFcs(FCS fcs, TubeInfo tubeInfo);

        /// <summary>As ConvertTubeToFcs, with the version and data source of config.</summary>
        int ConvertTubeToFcsByConfig(FCS fcs, TubeInfo tubeInfo, FCSConvertConfig config);

        /// <summary>Text and signals of tubeInfo, but only the events of eventSection (incremental save).</summary>
        int ConvertTubeToFcs_AddData(FCS fcs, TubeInfo tubeInfo, EventSection eventSection);

        /// <summary>Text and signals of tubeInfo, but only the events of listEventSection (incremental save).</summary>
        int ConvertTubeToFcs_AddData(FCS fcs, TubeInfo tubeInfo, VListEventSection listEventSection);

        /// <summary>
        /// Fills tubeInfo from fcs: text, ListSignal, Parameters, Total and ListEventSection (the
        /// events of fcs in sections of MemoryManage.GetCapacity() events; no section when fcs has
        /// no events, as after ReadFCSText). UID is only replaced when the file carries one.
        /// </summary>
        int ConvertFcsToTube(FCS fcs, TubeInfo tubeInfo);
    }

    /// <summary>
    /// Export options chosen by the user for an FCS export.
    /// </summary>
    [Serializable]
    public class FCSConvertConfig
    {
        /// <summary>FCS 3.0, no data source, not for other software.</summary>
        public FCSConvertConfig()
        {
            Version = FCSKeyWords.FCS3_0;
            DataSource = string.Empty;
            ExportToOther = false;
        }

        /// <summary>FCSKeyWords.FCS2_0, FCS3_0 or FCS3_1: the version of the file written.</summary>
        public string Version { get; set; }

        /// <summary>FCSKeyValue.O exports the original (uncompensated) events; recorded as keyword "DATA SOURCE".</summary>
        public string DataSource { get; set; }

        /// <summary>The file is meant for other software (the caller then exports compensated events).</summary>
        public bool ExportToOther { get; set; }
    }

    /// <summary>
    /// Private keywords of the tube text that FCS has no standard keyword for.
    /// </summary>
    public static class FCSConvertKeyWords
    {
        // standard keywords used
        public const string FIL = "$FIL";
        public const string SMNO = "$SMNO";
        public const string OP = "$OP";
        public const string DATE = "$DATE";
        public const string BTIM = "$BTIM";
        public const string ETIM = "$ETIM";
        public const string VOL = "$VOL";
        public const string COM = "$COM";
        public const string SRC = "$SRC";
        public const string CYT = "$CYT";
        public const string INST = "$INST";
        public const string PROJ = "$PROJ";
        public const string EXP = "$EXP";
        public const string CELLS = "$CELLS";
        public const string SYS = "$SYS";
        public const string LOST = "$LOST";
        public const string ABRT = "$ABRT";

        // private keywords
        public const string TUBE_NAME = "TUBE NAME";
        public const string TUBE_UID = "TUBE UID";
        public const string TUBE_COMMENT = "TUBE COMMENT";
        public const string TUBE_TRIGGER = "TUBE TRIGGER";
        public const string TUBE_GATE = "TUBE GATE";
        public const string TUBE_GATING = "TUBE GATING";
        public const string TUBE_LOCATION = "TUBE LOCATION";
        public const string TUBE_PLATEID = "TUBE PLATEID";
        public const string TUBE_DATE = "TUBE DATE";
        public const string TUBE_BEGINTIME = "TUBE BEGINTIME";
        public const string TUBE_ENDTIME = "TUBE ENDTIME";
        public const string TUBE_DURATION = "TUBE DURATION";
        public const string TUBE_CONCENTRATION = "TUBE CONCENTRATION";
        public const string TUBE_ISFCSIMPORT = "TUBE ISFCSIMPORT";
        public const string TUBE_ISRECORD = "TUBE ISRECORD";
        public const string TUBE_USECOMPENSATION = "TUBE USECOMPENSATION";
        public const string TUBE_AHCOMPSYNC = "TUBE AHCOMPSYNC";
        public const string TUBE_ISFOLLOW = "TUBE ISFOLLOW";
        public const string TUBE_CRITERIA_COUNT = "TUBE CRITERIA COUNT";
        public const string TUBE_USE_CRITERIA_COUNT = "TUBE USE CRITERIA COUNT";
        public const string TUBE_CRITERIA_GATE = "TUBE CRITERIA GATE";
        public const string TUBE_CRITERIA_GATE_UID = "TUBE CRITERIA GATE UID";
        public const string TUBE_CRITERIA_TIME = "TUBE CRITERIA TIME";
        public const string TUBE_USE_CRITERIA_TIME = "TUBE USE CRITERIA TIME";
        public const string TUBE_SETTINGS = "TUBE SETTINGS";
        public const string DATA_SOURCE = "DATA SOURCE";
    }

    /// <summary>
    /// Hands out the converter.
    /// </summary>
    public static class CTG_FCSConvert_Factory
    {
        /// <summary>A new converter with Range 0.</summary>
        public static IFCSConvert CreateFCSConvert()
        {
            return new FCSConvert();
        }
    }

    /// <summary>
    /// The converter. Holds no state but Range, so one object may convert many tubes.
    /// </summary>
    public class FCSConvert : IFCSConvert
    {
        #region "private variable"

        private const string FcsDateFormat = "dd-MMM-yyyy";
        private const string FcsTimeFormat = "HH:mm:ss";
        private const string RoundTripFormat = "o";

        private static readonly CultureInfo m_Inv = CultureInfo.InvariantCulture;

        #endregion

        /// <summary>Channel range written as $PnR of every parameter; 0 or less keeps the FCS default.</summary>
        public int Range { get; set; }

        #region "tube -> FCS"

        /// <summary>Clears fcs and fills it with the text, signals and all events of tubeInfo.</summary>
        public int ConvertTubeToFcs(FCS fcs, TubeInfo tubeInfo)
        {
            if (fcs == null || tubeInfo == null)
            {
                return (int)FCSErrorDefine.FCSError_FCSException;
            }
            WriteText(fcs, tubeInfo);
            WriteData(fcs, tubeInfo.ListEventSection);
            return (int)FCSErrorDefine.FCSError_OK;
        }

        /// <summary>As ConvertTubeToFcs, with the version and data source of config.</summary>
        public int ConvertTubeToFcsByConfig(FCS fcs, TubeInfo tubeInfo, FCSConvertConfig config)
        {
            int ret = ConvertTubeToFcs(fcs, tubeInfo);
            if (ret != (int)FCSErrorDefine.FCSError_OK || config == null)
            {
                return ret;
            }
            // The writer takes FCS2.0, FCS3.0 and FCS3.1 and writes any other version as FCS3.1.
            fcs.Version = config.Version;
            SetText(fcs, FCSConvertKeyWords.DATA_SOURCE, config.DataSource);
            return ret;
        }

        /// <summary>Text and signals of tubeInfo, but only the events of eventSection.</summary>
        public int ConvertTubeToFcs_AddData(FCS fcs, TubeInfo tubeInfo, EventSection eventSection)
        {
            if (fcs == null || tubeInfo == null)
            {
                return (int)FCSErrorDefine.FCSError_FCSException;
            }
            VListEventSection list = new VListEventSection();
            if (eventSection != null)
            {
                list.Add(eventSection);
            }
            WriteText(fcs, tubeInfo);
            WriteData(fcs, list);
            return (int)FCSErrorDefine.FCSError_OK;
        }

        /// <summary>Text and signals of tubeInfo, but only the events of listEventSection.</summary>
        public int ConvertTubeToFcs_AddData(FCS fcs, TubeInfo tubeInfo, VListEventSection listEventSection)
        {
            if (fcs == null || tubeInfo == null)
            {
                return (int)FCSErrorDefine.FCSError_FCSException;
            }
            WriteText(fcs, tubeInfo);
            WriteData(fcs, listEventSection);
            return (int)FCSErrorDefine.FCSError_OK;
        }

        /// <summary>Clears fcs and writes $PAR, the parameter keywords and the tube text.</summary>
        private void WriteText(FCS fcs, TubeInfo t)
        {
            fcs.Clear();

            List<SignalInfo> signals = t.ListSignal ?? new List<SignalInfo>();
            int par = signals.Count;
            fcs.SetData(new float[0], par);
            for (int p = 0; p < par; p++)
            {
                SignalInfo signal = signals[p];
                string name = signal == null ? null : signal.SignalName;
                if (string.IsNullOrEmpty(name))
                {
                    name = "P" + (p + 1).ToString(m_Inv);
                }
                fcs.SetParameterName(p + 1, name);
                if (Range > 0)
                {
                    fcs.SetKeyword(FCSKeyWords.PnR(p + 1), Range);
                }
            }

            // standard keywords
            SetText(fcs, FCSConvertKeyWords.FIL, t.DataFile);
            SetText(fcs, FCSConvertKeyWords.SMNO, t.SampleNo);
            SetText(fcs, FCSConvertKeyWords.OP, t.Operator);
            SetText(fcs, FCSConvertKeyWords.COM, t.Remarks);
            SetText(fcs, FCSConvertKeyWords.SRC, t.SampleSource);
            SetText(fcs, FCSConvertKeyWords.CYT, t.Cytometer);
            SetText(fcs, FCSConvertKeyWords.INST, t.Institution);
            SetText(fcs, FCSConvertKeyWords.PROJ, t.Project);
            SetText(fcs, FCSConvertKeyWords.EXP, t.Experiment);
            SetText(fcs, FCSConvertKeyWords.CELLS, t.Cells);
            SetText(fcs, FCSConvertKeyWords.SYS, t.System);
            fcs.SetKeyword(FCSConvertKeyWords.VOL, FormatFloat(t.Volume));
            fcs.SetKeyword(FCSConvertKeyWords.LOST, t.Lost);
            fcs.SetKeyword(FCSConvertKeyWords.ABRT, t.Abort);
            DateTime date = t.Date != DateTime.MinValue ? t.Date : t.BeginTime;
            if (date != DateTime.MinValue)
            {
                fcs.SetKeyword(FCSConvertKeyWords.DATE, date.ToString(FcsDateFormat, m_Inv).ToUpperInvariant());
            }
            if (t.BeginTime != DateTime.MinValue)
            {
                fcs.SetKeyword(FCSConvertKeyWords.BTIM, t.BeginTime.ToString(FcsTimeFormat, m_Inv));
            }
            if (t.EndTime != DateTime.MinValue)
            {
                fcs.SetKeyword(FCSConvertKeyWords.ETIM, t.EndTime.ToString(FcsTimeFormat, m_Inv));
            }

            // private keywords: exact values for the way back
            SetText(fcs, FCSConvertKeyWords.TUBE_NAME, t.Name);
            SetText(fcs, FCSConvertKeyWords.TUBE_UID, t.UID);
            SetText(fcs, FCSConvertKeyWords.TUBE_COMMENT, t.Comment);
            SetText(fcs, FCSConvertKeyWords.TUBE_TRIGGER, t.Trigger);
            SetText(fcs, FCSConvertKeyWords.TUBE_GATING, t.Gating);
            SetText(fcs, FCSConvertKeyWords.TUBE_LOCATION, t.Location);
            SetText(fcs, FCSConvertKeyWords.TUBE_PLATEID, t.PlateID);
            SetText(fcs, FCSConvertKeyWords.TUBE_CRITERIA_GATE, t.CriteriaGateName);
            SetText(fcs, FCSConvertKeyWords.TUBE_CRITERIA_GATE_UID, t.CriteriaGateNameUID);
            fcs.SetKeyword(FCSConvertKeyWords.TUBE_GATE, t.Gate);
            SetTime(fcs, FCSConvertKeyWords.TUBE_DATE, t.Date);
            SetTime(fcs, FCSConvertKeyWords.TUBE_BEGINTIME, t.BeginTime);
            SetTime(fcs, FCSConvertKeyWords.TUBE_ENDTIME, t.EndTime);
            fcs.SetKeyword(FCSConvertKeyWords.TUBE_DURATION, FormatFloat(t.DurationTimeS));
            fcs.SetKeyword(FCSConvertKeyWords.TUBE_CONCENTRATION, FormatFloat(t.Concentration));
            SetBool(fcs, FCSConvertKeyWords.TUBE_ISFCSIMPORT, t.IsFCSImport);
            SetBool(fcs, FCSConvertKeyWords.TUBE_ISRECORD, t.IsRecord);
            SetBool(fcs, FCSConvertKeyWords.TUBE_USECOMPENSATION, t.UseCompensation);
            SetBool(fcs, FCSConvertKeyWords.TUBE_AHCOMPSYNC, t.AHCompSync);
            SetBool(fcs, FCSConvertKeyWords.TUBE_ISFOLLOW, t.IsFollow);
            fcs.SetKeyword(FCSConvertKeyWords.TUBE_CRITERIA_COUNT, t.RecordCriteriaEventCount);
            SetBool(fcs, FCSConvertKeyWords.TUBE_USE_CRITERIA_COUNT, t.UseRecordCriteriaEventCount);
            fcs.SetKeyword(FCSConvertKeyWords.TUBE_CRITERIA_TIME, t.RecordCriteriaTime_Second);
            SetBool(fcs, FCSConvertKeyWords.TUBE_USE_CRITERIA_TIME, t.UseRecordCriteriaTime);

            object[] settings = { t.ListSignal, t.ListCustomSignal, t.CytometerInfo, t.CompensationInfoHeight, t.CompensationInfoArea, t.ListAppendHistory };
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, settings);
                fcs.SetKeyword(FCSConvertKeyWords.TUBE_SETTINGS, Convert.ToBase64String(stream.ToArray()));
            }
        }

        /// <summary>
        /// Copies the events of sections into fcs.Data ($PAR already set). A section with fewer
        /// signals than $PAR gives 0 for the missing ones.
        /// </summary>
        private static void WriteData(FCS fcs, VListEventSection sections)
        {
            int par = fcs.ParameterCount;
            if (par <= 0 || sections == null)
            {
                fcs.Data = new float[0];
                return;
            }

            long events = 0;
            for (int s = 0; s < sections.Count; s++)
            {
                if (sections[s] != null)
                {
                    events += sections[s].Count;
                }
            }
            long length = events * par;
            if (length > Array.MaxLength)
            {
                throw new OutOfMemoryException("too many events for one FCS data array");
            }

            float[] data = new float[length];
            long index = 0;
            for (int s = 0; s < sections.Count; s++)
            {
                EventSection section = sections[s];
                if (section == null)
                {
                    continue;
                }
                int count = section.Count;
                int signals = Math.Min(par, section.SignalCount);
                for (int e = 0; e < count; e++)
                {
                    for (int p = 0; p < signals; p++)
                    {
                        data[index + p] = section.GetValue(e, p);
                    }
                    index += par;
                }
            }
            fcs.Data = data;
        }

        #endregion

        #region "FCS -> tube"

        /// <summary>Fills tubeInfo from fcs: text, signals, settings, events and Total.</summary>
        public int ConvertFcsToTube(FCS fcs, TubeInfo tubeInfo)
        {
            if (fcs == null || tubeInfo == null)
            {
                return (int)FCSErrorDefine.FCSError_FCSException;
            }
            int par = fcs.ParameterCount;
            if (par <= 0)
            {
                return (int)FCSErrorDefine.FCSError_FileDataError;
            }

            ReadText(fcs, tubeInfo);

            List<SignalInfo> signals = new List<SignalInfo>(par);
            for (int n = 1; n <= par; n++)
            {
                SignalInfo signal = new SignalInfo();
                string name = fcs.GetParameterName(n);
                signal.SignalName = string.IsNullOrEmpty(name) ? "P" + n.ToString(m_Inv) : name;
                SetChannelFromName(signal);
                signals.Add(signal);
            }
            tubeInfo.ListSignal = signals;
            tubeInfo.Parameters = par;

            string text;
            if (fcs.TryGetKeyword(FCSConvertKeyWords.TUBE_SETTINGS, out text) && text.Length > 0)
            {
                object[] settings;
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(text)))
                {
                    settings = (object[])new BinaryFormatter().Deserialize(stream);
                }
                List<SignalInfo> saved = settings[0] as List<SignalInfo>;
                if (saved != null && saved.Count == par)
                {
                    tubeInfo.ListSignal = saved;
                }
                tubeInfo.ListCustomSignal = (List<CustomSignalInfo>)settings[1];
                tubeInfo.CytometerInfo = (CytometerInfo)settings[2];
                tubeInfo.CompensationInfoHeight = (CompensationInfo)settings[3];
                tubeInfo.CompensationInfoArea = (CompensationInfo)settings[4];
                tubeInfo.ListAppendHistory = (List<AppendInfo>)settings[5];
            }

            tubeInfo.ListEventSection = ReadData(fcs, par);

            // Total: the events of the file ($TOT; also right after ReadFCSText), else the events read.
            long total = ParseLong(fcs.GetKeyword(FCSKeyWords.TOT), -1);
            if (total < 0)
            {
                total = fcs.EventCount;
            }
            tubeInfo.Total = total;
            return (int)FCSErrorDefine.FCSError_OK;
        }

        /// <summary>
        /// Channel and signal type from a name given as the tube names its signals: "Time",
        /// "<width channel>-Width", "<channel>-A" / "<channel>-H", each maybe followed by
        /// "(<label>)". Other names keep the defaults.
        /// </summary>
        private static void SetChannelFromName(SignalInfo signal)
        {
            string name = signal.SignalName;
            int bracket = name.IndexOf('(');
            if (bracket > 0)
            {
                name = name.Substring(0, bracket);
            }
            if (string.Equals(name, "Time", StringComparison.OrdinalIgnoreCase))
            {
                signal.ChannelID = EnumChannelDefine.CHANNEL_TIME;
                return;
            }
            string suffix = SignalInfo.GetTypeSuffix(EnumChannelSignalType.CHANNELSIGNALTYPE_WIDTH);
            if (name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                signal.ChannelID = EnumChannelDefine.CHANNEL_WIDTH;
                signal.ChannelSignalType = EnumChannelSignalType.CHANNELSIGNALTYPE_WIDTH;
                return;
            }
            foreach (EnumChannelSignalType type in new[] { EnumChannelSignalType.CHANNELSIGNALTYPE_AREA, EnumChannelSignalType.CHANNELSIGNALTYPE_HEIGHT })
            {
                suffix = SignalInfo.GetTypeSuffix(type);
                EnumChannelDefine channelID;
                if (name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)
                    && Enum.TryParse("CHANNEL_" + name.Substring(0, name.Length - suffix.Length), true, out channelID)
                    && channelID >= EnumChannelDefine.CHANNEL_FSC)
                {
                    signal.ChannelID = channelID;
                    signal.ChannelSignalType = type;
                    signal.ChannelName = name.Substring(0, name.Length - suffix.Length);
                    return;
                }
            }
        }

        /// <summary>Splits fcs.Data into sections of MemoryManage.GetCapacity() events.</summary>
        private static VListEventSection ReadData(FCS fcs, int par)
        {
            VListEventSection list = new VListEventSection();
            float[] data = fcs.Data;
            long events = data.LongLength / par;
            int capacity = Math.Max(1, MemoryManage.GetCapacity());

            long first = 0;
            while (first < events)
            {
                int count = (int)Math.Min(capacity, events - first);
                EventSection section = new EventSection(par);
                section.Count = count;
                long index = first * par;
                for (int e = 0; e < count; e++)
                {
                    for (int p = 0; p < par; p++)
                    {
                        section.SetValue(e, p, data[index + p]);
                    }
                    index += par;
                }
                list.Add(section);
                first += count;
            }
            return list;
        }

        /// <summary>
        /// Reads the tube text. Fields whose keyword is missing keep their value, so a foreign
        /// file leaves the defaults of a new TubeInfo (and its new UID).
        /// </summary>
        private static void ReadText(FCS fcs, TubeInfo t)
        {
            string s;
            if (fcs.TryGetKeyword(FCSConvertKeyWords.TUBE_NAME, out s))
            {
                t.Name = s;
            }
            else if (fcs.TryGetKeyword(FCSConvertKeyWords.SRC, out s))
            {
                t.Name = s;
            }
            if (fcs.TryGetKeyword(FCSConvertKeyWords.TUBE_UID, out s) && s.Length > 0)
            {
                t.UID = s;
            }

            t.DataFile = GetText(fcs, FCSConvertKeyWords.FIL, t.DataFile);
            t.SampleNo = GetText(fcs, FCSConvertKeyWords.SMNO, t.SampleNo);
            t.Operator = GetText(fcs, FCSConvertKeyWords.OP, t.Operator);
            t.Remarks = GetText(fcs, FCSConvertKeyWords.COM, t.Remarks);
            t.SampleSource = GetText(fcs, FCSConvertKeyWords.SRC, t.SampleSource);
            t.Cytometer = GetText(fcs, FCSConvertKeyWords.CYT, t.Cytometer);
            t.Institution = GetText(fcs, FCSConvertKeyWords.INST, t.Institution);
            t.Project = GetText(fcs, FCSConvertKeyWords.PROJ, t.Project);
            t.Experiment = GetText(fcs, FCSConvertKeyWords.EXP, t.Experiment);
            t.Cells = GetText(fcs, FCSConvertKeyWords.CELLS, t.Cells);
            t.System = GetText(fcs, FCSConvertKeyWords.SYS, t.System);
            t.Comment = GetText(fcs, FCSConvertKeyWords.TUBE_COMMENT, t.Comment);
            t.Trigger = GetText(fcs, FCSConvertKeyWords.TUBE_TRIGGER, t.Trigger);
            t.Gating = GetText(fcs, FCSConvertKeyWords.TUBE_GATING, t.Gating);
            t.Location = GetText(fcs, FCSConvertKeyWords.TUBE_LOCATION, t.Location);
            t.PlateID = GetText(fcs, FCSConvertKeyWords.TUBE_PLATEID, t.PlateID);
            t.CriteriaGateName = GetText(fcs, FCSConvertKeyWords.TUBE_CRITERIA_GATE, t.CriteriaGateName);
            t.CriteriaGateNameUID = GetText(fcs, FCSConvertKeyWords.TUBE_CRITERIA_GATE_UID, t.CriteriaGateNameUID);

            t.Volume = GetFloat(fcs, FCSConvertKeyWords.VOL, t.Volume);
            t.Lost = ParseLong(fcs.GetKeyword(FCSConvertKeyWords.LOST), t.Lost);
            t.Abort = ParseLong(fcs.GetKeyword(FCSConvertKeyWords.ABRT), t.Abort);
            t.Gate = (int)ParseLong(fcs.GetKeyword(FCSConvertKeyWords.TUBE_GATE), t.Gate);
            t.DurationTimeS = GetFloat(fcs, FCSConvertKeyWords.TUBE_DURATION, t.DurationTimeS);
            t.Concentration = GetFloat(fcs, FCSConvertKeyWords.TUBE_CONCENTRATION, t.Concentration);
            t.IsFCSImport = GetBool(fcs, FCSConvertKeyWords.TUBE_ISFCSIMPORT, t.IsFCSImport);
            t.IsRecord = GetBool(fcs, FCSConvertKeyWords.TUBE_ISRECORD, t.IsRecord);
            t.UseCompensation = GetBool(fcs, FCSConvertKeyWords.TUBE_USECOMPENSATION, t.UseCompensation);
            t.AHCompSync = GetBool(fcs, FCSConvertKeyWords.TUBE_AHCOMPSYNC, t.AHCompSync);
            t.IsFollow = GetBool(fcs, FCSConvertKeyWords.TUBE_ISFOLLOW, t.IsFollow);
            t.RecordCriteriaEventCount = (int)ParseLong(fcs.GetKeyword(FCSConvertKeyWords.TUBE_CRITERIA_COUNT), t.RecordCriteriaEventCount);
            t.UseRecordCriteriaEventCount = GetBool(fcs, FCSConvertKeyWords.TUBE_USE_CRITERIA_COUNT, t.UseRecordCriteriaEventCount);
            t.RecordCriteriaTime_Second = (int)ParseLong(fcs.GetKeyword(FCSConvertKeyWords.TUBE_CRITERIA_TIME), t.RecordCriteriaTime_Second);
            t.UseRecordCriteriaTime = GetBool(fcs, FCSConvertKeyWords.TUBE_USE_CRITERIA_TIME, t.UseRecordCriteriaTime);

            // times: exact private values, else $DATE with $BTIM / $ETIM
            DateTime fcsDate;
            bool hasDate = TryParseFcsDate(fcs.GetKeyword(FCSConvertKeyWords.DATE), out fcsDate);
            t.Date = GetTime(fcs, FCSConvertKeyWords.TUBE_DATE, hasDate ? fcsDate : t.Date);
            t.BeginTime = GetTime(fcs, FCSConvertKeyWords.TUBE_BEGINTIME,
                CombineFcsTime(hasDate, fcsDate, fcs.GetKeyword(FCSConvertKeyWords.BTIM), t.BeginTime));
            t.EndTime = GetTime(fcs, FCSConvertKeyWords.TUBE_ENDTIME,
                CombineFcsTime(hasDate, fcsDate, fcs.GetKeyword(FCSConvertKeyWords.ETIM), t.EndTime));
        }

        #endregion

        #region "keyword helpers"

        private static void SetText(FCS fcs, string keyword, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                fcs.SetKeyword(keyword, value);
            }
        }

        private static void SetBool(FCS fcs, string keyword, bool value)
        {
            fcs.SetKeyword(keyword, value ? "1" : "0");
        }

        private static void SetTime(FCS fcs, string keyword, DateTime value)
        {
            if (value != DateTime.MinValue)
            {
                fcs.SetKeyword(keyword, value.ToString(RoundTripFormat, m_Inv));
            }
        }

        private static string FormatFloat(float value)
        {
            return value.ToString("R", m_Inv);
        }

        private static string GetText(FCS fcs, string keyword, string fallback)
        {
            string value = fcs.GetKeyword(keyword);
            return value ?? fallback;
        }

        private static long ParseLong(string text, long fallback)
        {
            long value;
            if (text != null && long.TryParse(text.Trim(), NumberStyles.Integer, m_Inv, out value))
            {
                return value;
            }
            return fallback;
        }

        private static float GetFloat(FCS fcs, string keyword, float fallback)
        {
            string text = fcs.GetKeyword(keyword);
            float value;
            if (text != null && float.TryParse(text.Trim(), NumberStyles.Float, m_Inv, out value))
            {
                return value;
            }
            return fallback;
        }

        private static bool GetBool(FCS fcs, string keyword, bool fallback)
        {
            string text = fcs.GetKeyword(keyword);
            if (text == null)
            {
                return fallback;
            }
            text = text.Trim();
            if (text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (text == "0" || string.Equals(text, "false", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return fallback;
        }

        private static DateTime GetTime(FCS fcs, string keyword, DateTime fallback)
        {
            string text = fcs.GetKeyword(keyword);
            DateTime value;
            if (text != null && DateTime.TryParseExact(text.Trim(), RoundTripFormat, m_Inv, DateTimeStyles.RoundtripKind, out value))
            {
                return value;
            }
            return fallback;
        }

        /// <summary>$DATE as dd-mmm-yyyy (FCS 3.x) or dd-mmm-yy (FCS 2.0), month name in any case.</summary>
        private static bool TryParseFcsDate(string text, out DateTime date)
        {
            date = DateTime.MinValue;
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            string[] formats = { FcsDateFormat, "d-MMM-yyyy", "dd-MMM-yy", "d-MMM-yy", "yyyy-MM-dd" };
            string normalized = text.Trim();
            if (normalized.Length >= 6 && normalized.IndexOf('-') > 0)
            {
                // "12-JAN-2024" -> "12-Jan-2024"
                int dash = normalized.IndexOf('-');
                int dash2 = normalized.IndexOf('-', dash + 1);
                if (dash2 > dash + 1)
                {
                    string month = normalized.Substring(dash + 1, dash2 - dash - 1);
                    month = month.Substring(0, 1).ToUpperInvariant() + month.Substring(1).ToLowerInvariant();
                    normalized = normalized.Substring(0, dash + 1) + month + normalized.Substring(dash2);
                }
            }
            return DateTime.TryParseExact(normalized, formats, m_Inv, DateTimeStyles.None, out date);
        }

        /// <summary>$BTIM / $ETIM (hh:mm:ss, optional [.:]fraction) on the $DATE day.</summary>
        private static DateTime CombineFcsTime(bool hasDate, DateTime date, string text, DateTime fallback)
        {
            if (!hasDate || string.IsNullOrEmpty(text))
            {
                return fallback;
            }
            string[] parts = text.Trim().Split(':', '.');
            int h, m, sec = 0;
            if (parts.Length < 2
                || !int.TryParse(parts[0], NumberStyles.Integer, m_Inv, out h)
                || !int.TryParse(parts[1], NumberStyles.Integer, m_Inv, out m)
                || (parts.Length > 2 && !int.TryParse(parts[2], NumberStyles.Integer, m_Inv, out sec)))
            {
                return fallback;
            }
            if (h < 0 || h > 23 || m < 0 || m > 59 || sec < 0 || sec > 59)
            {
                return fallback;
            }
            return date.Date.AddHours(h).AddMinutes(m).AddSeconds(sec);
        }

        #endregion
    }
}
