/*
 * Generic item store: an ordered list of items with one current item; an added item becomes the
 * current one. Adding, deleting and changing the current item notify the observers with the
 * message ids the derived class gives. The store is itself an observer of the items it holds,
 * so they can report to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using CMN_Patterns.Observer;
using CMN_Patterns.TimeStamp;

namespace CMN_DataManage
{
    /// <summary>
    /// An ordered item list with a current item, observed by its observers.
    /// </summary>
    public interface IDataManage<T> : ISubject, IObserver, ITimeStamp
    {
        /// <summary>
        /// The current item; null when there is none.
        /// </summary>
        T Current { get; set; }
        /// <summary>
        /// The item being edited, kept for the caller.
        /// </summary>
        T EditObject { get; set; }
        /// <summary>
        /// Number of items.
        /// </summary>
        int DataCount { get; }
        /// <summary>
        /// Set when the list changed.
        /// </summary>
        bool DataChanged { get; set; }
        /// <summary>
        /// Lock object of the list.
        /// </summary>
        object ObjSync { get; }
        /// <summary>
        /// Item at the index; null outside the list.
        /// </summary>
        T GetDatabyIndex(int index);
        /// <summary>
        /// Index of the item; -1 when not in the list.
        /// </summary>
        int IndexOf(T item);
        /// <summary>
        /// True when the item is in the list.
        /// </summary>
        bool Contains(T item);
        /// <summary>
        /// True when the item is not null and in the list.
        /// </summary>
        bool IsExist(T item);
        /// <summary>
        /// A new list with the items.
        /// </summary>
        List<T> CopyDataList();
        /// <summary>
        /// Adds the item at the end and makes it current.
        /// </summary>
        void Add(T item);
        /// <summary>
        /// Adds the items in order.
        /// </summary>
        void AddList(List<T> listItem);
        /// <summary>
        /// Inserts the item at the index and makes it current.
        /// </summary>
        void Insert(int index, T item);
        /// <summary>
        /// Item with the unique id.
        /// </summary>
        T Find(string objUID);
        /// <summary>
        /// First item that matches.
        /// </summary>
        T Find(Predicate<T> match);
        /// <summary>
        /// Item with the object id.
        /// </summary>
        T FindByObjectID(UInt32 objectID);
        /// <summary>
        /// Index of the first item that matches; -1 when none does.
        /// </summary>
        int FindIndex(Predicate<T> match);
        /// <summary>
        /// All items that match.
        /// </summary>
        List<T> FindAll(Predicate<T> match);
        /// <summary>
        /// All items of the group.
        /// </summary>
        List<T> FindByGroupID(UInt32 groupID);
        /// <summary>
        /// Sorts the list.
        /// </summary>
        void Sort(IComparer<T> comparer);
        /// <summary>
        /// Removes the item.
        /// </summary>
        void Delete(T item);
        /// <summary>
        /// Removes the items.
        /// </summary>
        void DeleteList(List<T> listItem);
        /// <summary>
        /// Removes every item.
        /// </summary>
        void DeleteAll();
        /// <summary>
        /// Empties the list without notifying.
        /// </summary>
        void Clear();
        /// <summary>
        /// Takes the items and the current item of another store.
        /// </summary>
        void Copy(IDataManage<T> dataManageRef);
        /// <summary>
        /// Writes the items to the stream.
        /// </summary>
        void Serialize(IFormatter formatter, Stream stream);
        /// <summary>
        /// Reads the items from the stream.
        /// </summary>
        void Deserialize(IFormatter formatter, Stream stream);
    }

    /// <summary>
    /// List-backed IDataManage; derived classes give the message ids.
    /// </summary>
    [Serializable]
    public class DataManage<T> : Subject, IDataManage<T> where T : class, ISubject
    {
        #region "private variable"

        private List<T> m_listData = new List<T>();
        protected T m_Current;
        private TimeStamp m_timeStamp = new TimeStamp();
        [NonSerialized]
        private object m_objSync = new object();

        #endregion

        #region "property"

        /// <summary>
        /// Message sent when the current item changes; 0 here.
        /// </summary>
        public virtual int MsgCurrentChange { get { return 0; } }
        /// <summary>
        /// Message sent when an item is added; 0 here.
        /// </summary>
        public virtual int MsgDataAdd { get { return 0; } }
        /// <summary>
        /// Message sent when an item is deleted; 0 here.
        /// </summary>
        public virtual int MsgDataDelete { get { return 0; } }
        /// <summary>
        /// Message sent when all items are deleted; 0 here.
        /// </summary>
        public virtual int MsgDataDeleteAll { get { return 0; } }

        /// <summary>
        /// Lock object of the list, made again after deserialization.
        /// </summary>
        public object ObjSync
        {
            get
            {
                if (m_objSync == null)
                {
                    m_objSync = new object();
                }
                return m_objSync;
            }
        }

        /// <summary>
        /// Time of the last change of the list.
        /// </summary>
        public TimeStamp TimeStamp { get { return m_timeStamp; } }

        /// <summary>
        /// Set when the list changed.
        /// </summary>
        public bool DataChanged { get; set; }

        /// <summary>
        /// The item being edited, kept for the caller.
        /// </summary>
        public T EditObject { get; set; }

        /// <summary>
        /// The current item; setting another one sends MsgCurrentChange.
        /// </summary>
        public virtual T Current
        {
            get { return m_Current; }
            set
            {
                if (ReferenceEquals(m_Current, value))
                {
                    return;
                }
                m_Current = value;
                Notify(MsgCurrentChange, value);
            }
        }

        /// <summary>
        /// Number of items.
        /// </summary>
        public int DataCount { get { return m_listData.Count; } }

        #endregion

        #region "public method"

        /// <summary>
        /// Item at the index; null outside the list.
        /// </summary>
        public T GetDatabyIndex(int index)
        {
            return index >= 0 && index < m_listData.Count ? m_listData[index] : null;
        }

        /// <summary>
        /// Index of the item; -1 when not in the list.
        /// </summary>
        public int IndexOf(T item)
        {
            return m_listData.IndexOf(item);
        }

        /// <summary>
        /// True when the item is in the list.
        /// </summary>
        public bool Contains(T item)
        {
            return m_listData.Contains(item);
        }

        /// <summary>
        /// True when the item is not null and in the list.
        /// </summary>
        public bool IsExist(T item)
        {
            return item != null && Contains(item);
        }

        /// <summary>
        /// A new list with the items.
        /// </summary>
        public List<T> CopyDataList()
        {
            lock (ObjSync)
            {
                return new List<T>(m_listData);
            }
        }

        /// <summary>
        /// Adds the item at the end and makes it current.
        /// </summary>
        public virtual void Add(T item)
        {
            Insert(m_listData.Count, item);
        }

        /// <summary>
        /// Adds the items in order.
        /// </summary>
        public void AddList(List<T> listItem)
        {
            foreach (T item in listItem)
            {
                Add(item);
            }
        }

        /// <summary>
        /// Inserts the item, the index kept inside the list, without notifying.
        /// </summary>
        public void InsertWithoutNotify(int index, T item)
        {
            lock (ObjSync)
            {
                m_listData.Insert(Math.Max(0, Math.Min(index, m_listData.Count)), item);
            }
            DataChanged = true;
        }

        /// <summary>
        /// Removes the item without notifying.
        /// </summary>
        public void DeleteWithoutNotify(T item)
        {
            lock (ObjSync)
            {
                m_listData.Remove(item);
            }
            DataChanged = true;
        }

        /// <summary>
        /// Adds the item at the end and sends the given message; the current item stays.
        /// </summary>
        public void Add(T item, int nMsgNotify)
        {
            InsertWithoutNotify(m_listData.Count, item);
            m_timeStamp.Modify();
            Notify(nMsgNotify, item);
        }

        /// <summary>
        /// Inserts the item, observes it, sends MsgDataAdd and makes it current.
        /// </summary>
        public virtual void Insert(int index, T item)
        {
            InsertWithoutNotify(index, item);
            item.Attach(this);
            m_timeStamp.Modify();
            Notify(MsgDataAdd, item);
            Current = item;
        }

        /// <summary>
        /// Item with the unique id; null here.
        /// </summary>
        public virtual T Find(string objUID)
        {
            return null;
        }

        /// <summary>
        /// First item that matches.
        /// </summary>
        public T Find(Predicate<T> match)
        {
            return m_listData.Find(match);
        }

        /// <summary>
        /// Item with the object id; null here.
        /// </summary>
        public virtual T FindByObjectID(UInt32 objectID)
        {
            return null;
        }

        /// <summary>
        /// Index of the first item that matches; -1 when none does.
        /// </summary>
        public int FindIndex(Predicate<T> match)
        {
            return m_listData.FindIndex(match);
        }

        /// <summary>
        /// All items that match.
        /// </summary>
        public List<T> FindAll(Predicate<T> match)
        {
            return m_listData.FindAll(match);
        }

        /// <summary>
        /// All items of the group.
        /// </summary>
        public List<T> FindByGroupID(UInt32 groupID)
        {
            return m_listData.FindAll(item => item.GroupID == groupID);
        }

        /// <summary>
        /// Sorts the list.
        /// </summary>
        public void Sort(IComparer<T> comparer)
        {
            lock (ObjSync)
            {
                m_listData.Sort(comparer);
            }
            DataChanged = true;
            m_timeStamp.Modify();
        }

        /// <summary>
        /// Removes the item and sends MsgDataDelete; a current item removed leaves none current.
        /// </summary>
        public virtual void Delete(T item)
        {
            bool removed;
            lock (ObjSync)
            {
                removed = m_listData.Remove(item);
            }
            if (!removed)
            {
                return;
            }
            if (ReferenceEquals(m_Current, item))
            {
                m_Current = null;
            }
            DataChanged = true;
            m_timeStamp.Modify();
            Notify(MsgDataDelete, item);
        }

        /// <summary>
        /// Removes the items through Delete. It takes any sequence, so a derived class can
        /// declare its own DeleteList(List) and call this one as base.DeleteList.
        /// </summary>
        public void DeleteList(IEnumerable<T> listItem)
        {
            foreach (T item in new List<T>(listItem))
            {
                Delete(item);
            }
        }

        /// <summary>
        /// Removes every item and sends MsgDataDeleteAll.
        /// </summary>
        public virtual void DeleteAll()
        {
            Clear();
            DataChanged = true;
            m_timeStamp.Modify();
            Notify(MsgDataDeleteAll, null);
        }

        /// <summary>
        /// Empties the list without notifying.
        /// </summary>
        public void Clear()
        {
            lock (ObjSync)
            {
                m_listData.Clear();
            }
            m_Current = null;
        }

        /// <summary>
        /// Takes the items and the current item of another store.
        /// </summary>
        public virtual void Copy(IDataManage<T> dataManageRef)
        {
            Clear();
            for (int i = 0; i < dataManageRef.DataCount; i++)
            {
                m_listData.Add(dataManageRef.GetDatabyIndex(i));
            }
            m_Current = dataManageRef.Current;
            m_timeStamp.Modify();
        }

        /// <summary>
        /// Passes an item's message on to the observers.
        /// </summary>
        public virtual void Update(object subject, int nMsgNotify, object parameter)
        {
            Notify(nMsgNotify, parameter);
        }

        /// <summary>
        /// Writes the count and then each item.
        /// </summary>
        public virtual void Serialize(IFormatter formatter, Stream stream)
        {
            formatter.Serialize(stream, m_listData.Count);
            foreach (T item in m_listData)
            {
                formatter.Serialize(stream, item);
            }
        }

        /// <summary>
        /// Replaces the items with those read from the stream.
        /// </summary>
        public virtual void Deserialize(IFormatter formatter, Stream stream)
        {
            Clear();
            int count = (int)formatter.Deserialize(stream);
            for (int i = 0; i < count; i++)
            {
                m_listData.Add((T)formatter.Deserialize(stream));
            }
        }

        #endregion

        #region "IDataManage interface"

        void IDataManage<T>.DeleteList(List<T> listItem)
        {
            DeleteList(listItem);
        }

        #endregion
    }
}
