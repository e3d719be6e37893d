/*
 * Audit trail record parts: the key that names what was changed (a tube, a tube and a channel,
 * or one compensation matrix cell) and the old/new values stored in an audit trail log entry.
 * Each part has a readable ToString used when the entry is written out.
 * The global alias lets command files that import CTG_AuditTrail_EDC write RecordInfo.X.
 */
global using RecordInfo = CTG_AuditTrail_EDC.RecordInfo;

using System;
using System.Globalization;

namespace CTG_AuditTrail_EDC.RecordInfo
{
    /// <summary>
    /// Key made of one string, normally the tube name.
    /// </summary>
    public class RecordKeySingleString
    {
        public string Key { get; set; }

        public override string ToString()
        {
            return Key ?? string.Empty;
        }
    }

    /// <summary>
    /// Key made of two strings, normally the tube name and a channel or signal name.
    /// </summary>
    public class RecordKeyDoubleString
    {
        public string Key1 { get; set; }
        public string Key2 { get; set; }

        public override string ToString()
        {
            return (Key1 ?? string.Empty) + " / " + (Key2 ?? string.Empty);
        }
    }

    /// <summary>
    /// Key of one compensation matrix cell: the tube and the X and Y channel names.
    /// </summary>
    public class RecordKeyCompensation
    {
        public string TubeName { get; set; }
        public string XChannelName { get; set; }
        public string YChannelName { get; set; }

        public override string ToString()
        {
            return (TubeName ?? string.Empty) + " / X=" + (XChannelName ?? string.Empty) + ", Y=" + (YChannelName ?? string.Empty);
        }
    }

    /// <summary>
    /// One old or new value of type T.
    /// </summary>
    public class RecordValueSingleValue<T>
    {
        public T Value { get; set; }

        public override string ToString()
        {
            return Convert.ToString(Value, CultureInfo.InvariantCulture) ?? string.Empty;
        }
    }

    /// <summary>
    /// Threshold setting of a channel: manual or automatic, the value, and height or area.
    /// </summary>
    public class RecordValueThreshold
    {
        public bool IsManualThreshold { get; set; }
        public double ThresholdValue { get; set; }
        public bool IsHeight { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} threshold {1} ({2})",
                IsManualThreshold ? "Manual" : "Auto", ThresholdValue, IsHeight ? "Height" : "Area");
        }
    }

    /// <summary>
    /// Trigger setting: primary and second channel names and the trigger logic as an int.
    /// </summary>
    public class RecordValueTrigger
    {
        public string PrimaryChannelName { get; set; }
        public string SecondChannelName { get; set; }
        public int TriggerLogic { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Primary={0}, Second={1}, Logic={2}",
                PrimaryChannelName ?? string.Empty, SecondChannelName ?? string.Empty, TriggerLogic);
        }
    }
}
