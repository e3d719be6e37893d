/*
 * One block of events: Count events (of room for Capacity) by SignalCount float signals. Own values
 * are stored row-major (event-major): the value of signal s of event e sits at
 * data[e * SignalCount + s]. The buffer is allocated on the first write, so a section that was
 * never written reads 0. A signal can instead be shared: it then refers to signal k of another
 * section, and reads and writes of it go through to that section (compensated sections share
 * their unchanged signals with the raw section this way). A section built with share = true is a
 * view made of such references and never owns the data it refers to.
 */
using System;

namespace Compute
{
    /// <summary>
    /// A block of events by signals; each signal is own or shared with another section.
    /// </summary>
    [Serializable]
    public class EventSection
    {
        #region "private variable"

        private int m_SignalCount;
        private int m_Count;
        private int m_Capacity;
        private bool m_IsShare;
        // Own values, row-major, length m_Capacity * m_SignalCount; null until first written.
        private float[] m_Data;
        // Per signal: null for an own signal, otherwise the section the signal refers to.
        private EventSection[] m_RefSection;
        // Per signal: the signal index inside m_RefSection[s].
        private int[] m_RefSignal;

        #endregion

        #region "contruction and destruction"

        /// <summary>
        /// An empty section (Count 0) with room for MemoryManage.GetCapacity() events.
        /// </summary>
        public EventSection(int signalCount)
            : this(signalCount, false)
        {
        }

        /// <summary>
        /// With share = true the section is a view: its signals are meant to be set with
        /// SetSignalShare, and releasing it never touches the sections it refers to.
        /// </summary>
        public EventSection(int signalCount, bool share)
        {
            if (signalCount < 0)
            {
                throw new ArgumentOutOfRangeException("signalCount");
            }
            m_SignalCount = signalCount;
            m_Capacity = MemoryManage.GetCapacity();
            m_Count = 0;
            m_IsShare = share;
            m_RefSection = new EventSection[signalCount];
            m_RefSignal = new int[signalCount];
        }

        #endregion

        #region "member property"

        /// <summary>
        /// Number of valid events. Setting more than Capacity grows Capacity to match.
        /// </summary>
        public int Count
        {
            get
            {
                return m_Count;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                if (value > m_Capacity)
                {
                    Capacity = value;
                }
                m_Count = value;
            }
        }

        /// <summary>
        /// Room for events. Lowering it below Count drops the events beyond it.
        /// </summary>
        public int Capacity
        {
            get
            {
                return m_Capacity;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                if (value == m_Capacity)
                {
                    return;
                }
                if (m_Data != null)
                {
                    float[] data = new float[(long)value * m_SignalCount];
                    int keep = Math.Min(value, m_Capacity);
                    Array.Copy(m_Data, data, (long)keep * m_SignalCount);
                    m_Data = data;
                }
                m_Capacity = value;
                if (m_Count > value)
                {
                    m_Count = value;
                }
            }
        }

        /// <summary>
        /// Number of signals of each event. Growing it appends own signals (reading 0); shrinking
        /// it drops the last signals.
        /// </summary>
        public int SignalCount
        {
            get
            {
                return m_SignalCount;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                while (m_SignalCount < value)
                {
                    InsertSignalAt(m_SignalCount, null, 0);
                }
                while (m_SignalCount > value)
                {
                    RemoveSignalAt(m_SignalCount - 1);
                }
            }
        }

        /// <summary>
        /// Value of signal signalIndex of event eventIndex (0 &lt;= eventIndex &lt; Count).
        /// A shared signal reads and writes the section it refers to.
        /// </summary>
        public float this[int eventIndex, int signalIndex]
        {
            get
            {
                CheckIndex(eventIndex, signalIndex);
                return GetValue(eventIndex, signalIndex);
            }
            set
            {
                CheckIndex(eventIndex, signalIndex);
                SetValue(eventIndex, signalIndex, value);
            }
        }

        #endregion

        #region "member function"

