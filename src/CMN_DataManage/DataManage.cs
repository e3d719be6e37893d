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
    public interface IDataManage<T> : ISubject, IObserver, ITimeStamp
    {
        T Current { get; set; }
        T EditObject { get; set; }
        int DataCount { get; }
        bool DataChanged { get; set; }
        object ObjSync { get; }
        T GetDatabyIndex(int index);
        int IndexOf(T item);
        bool Contains(T item);
        bool IsExist(T item);
        List<T> CopyDataList();
        void Add(T item);
        void AddList(List<T> listItem);
        void Insert(int index, T item);
        T Find(string objUID);
        T Find(Predicate<T> match);
        T FindByObjectID(UInt32 objectID);
        int FindIndex(Predicate<T> match);
        List<T> FindAll(Predicate<T> match);
        List<T> FindByGroupID(UInt32 groupID);
        void Sort(IComparer<T> comparer);
        void Delete(T item);
        void DeleteList(List<T> listItem);
        void DeleteAll();
        void Clear();
        void Copy(IDataManage<T> dataManageRef);
        void Serialize(IFormatter formatter, Stream stream);
        void Deserialize(IFormatter formatter, Stream stream);
    }

    [Serializable]
    public class DataManage<T> : Subject, IDataManage<T> where T : class, ISubject
    {
        private List<T> m_listData = new List<T>();
        protected T m_Current;
        private TimeStamp m_timeStamp = new TimeStamp();
        [NonSerialized]
        private object m_objSync = new object();

        public virtual int MsgCurrentChange { get { return 0; } }
        public virtual int MsgDataAdd { get { return 0; } }
        public virtual int MsgDataDelete { get { return 0; } }
        public virtual int MsgDataDeleteAll { get { return 0; } }

        public object ObjSync
        {
            get
            {
                if (m_objSync == null) m_objSync = new object();
                return m_objSync;
            }
        }

        public TimeStamp TimeStamp { get { return m_timeStamp; } }

        public bool DataChanged { get; set; }

        public T EditObject { get; set; }

        public virtual T Current
        {
            get { return m_Current; }
            set
            {
                if (ReferenceEquals(m_Current, value)) return;
                m_Current = value;
                Notify(MsgCurrentChange, value);
            }
        }

        public int DataCount { get { return m_listData.Count; } }

        public T GetDatabyIndex(int index)
        {
            return index >= 0 && index < m_listData.Count ? m_listData[index] : null;
        }

        public int IndexOf(T item)
        {
            return m_listData.IndexOf(item);
        }

        public bool Contains(T item)
        {
            return m_listData.Contains(item);
        }

        public bool IsExist(T item)
        {
            return item != null && Contains(item);
        }

        public List<T> CopyDataList()
        {
            lock (ObjSync)
            {
                return new List<T>(m_listData);
            }
        }

        public virtual void Add(T item)
        {
            Insert(m_listData.Count, item);
        }

        public void AddList(List<T> listItem)
        {
            foreach (T item in listItem)
            {
                Add(item);
            }
        }

        public void InsertWithoutNotify(int index, T item)
        {
            lock (ObjSync)
            {
                m_listData.Insert(Math.Max(0, Math.Min(index, m_listData.Count)), item);
            }
            DataChanged = true;
        }

        public void DeleteWithoutNotify(T item)
        {
            lock (ObjSync)
            {
                m_listData.Remove(item);
            }
            DataChanged = true;
        }

        public void Add(T item, int nMsgNotify)
        {
            InsertWithoutNotify(m_listData.Count, item);
            m_timeStamp.Modify();
            Notify(nMsgNotify, item);
        }

        public virtual void Insert(int index, T item)
        {
            InsertWithoutNotify(index, item);
            item.Attach(this);
            m_timeStamp.Modify();
            Notify(MsgDataAdd, item);
            Current = item;
        }

        public virtual T Find(string objUID)
        {
            return null;
        }

        public T Find(Predicate<T> match)
        {
            return m_listData.Find(match);
        }

        public virtual T FindByObjectID(UInt32 objectID)
        {
            return null;
        }

        public int FindIndex(Predicate<T> match)
        {
            return m_listData.FindIndex(match);
        }

        public List<T> FindAll(Predicate<T> match)
        {
            return m_listData.FindAll(match);
        }

        public List<T> FindByGroupID(UInt32 groupID)
        {
            return m_listData.FindAll(item => item.GroupID == groupID);
        }

        public void Sort(IComparer<T> comparer)
        {
            lock (ObjSync)
            {
                m_listData.Sort(comparer);
            }
            DataChanged = true;
            m_timeStamp.Modify();
        }

        public virtual void Delete(T item)
        {
            bool removed;
            lock (ObjSync)
            {
                removed = m_listData.Remove(item);
            }
            if (!removed) return;
            if (ReferenceEquals(m_Current, item)) m_Current = null;
            DataChanged = true;
            m_timeStamp.Modify();
            Notify(MsgDataDelete, item);
        }

        public virtual void DeleteList(List<T> listItem)
        {
            foreach (T item in new List<T>(listItem))
            {
                Delete(item);
            }
        }

        public virtual void DeleteAll()
        {
            Clear();
            DataChanged = true;
            m_timeStamp.Modify();
            Notify(MsgDataDeleteAll, null);
        }

        public void Clear()
        {
            lock (ObjSync)
            {
                m_listData.Clear();
            }
            m_Current = null;
        }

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

        public virtual void Update(object subject, int nMsgNotify, object parameter)
        {
            Notify(nMsgNotify, parameter);
        }

        public virtual void Serialize(IFormatter formatter, Stream stream)
        {
            formatter.Serialize(stream, m_listData.Count);
            foreach (T item in m_listData)
            {
                formatter.Serialize(stream, item);
            }
        }

        public virtual void Deserialize(IFormatter formatter, Stream stream)
        {
            Clear();
            int count = (int)formatter.Deserialize(stream);
            for (int i = 0; i < count; i++)
            {
                m_listData.Add((T)formatter.Deserialize(stream));
            }
        }
    }
}
