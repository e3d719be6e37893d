/*
 * Time stamp of an object's last change: a caller compares two stamps to see whether the object
 * changed after it last looked.
 */
using System;
using System.Threading;

namespace CMN_Patterns.TimeStamp
{
    public interface ITimeStamp
    {
        TimeStamp TimeStamp { get; }
    }

    [Serializable]
    public class TimeStamp : IComparable<TimeStamp>
    {
        private static long s_counter;
        private long m_value;

        public TimeStamp()
        {
            Modify();
        }

        public TimeStamp(TimeStamp other)
        {
            m_value = other == null ? 0 : other.m_value;
        }

        public long Time { get { return m_value; } }

        public void Modify()
        {
            m_value = Interlocked.Increment(ref s_counter);
        }

        public static bool operator <(TimeStamp a, TimeStamp b) { return Compare(a, b) < 0; }
        public static bool operator >(TimeStamp a, TimeStamp b) { return Compare(a, b) > 0; }
        public static bool operator <=(TimeStamp a, TimeStamp b) { return Compare(a, b) <= 0; }
        public static bool operator >=(TimeStamp a, TimeStamp b) { return Compare(a, b) >= 0; }

        private static int Compare(TimeStamp a, TimeStamp b)
        {
            return (a == null ? 0 : a.m_value).CompareTo(b == null ? 0 : b.m_value);
        }

        public int CompareTo(TimeStamp other)
        {
            return other == null ? 1 : m_value.CompareTo(other.m_value);
        }
    }
}
