/*
 * Audit trail record parts: the key that names what was changed (a tube, a tube and a channel,
 * or one compensation matrix cell) and the old/new values stored in an audit trail log entry.
 * Each part has a readable ToString used when the entry is written out.
 * RecordInfo is a class that holds them, so a file that imports CTG_AuditTrail_EDC can write
 * RecordInfo.X, and "using static CTG_AuditTrail_EDC.RecordInfo" brings in the parts by name.
 */
using System;
using System.Globalization;

namespace CTG_AuditTrail_EDC
{
    /// <summary>
    /// The key and value types of audit trail entries.
    /// </summary>
    public static class RecordInfo
    {
        /// <summary>
        /// Key made of one string, normally the tube name.
        /// </summary>
        public class RecordKeySingleString
        {
            /// <summary>
            /// The key text.
            /// </summary>
            public string Key { get; set; }

            /// <summary>
            /// The key; empty when unset.
            /// </summary>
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
            /// <summary>
            /// First key text, normally the tube name.
            /// </summary>
            public string Key1 { get; set; }
            /// <summary>
            /// Second key text, normally a channel or signal name.
            /// </summary>
            public string Key2 { get; set; }

            /// <summary>
            /// "Key1 / Key2".
            /// </summary>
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
            /// <summary>
            /// Name of the tube.
            /// </summary>
            public string TubeName { get; set; }
            /// <summary>
            /// Channel of the matrix row.
            /// </summary>
            public string XChannelName { get; set; }
            /// <summary>
            /// Channel of the matrix column.
            /// </summary>
            public string YChannelName { get; set; }

            /// <summary>
            /// "Tube / X=.., Y=..".
            /// </summary>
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
            /// <summary>
            /// The value.
            /// </summary>
            public T Value { get; set; }

            /// <summary>
            /// The value in invariant culture; empty when unset.
            /// </summary>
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
            /// <summary>
            /// True for a manual threshold.
            /// </summary>
            public bool IsManualThreshold { get; set; }
            /// <summary>
            /// The threshold value.
            /// </summary>
            public double ThresholdValue { get; set; }
            /// <summary>
            /// True when the threshold is on the height signal.
            /// </summary>
            public bool IsHeight { get; set; }

            /// <summary>
            /// "Manual threshold 10 (Height)" and the like.
            /// </summary>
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
            /// <summary>
            /// Primary trigger channel.
            /// </summary>
            public string PrimaryChannelName { get; set; }
            /// <summary>
            /// Second trigger channel.
            /// </summary>
            public string SecondChannelName { get; set; }
            /// <summary>
            /// The trigger logic as an int.
            /// </summary>
            public int TriggerLogic { get; set; }

            /// <summary>
            /// "Primary=.., Second=.., Logic=..".
            /// </summary>
            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture, "Primary={0}, Second={1}, Logic={2}",
                    PrimaryChannelName ?? string.Empty, SecondChannelName ?? string.Empty, TriggerLogic);
            }
        }
    }
}