        /// <summary>
        /// Makes signal signalIndex of this section refer to signal signalIndexSource of source.
        /// </summary>
        public void SetSignalShare(int signalIndex, int signalIndexSource, EventSection source)
        {
            if (signalIndex < 0 || signalIndex >= m_SignalCount)
            {
                throw new ArgumentOutOfRangeException("signalIndex");
            }
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (signalIndexSource < 0 || signalIndexSource >= source.m_SignalCount)
            {
                throw new ArgumentOutOfRangeException("signalIndexSource");
            }
            // A source signal that is itself shared is followed to the section that owns the
            // values, so this section stays valid when the source view is released.
            while (source.m_RefSection[signalIndexSource] != null)
            {
                int next = source.m_RefSignal[signalIndexSource];
                source = source.m_RefSection[signalIndexSource];
                signalIndexSource = next;
            }
            m_RefSection[signalIndex] = source;
            m_RefSignal[signalIndex] = signalIndexSource;
        }

        /// <summary>
        /// Inserts an own signal at signalIndex (0..SignalCount); all its values are 0 and the
        /// signals from signalIndex on move up by one.
        /// </summary>
        public void InsertSignal(int signalIndex)
        {
            InsertSignalAt(signalIndex, null, 0);
        }

        /// <summary>
        /// Inserts at signalIndex a signal that refers to signal signalIndexSource of source.
        /// </summary>
        public void InsertSignalRef(int signalIndex, int signalIndexSource, EventSection source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            InsertSignalAt(signalIndex, source, signalIndexSource);
        }

        /// <summary>
        /// Removes the signal at signalIndex; the signals after it move down by one.
        /// </summary>
        public void RemoveSignal(int signalIndex)
        {
            RemoveSignalAt(signalIndex);
        }

        /// <summary>
        /// Removes the (shared) signal at signalIndex without touching the section it refers to.
        /// </summary>
        public void RemoveSignalRef(int signalIndex)
        {
            RemoveSignalAt(signalIndex);
        }

        /// <summary>
        /// Frees the own values; Count becomes 0. Shared signals stay linked.
        /// </summary>
        public void Release()
        {
            m_Data = null;
            m_Count = 0;
        }

        /// <summary>
        /// Frees the own values and unlinks every shared signal; Count becomes 0.
        /// </summary>
        public void Destroy()
        {
            Release();
            for (int i = 0; i < m_SignalCount; i++)
            {
                m_RefSection[i] = null;
                m_RefSignal[i] = 0;
            }
        }

        #endregion

        #region "internal member"

        internal bool IsShare
        {
            get
            {
                return m_IsShare;
            }
        }

        internal bool IsSignalShared(int signalIndex)
        {
            return m_RefSection[signalIndex] != null;
        }

        /// <summary>
        /// Reads without checking against Count (only against Capacity).
        /// </summary>
        internal float GetValue(int eventIndex, int signalIndex)
        {
            EventSection source = m_RefSection[signalIndex];
            if (source != null)
            {
                return source.GetValue(eventIndex, m_RefSignal[signalIndex]);
            }
            if (m_Data == null || eventIndex >= m_Capacity)
            {
                return 0f;
            }
            return m_Data[(long)eventIndex * m_SignalCount + signalIndex];
        }

        internal void SetValue(int eventIndex, int signalIndex, float value)
        {
            EventSection source = m_RefSection[signalIndex];
            if (source != null)
            {
                source.SetValue(eventIndex, m_RefSignal[signalIndex], value);
                return;
            }
            if (eventIndex >= m_Capacity)
            {
                throw new ArgumentOutOfRangeException("eventIndex");
            }
            EnsureData();
            m_Data[(long)eventIndex * m_SignalCount + signalIndex] = value;
        }

        /// <summary>
        /// Turns a shared signal into an own one holding a copy of the current values, so that
        /// writing it can no longer change the section it referred to.
        /// </summary>
        internal void MakeSignalOwn(int signalIndex)
        {
            EventSection source = m_RefSection[signalIndex];
            if (source == null)
            {
                return;
            }
            int sourceSignal = m_RefSignal[signalIndex];
            m_RefSection[signalIndex] = null;
            m_RefSignal[signalIndex] = 0;
            EnsureData();
            for (int e = 0; e < m_Count; e++)
            {
                m_Data[(long)e * m_SignalCount + signalIndex] = source.GetValue(e, sourceSignal);
            }
        }

