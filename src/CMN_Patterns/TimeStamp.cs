/*
 * Time stamp of an object's last change: a caller compares two stamps to see whether the object
 * changed after it last looked.
 */
using System;
using System.Threading;

namespace CMN_Patterns.TimeStamp
{
    /// <summary>
    /// An object that carries the time stamp of its last change.
    /// </summary>
    public interface ITimeStamp
    {
        /// <summary>
        /// Time stamp of the last change.
        /// </summary>
        TimeStamp TimeStamp { get; }
    }

    /// <summary>
    /// A value from a process-wide counter; a later stamp compares greater.
    /// </summary>
    [Serializable]
    public class TimeStamp
    {
        #region "private variable"

        private static long m_counter;
        private long m_value;

        #endregion

        #region "contruction and destruction"

        /// <summary>
        /// A new stamp, later than every earlier one.
        /// </summary>
        public TimeStamp()
        {
            Modify();
        }

        /// <summary>
        /// A copy of the other stamp; 0 when it is null.
        /// </summary>
        public TimeStamp(TimeStamp other)
        {
            m_value = other == null ? 0 : other.m_value;
        }

        #endregion

        #region "property"

        /// <summary>
        /// The counter value of the stamp.
        /// </summary>
        public long Time { get { return m_value; } }

        #endregion

        #region "public method"

        /// <summary>
        /// Moves the stamp to a new counter value, later than every earlier one.
        /// </summary>
        public void Modify()
        {
            m_value = Interlocked.Increment(ref m_counter);
        }

        /// <summary>
        /// True when a is earlier than b; a null stamp counts as 0.
        /// </summary>
        public static bool operator <(TimeStamp a, TimeStamp b) { return Compare(a, b) < 0; }
        /// <summary>
        /// True when a is later than b; a null stamp counts as 0.
        /// </summary>
        public static bool operator >(TimeStamp a, TimeStamp b) { return Compare(a, b) > 0; }
        /// <summary>
        /// True when a is not later than b; a null stamp counts as 0.
        /// </summary>
        public static bool operator <=(TimeStamp a, TimeStamp b) { return Compare(a, b) <= 0; }
        /// <summary>
        /// True when a is not earlier than b; a null stamp counts as 0.
        /// </summary>
        public static bool operator >=(TimeStamp a, TimeStamp b) { return Compare(a, b) >= 0; }

        #endregion

        #region "private method"

        private static int Compare(TimeStamp a, TimeStamp b)
        {
            return (a == null ? 0 : a.m_value).CompareTo(b == null ? 0 : b.m_value);
        }

        #endregion
    }
}
