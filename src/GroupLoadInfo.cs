/*
 * Per-group record used by CTG_TubeLoadManage: a GroupID and the TubeLoadInfo entries of its
 * loaded tubes. Entries are kept newest-first, so index 0 is the most recently loaded or used tube
 * and the tail is the first eviction candidate. Tubes are matched by reference.
 */
using System.Collections.Generic;

namespace EldaTec
{
    class GroupLoadInfo
    {
        public uint GroupID
        {
            get;
            set;
        }

        public List<TubeLoadInfo> ListTubeLoadInfo { get; set; }

        public GroupLoadInfo()
        {
            GroupID = 0;
            ListTubeLoadInfo = new List<TubeLoadInfo>();
        }

        /// <summary>
        /// Adds a fresh entry with a refreshed stamp at the head without checking for an existing
        /// one. CollectRun calls IsExistTube first to avoid a second entry.
        /// </summary>
        public void LoadTube(ITube tube)
        {
            TubeLoadInfo tubeLoadInfo = new TubeLoadInfo();
            tubeLoadInfo.Tube = tube;
            tubeLoadInfo.TimeStamp.Modify();
            if (ListTubeLoadInfo.Count == 0)
            {
                ListTubeLoadInfo.Add(tubeLoadInfo);
            }
            else
            {
                ListTubeLoadInfo.Insert(0, tubeLoadInfo);
            }
        }

        public bool UseTube(ITube tube)
        {
            int nTubeCount = ListTubeLoadInfo.Count;
            for (int i = 0; i < nTubeCount; i++)
            {
                TubeLoadInfo tubeLoadInfo = ListTubeLoadInfo[i];
                if (tube == tubeLoadInfo.Tube)
                {
                    // A found tube moves to the head unless it is already there, then its stamp is
                    // refreshed. Returns false when the tube is absent.
                    if (nTubeCount > 1 && i != 0)
                    {
                        ListTubeLoadInfo.RemoveAt(i);
                        ListTubeLoadInfo.Insert(0, tubeLoadInfo);
                    }
                    tubeLoadInfo.TimeStamp.Modify();
                    return true;
                }
            }
            return false;
        }

        public bool UnloadTube(ITube tube)
        {
            int nTubeCount = ListTubeLoadInfo.Count;
            for (int i = 0; i < nTubeCount; i++)
            {
                TubeLoadInfo tubeLoadInfo = ListTubeLoadInfo[i];
                if (tube == tubeLoadInfo.Tube)
                {
                    // Removes only the first matching entry and returns at once, so the loop never
                    // reads past the shortened list.
                    ListTubeLoadInfo.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        public bool IsExistTube(ITube tube)
        {
            int nTubeCount = ListTubeLoadInfo.Count;
            for (int i = 0; i < nTubeCount; i++)
            {
                TubeLoadInfo tubeLoadInfo = ListTubeLoadInfo[i];
                if (tube == tubeLoadInfo.Tube)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
