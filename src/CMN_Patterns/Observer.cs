/*
 * Observer pattern: a subject has a unique object id and a group id, keeps its observers and sends each of them a message id and a
 * parameter. AllowNotify switches the sending off for every subject for a while without losing the
 * observers.
 */
using System;
using System.Collections.Generic;

namespace CMN_Patterns.Observer
{
    /// <summary>
    /// Receives the messages of the subjects it is attached to.
    /// </summary>
    public interface IObserver
    {
        /// <summary>
        /// Called by the subject with its message id and parameter.
        /// </summary>
        void Update(object subject, int nMsgNotify, object parameter);
    }

    /// <summary>
    /// Sends messages to its attached observers.
    /// </summary>
    public interface ISubject
    {
        /// <summary>
        /// Id unique to the object within the process.
        /// </summary>
        UInt32 ObjectID { get; }
        /// <summary>
        /// Id of the group the object belongs to.
        /// </summary>
        UInt32 GroupID { get; set; }
        /// <summary>
        /// True when the observer is attached.
        /// </summary>
        bool CheckObserver(IObserver observer);
        /// <summary>
        /// Detaches every observer.
        /// </summary>
        void DetachAll();
        /// <summary>
        /// Attaches the observer once.
        /// </summary>
        void Attach(IObserver observer);
        /// <summary>
        /// Detaches the observer.
        /// </summary>
        void Detach(IObserver observer);
        /// <summary>
        /// Sends the message to every attached observer.
        /// </summary>
        void Notify(int nMsgNotify, object parameter = null);
    }

    /// <summary>
    /// ISubject with a list of observers that is not serialized.
    /// </summary>
    [Serializable]
    public class Subject : ISubject
    {
        #region "private variable"

        [NonSerialized]
        private List<IObserver> m_listObserver = new List<IObserver>();

        private static volatile bool m_allowNotify = true;
        private static int m_lastObjectID;
        private UInt32 m_objectID = (UInt32)System.Threading.Interlocked.Increment(ref m_lastObjectID);

        #endregion

        #region "property"

        /// <summary>
        /// Id unique to the object within the process.
        /// </summary>
        public UInt32 ObjectID { get { return m_objectID; } }

        /// <summary>
        /// Id of the group the object belongs to.
        /// </summary>
        public UInt32 GroupID { get; set; }

        /// <summary>
        /// False stops Notify for every subject.
        /// </summary>
        public static bool AllowNotify
        {
            get { return m_allowNotify; }
            set { m_allowNotify = value; }
        }

        #endregion

        #region "public method"

        /// <summary>
        /// Attaches the observer once; null is ignored.
        /// </summary>
        public void Attach(IObserver observer)
        {
            if (m_listObserver == null)
            {
                m_listObserver = new List<IObserver>();
            }
            if (observer != null && !m_listObserver.Contains(observer))
            {
                m_listObserver.Add(observer);
            }
        }

        /// <summary>
        /// Detaches the observer.
        /// </summary>
        public void Detach(IObserver observer)
        {
            if (m_listObserver != null)
            {
                m_listObserver.Remove(observer);
            }
        }

        /// <summary>
        /// Detaches every observer.
        /// </summary>
        public void DetachAll()
        {
            if (m_listObserver != null)
            {
                m_listObserver.Clear();
            }
        }

        /// <summary>
        /// True when the observer is attached.
        /// </summary>
        public bool CheckObserver(IObserver observer)
        {
            return m_listObserver != null && m_listObserver.Contains(observer);
        }

        /// <summary>
        /// Sends the message to every attached observer unless AllowNotify is false.
        /// </summary>
        public void Notify(int nMsgNotify, object parameter = null)
        {
            if (!AllowNotify || m_listObserver == null)
            {
                return;
            }
            foreach (IObserver observer in m_listObserver.ToArray())
            {
                observer.Update(this, nMsgNotify, parameter);
            }
        }

        #endregion
    }
}
