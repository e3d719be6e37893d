/*
 * Observer pattern: a subject has a unique object id and a group id, keeps its observers and sends each of them a message id and a
 * parameter. AllowNotify switches the sending off for every subject for a while without losing the
 * observers.
 */
using System;
using System.Collections.Generic;

namespace CMN_Patterns.Observer
{
    public interface IObserver
    {
        void Update(object subject, int nMsgNotify, object parameter);
    }

    public interface ISubject
    {
        UInt32 ObjectID { get; }
        UInt32 GroupID { get; set; }
        bool CheckObserver(IObserver observer);
        void DetachAll();
        void Attach(IObserver observer);
        void Detach(IObserver observer);
        void Notify(int nMsgNotify, object parameter = null);
    }

    [Serializable]
    public class Subject : ISubject
    {
        [NonSerialized]
        private List<IObserver> m_listObserver = new List<IObserver>();

        private static volatile bool s_allowNotify = true;
        private static int s_lastObjectID;
        private UInt32 m_objectID = (UInt32)System.Threading.Interlocked.Increment(ref s_lastObjectID);

        public UInt32 ObjectID { get { return m_objectID; } }

        public UInt32 GroupID { get; set; }

        public static bool AllowNotify
        {
            get { return s_allowNotify; }
            set { s_allowNotify = value; }
        }

        public void Attach(IObserver observer)
        {
            if (m_listObserver == null) m_listObserver = new List<IObserver>();
            if (observer != null && !m_listObserver.Contains(observer)) m_listObserver.Add(observer);
        }

        public void Detach(IObserver observer)
        {
            if (m_listObserver != null) m_listObserver.Remove(observer);
        }

        public void DetachAll()
        {
            if (m_listObserver != null) m_listObserver.Clear();
        }

        public bool CheckObserver(IObserver observer)
        {
            return m_listObserver != null && m_listObserver.Contains(observer);
        }

        public void Notify(int nMsgNotify, object parameter = null)
        {
            if (!AllowNotify || m_listObserver == null) return;
            foreach (IObserver observer in m_listObserver.ToArray())
            {
                observer.Update(this, nMsgNotify, parameter);
            }
        }
    }
}
