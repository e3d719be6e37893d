/*
 * Tracks which tubes have changed since they were last saved and removes the summary files of
 * deleted tubes. A saved tube gets a timestamp snapshot in a dictionary; IsNeedSave compares that
 * snapshot with the tube's current TimeStamp. Deleting a tube drops its snapshot and queues it,
 * and DeleteTubeFile later removes its file unless a still-tracked tube uses the same file name.
 * The dictionary is locked on every access; the delete queue is not.
 */
using CMN_Patterns.TimeStamp;
using CTG_Tube_RDC;
using System.Collections.Generic;
using System.Linq;

namespace EldaTec
{
    /// <summary>
    /// CTG_TubeFileManage, 文件和实验管显示和对象之间的接口实现
    /// </summary>
    class CTG_TubeFileManage : ITubeFileManage
    {
        /// <summary>
        /// 实验管的实现对象
        /// </summary>
        private ITubeManage TubeManage
        {
            get { return m_TubeManage; }
            set { m_TubeManage = value; }
        }

        /// <summary>
        /// 实验管功能实现对象
        /// </summary>
        private ITubeManage m_TubeManage = EldaTec_Factory.CreateTubeManage();

        /// <summary>
        /// 参与保存的实验管的时间戳
        /// </summary>
        private Dictionary<ITube, TimeStamp> m_dicSaveTubeTimeStamp = new Dictionary<ITube, TimeStamp>();

        /// <summary>
        /// 待删除的实验管列表
        /// </summary>
        private List<ITube> m_listTubeDelete = new List<ITube>();

        /// <summary>
        /// 删除实验管对象
        /// </summary>
        /// <param name="listTube">实验管对象列表</param>
        public void DeleteListTube(List<ITube> listTube)
        {
            foreach (ITube tube in listTube)
            {
                RemoveTubeTimeStamp(tube);
                // Deleted tubes lose their snapshot first, so their files no longer count as in
                // use when DeleteTubeFile runs.
                m_listTubeDelete.Add(tube);
            }
        }

        /// <summary>
        /// 删除实验管对象
        /// </summary>
        /// <param name="tube">实验管对象</param>
        public void DeleteTube(ITube tube)
        {
            RemoveTubeTimeStamp(tube);
            m_listTubeDelete.Add(tube);
        }

        /// <summary>
        /// 记录实验管对象的时间戳
        /// </summary>
        public void RecordTubeTimeStamp(ITube tube)
        {
            lock (m_dicSaveTubeTimeStamp)
            {
                // Stores a new TimeStamp built from the tube's current one instead of the tube's
                // own object, and overwrites any earlier snapshot of the same tube.
                m_dicSaveTubeTimeStamp[tube] = new TimeStamp(tube.TimeStamp);
            }
        }

        /// <summary>
        /// 删除实验管的时间戳
        /// </summary>
        public void RemoveTubeTimeStamp(ITube tube)
        {
            lock (m_dicSaveTubeTimeStamp)
            {
                if (m_dicSaveTubeTimeStamp.ContainsKey(tube))
                {
                    m_dicSaveTubeTimeStamp.Remove(tube);
                }
            }
        }

        /// <summary>
        /// 验管对象是否改变
        /// </summary>
        public bool IsNeedSave(ITube tube)
        {
            // Returns true for untracked tubes, a null snapshot, or a snapshot older than the
            // tube; e.g. recorded at 5 and then edited to 6, 5 >= 6 fails, so the tube needs
            // saving.
            lock (m_dicSaveTubeTimeStamp)
            {
                if (m_dicSaveTubeTimeStamp.ContainsKey(tube))
                {
                    TimeStamp ts = m_dicSaveTubeTimeStamp[tube];
                    if (ts != null && ts >= tube.TimeStamp)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 清空记录时间戳的列表
        /// </summary>
        public void Clear()
        {
            lock (m_dicSaveTubeTimeStamp)
            {
                m_dicSaveTubeTimeStamp.Clear();
            }
            m_listTubeDelete.Clear();
        }

        /// <summary>
        /// True when any tracked tube has the same summary file name, compared ignoring case.
        /// </summary>
        private bool IsTubeFileInUsed(string tubeFile)
        {
            List<ITube> list = null;
            lock (m_dicSaveTubeTimeStamp)
            {
                // Keys are copied under the lock so the file-name calls below run without holding
                // it.
                list = m_dicSaveTubeTimeStamp.Keys.ToList();
            }

            foreach (ITube key in list)
            {
                string fileName = key.GetTubeSummaryFileName();
                if (string.Compare(tubeFile, fileName, System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        public void DeleteTubeFile(string path)
        {
            foreach (ITube tube in m_listTubeDelete)
            {
                string fileName = tube.GetTubeSummaryFileName();
                // Tubes with an empty summary file name are skipped entirely, including their
                // reacquired files.
                if (fileName != string.Empty)
                {
                    string file = path + @"\" + fileName;
                    // The file stays on disk when another tracked tube still refers to it; the
                    // reacquired files are removed either way.
                    if (System.IO.File.Exists(file) && !IsTubeFileInUsed(fileName))
                    {
                        System.IO.File.Delete(file);
                    }

                    m_TubeManage.DeleteReacquiredFiles(tube);
                }
            }
            // The queue is emptied after one pass, so each deleted tube is processed once.
            m_listTubeDelete.Clear();
        }

        public bool IsContain(ITube tube)
        {
            lock (m_dicSaveTubeTimeStamp)
            {
                if (m_dicSaveTubeTimeStamp.ContainsKey(tube))
                {
                    return true;
                }
            }
            return false;
        }

        public void UpdateSaveTubeTimeStamp()
        {
            List<ITube> list;
            lock (m_dicSaveTubeTimeStamp)
            {
                // Refreshes every tracked tube's snapshot to its current TimeStamp, so afterwards
                // IsNeedSave reports no tracked tube as changed until it is edited again.
                list = m_dicSaveTubeTimeStamp.Keys.ToList();
                foreach (ITube key in list)
                {
                    m_dicSaveTubeTimeStamp[key] = new TimeStamp(key.TimeStamp);
                }
            }
            // Pending deletions are dropped here without deleting their files.
            m_listTubeDelete.Clear();
        }
    }
}