        /// <summary>
        /// Drops the first eventCount events: own values move down, Count shrinks. Shared signals
        /// are not moved here; they follow the section they refer to.
        /// </summary>
        internal void RemoveFirstEvents(int eventCount)
        {
            if (eventCount <= 0)
            {
                return;
            }
            if (eventCount >= m_Count)
            {
                m_Count = 0;
                return;
            }
            if (m_Data != null)
            {
                long droppedValues = (long)eventCount * m_SignalCount;
                long keptValues = (long)(m_Count - eventCount) * m_SignalCount;
                Array.Copy(m_Data, droppedValues, m_Data, 0, keptValues);
                Array.Clear(m_Data, (int)keptValues, (int)droppedValues);
            }
            m_Count -= eventCount;
        }

        #endregion

        #region "private method"

        private void CheckIndex(int eventIndex, int signalIndex)
        {
            if (eventIndex < 0 || eventIndex >= m_Count)
            {
                throw new ArgumentOutOfRangeException("eventIndex");
            }
            if (signalIndex < 0 || signalIndex >= m_SignalCount)
            {
                throw new ArgumentOutOfRangeException("signalIndex");
            }
        }

        private void EnsureData()
        {
            if (m_Data == null)
            {
                m_Data = new float[(long)m_Capacity * m_SignalCount];
            }
        }

        private void InsertSignalAt(int signalIndex, EventSection source, int signalIndexSource)
        {
            if (signalIndex < 0 || signalIndex > m_SignalCount)
            {
                throw new ArgumentOutOfRangeException("signalIndex");
            }
            if (source != null && (signalIndexSource < 0 || signalIndexSource >= source.m_SignalCount))
            {
                throw new ArgumentOutOfRangeException("signalIndexSource");
            }
            int oldCount = m_SignalCount;
            int newCount = oldCount + 1;
            if (m_Data != null)
            {
                float[] data = new float[(long)m_Capacity * newCount];
                for (long e = 0; e < m_Capacity; e++)
                {
                    long src = e * oldCount;
                    long dst = e * newCount;
                    Array.Copy(m_Data, src, data, dst, signalIndex);
                    Array.Copy(m_Data, src + signalIndex, data, dst + signalIndex + 1, oldCount - signalIndex);
                }
                m_Data = data;
            }
            EventSection[] refSection = new EventSection[newCount];
            int[] refSignal = new int[newCount];
            Array.Copy(m_RefSection, 0, refSection, 0, signalIndex);
            Array.Copy(m_RefSignal, 0, refSignal, 0, signalIndex);
            Array.Copy(m_RefSection, signalIndex, refSection, signalIndex + 1, oldCount - signalIndex);
            Array.Copy(m_RefSignal, signalIndex, refSignal, signalIndex + 1, oldCount - signalIndex);
            refSection[signalIndex] = source;
            refSignal[signalIndex] = source != null ? signalIndexSource : 0;
            m_RefSection = refSection;
            m_RefSignal = refSignal;
            m_SignalCount = newCount;
        }

        private void RemoveSignalAt(int signalIndex)
        {
            if (signalIndex < 0 || signalIndex >= m_SignalCount)
            {
                throw new ArgumentOutOfRangeException("signalIndex");
            }
            int oldCount = m_SignalCount;
            int newCount = oldCount - 1;
            if (m_Data != null)
            {
                float[] data = new float[(long)m_Capacity * newCount];
                for (long e = 0; e < m_Capacity; e++)
                {
                    long src = e * oldCount;
                    long dst = e * newCount;
                    Array.Copy(m_Data, src, data, dst, signalIndex);
                    Array.Copy(m_Data, src + signalIndex + 1, data, dst + signalIndex, newCount - signalIndex);
                }
                m_Data = data;
            }
            EventSection[] refSection = new EventSection[newCount];
            int[] refSignal = new int[newCount];
            Array.Copy(m_RefSection, 0, refSection, 0, signalIndex);
            Array.Copy(m_RefSignal, 0, refSignal, 0, signalIndex);
            Array.Copy(m_RefSection, signalIndex + 1, refSection, signalIndex, newCount - signalIndex);
            Array.Copy(m_RefSignal, signalIndex + 1, refSignal, signalIndex, newCount - signalIndex);
            m_RefSection = refSection;
            m_RefSignal = refSignal;
            m_SignalCount = newCount;
        }

        #endregion
    }
}
