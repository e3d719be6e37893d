/*
 * Tracks which tubes hold loaded data, grouped by GroupID, and keeps a running size total in
 * UsedMemorySize against LimitMemorySize. Both the group list and each group's tube list are kept
 * most-recent-first: new or used entries go to index 0, so eviction walks from the tail. The
 * AllowLoad* methods decide whether a tube or a set of tubes fits. When it does not, they free
 * tubes through the ReleaseTube callback, and their loops make progress only if that callback
 * leads to UnloadTube, which lowers UsedMemorySize and removes the entry. LoadTube/UnloadTube and
 * CollectRun/CollectStop keep the total in step with the lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using CMN_Patterns.Observer;

namespace EldaTec
{
    internal class CTG_TubeLoadManage : ITubeLoadManage
    {
        #region "private variable"

        /// <summary>
        /// Groups, ordered from most recently added or used to least. Each entry owns the
        /// TubeLoadInfo list for one GroupID, and every access locks on this list object.
        /// </summary>
        private List<GroupLoadInfo> m_ListLoadGroup;

        #endregion

        #region "contruction and destruction"

        public CTG_TubeLoadManage()
        {
            m_ListLoadGroup = new List<GroupLoadInfo>();

            UnloadUsedTube = false;
            UsedMemorySize = 0;
            // With a limit of 0, every AllowLoad* check for a positive size fails until a caller
            // sets LimitMemorySize.
            LimitMemorySize = 0;
            TubeCollecting = null;
            TubeLoading = null;
            TubeExporting = null;
            ListTubeLoading = null;
            
        }

        #endregion

        #region "private method"

        /// <summary>
        /// Matches on the tube's GroupID only. It returns the group even when this tube is not in
        /// it, and null when no group has that ID.
        /// </summary>
        private GroupLoadInfo FindByTube(ITube tube)
        {
            lock (m_ListLoadGroup)
            {
                uint groupID = tube.GroupID;
                for (int i = 0; i < m_ListLoadGroup.Count; i++)
                {
                    GroupLoadInfo item = m_ListLoadGroup[i];
                    if (item.GroupID == groupID)
                    {
                        return item;
                    }
                }
                return null;
            }
        }

        private GroupLoadInfo FindByGroupID(uint groupID)
        {
            lock (m_ListLoadGroup)
            {               
                for (int i = 0; i < m_ListLoadGroup.Count; i++)
                {
                    GroupLoadInfo item = m_ListLoadGroup[i];
                    if (item.GroupID == groupID)
                    {
                        return item;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the tail of the list, which is the group that has gone longest since being added
        /// or passed to UseGroup. Returns null when the list is empty.
        /// </summary>
        private GroupLoadInfo FindLastGroup()
        {
            lock (m_ListLoadGroup)
            {
                int nIndex = m_ListLoadGroup.Count - 1;
                if (nIndex >= 0)
                {
                    return m_ListLoadGroup[nIndex];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Looks only at the tail tube of each group, the one that group loaded or used longest
        /// ago, and returns the one with the smallest TimeStamp across all groups. Example: group
        /// tails stamped 7 and 4 return the tube stamped 4. Returns null when every group is empty.
        /// </summary>
        private TubeLoadInfo FindLastTube()
        {
            TubeLoadInfo tubeLoadInfo = null;
            lock (m_ListLoadGroup)
            {
                int nGrpIndex = m_ListLoadGroup.Count - 1;
                for (int i = nGrpIndex; i >= 0; i--)
                {
                    GroupLoadInfo groupLoadInfo = m_ListLoadGroup[i];
                    int nTubeIndex = groupLoadInfo.ListTubeLoadInfo.Count - 1;
                    if (nTubeIndex >= 0)
                    {
                        TubeLoadInfo item = groupLoadInfo.ListTubeLoadInfo[nTubeIndex];
                        if (tubeLoadInfo == null)
                        {
                            tubeLoadInfo = item;
                        }
                        else
                        {
                            if (item.TimeStamp < tubeLoadInfo.TimeStamp)
                            {
                                tubeLoadInfo = item;
                            }
                        }
                    }
                }
            }
            return tubeLoadInfo;
        }

        /// <summary>
        /// Finds the next eviction candidate after refTubeLoadInfo. Within each group it scans from
        /// the tail and takes the first tube whose TimeStamp exceeds the reference, then keeps the
        /// smallest such stamp across groups. Example: with reference 4, group A (tail first 3, 6,
        /// 9) offers 6 and group B offers 5, so the tube stamped 5 is returned. Returns null when
        /// no stamp exceeds the reference.
        /// </summary>
        private TubeLoadInfo FindLastTube(TubeLoadInfo refTubeLoadInfo)
        {
            TubeLoadInfo findTubeLoadInfo = null;
            lock (m_ListLoadGroup)
            {
                int nGrpIndex = m_ListLoadGroup.Count - 1;
                for (int i = nGrpIndex; i >= 0; i--)
                {
                    GroupLoadInfo groupLoadInfo = m_ListLoadGroup[i];
                    int nTubeIndex = groupLoadInfo.ListTubeLoadInfo.Count - 1;
                    if (nTubeIndex >= 0)
                    {
                        for (int j = nTubeIndex; j >= 0; j--)
                        {
                            TubeLoadInfo tubeLoadInfo = groupLoadInfo.ListTubeLoadInfo[j];
                            if (tubeLoadInfo.TimeStamp > refTubeLoadInfo.TimeStamp)
                            {
                                if (findTubeLoadInfo == null)
                                {
                                    findTubeLoadInfo = tubeLoadInfo;
                                }
                                else
                                {
                                    if (tubeLoadInfo.TimeStamp < findTubeLoadInfo.TimeStamp)
                                    {
                                        findTubeLoadInfo = tubeLoadInfo;
                                    }
                                }
                                // Only the first qualifying tube met from each group's tail is
                                // considered.
                                break;
                            }
                        }
                    }
                }
            }
            return findTubeLoadInfo;
        }

        #endregion

        #region "member function"

        /// <summary>
        /// Sizes the tube once and picks the eviction policy. With UnloadUsedTube set, any loaded
        /// tube may be released; otherwise tubes reported by GetListTubeUsedByGroup are kept.
        /// </summary>
        public bool AllowLoadTube(ITube tube)
        {
            long tubeMemorySize = CTG_CalcTubeUpperLimit.CalcTubeMemorySize(tube);
            if (UnloadUsedTube)
            {
                return AllowLoadTube_UnloadUsedTube(tubeMemorySize, tube);
            }
            else
            {
                return AllowLoadTube_UnloadUnusedTube(tubeMemorySize, tube);
            }
        }

        /// <summary>
        /// Fails only when the tube alone exceeds the limit. Otherwise it releases tubes from
        /// FindLastTube until free space (LimitMemorySize − UsedMemorySize) covers the tube. It
        /// returns true even if no tubes remained or ReleaseTube is null. Example: limit 100, used
        /// 80, tube 30 gives free 20 &lt; 30, so tubes are released until used ≤ 70.
        /// </summary>
        private bool AllowLoadTube_UnloadUsedTube(long tubeMemorySize, ITube tube)
        {
            if (tubeMemorySize > LimitMemorySize)
            {
                return false;
            }

            if (LimitMemorySize - UsedMemorySize >= tubeMemorySize)
            {
                return true;
            }

            TubeLoadInfo findTube = null;
            if (ReleaseTube != null)
            {
                // Each pass calls FindLastTube again, so ReleaseTube has to remove the tube and
                // lower UsedMemorySize; otherwise the same tube is found every time.
                while (LimitMemorySize - UsedMemorySize < tubeMemorySize)
                {
                    findTube = FindLastTube();
                    if (findTube == null)
                    {
                        break;
                    }
                    ReleaseTube(findTube.Tube);
                }
            }

            return true;
        }

        /// <summary>
        /// Same as the used-tube policy, except tubes in the GetListTubeUsedByGroup result are
        /// skipped. The answer reflects whether enough space was actually freed.
        /// </summary>
        private bool AllowLoadTube_UnloadUnusedTube(long tubeMemorySize, ITube tube)
        {
            if (tubeMemorySize > LimitMemorySize)
            {
                return false;
            }

            if (LimitMemorySize - UsedMemorySize >= tubeMemorySize)
            {
                return true;
            }

            List<ITube> listTubeUsedByGroup = new List<ITube>();
            if (GetListTubeUsedByGroup != null)
            {
                listTubeUsedByGroup.AddRange(GetListTubeUsedByGroup(tube));
            }

            TubeLoadInfo findTube = null;
            TubeLoadInfo next = null;
            if (ReleaseTube != null)
            {                
                while (LimitMemorySize - UsedMemorySize < tubeMemorySize)
                {
                    // Until a kept tube is met, take the overall smallest-stamp tail tube. Once
                    // one is met, next marks it, and later passes step forward by stamp with
                    // FindLastTube(next), because FindLastTube() would keep returning the kept
                    // tube.
                    if (next == null)
                    {
                        findTube = FindLastTube();
                        if (findTube == null)
                        {
                            break;
                        }
                        if (!listTubeUsedByGroup.Contains(findTube.Tube))
                        {
                            ReleaseTube(findTube.Tube);
                        }
                        else
                        {
                            next = findTube;
                        }
                    }
                    else
                    {
                        findTube = FindLastTube(next);
                        if (findTube == null)
                        {
                            break;
                        }

                        if (!listTubeUsedByGroup.Contains(findTube.Tube))
                        {
                            ReleaseTube(findTube.Tube);
                        }
                        
                        // The cursor advances whether or not the tube was released, so each kept
                        // tube is passed once and the loop ends when no later stamp exists.
                        next = findTube;
                    }
                }
            }

            return LimitMemorySize - UsedMemorySize >= tubeMemorySize;
        }

        /// <summary>
        /// Evicts by position rather than by stamp. It walks groups from the tail and, inside each
        /// group, tubes from the tail, skipping tubes in GetListTubeUsedByGroup(tube). It returns
        /// true as soon as free space covers the tube.
        /// </summary>
        public bool AllowLoadTubeByGroup(ITube tube)
        {
            long tubeMemorySize = CTG_CalcTubeUpperLimit.CalcTubeMemorySize(tube);
            if (tubeMemorySize > LimitMemorySize)
            {
                return false;
            }

            if (LimitMemorySize - UsedMemorySize >= tubeMemorySize)
            {
                return true;
            }

            TubeLoadInfo findTube = null;
            GroupLoadInfo groupLoadInfo = null;
            if (ReleaseTube != null)
            {
                List<ITube> listTubeUsedByGroup = new List<ITube>();
                if (GetListTubeUsedByGroup != null)
                {
                    listTubeUsedByGroup.AddRange(GetListTubeUsedByGroup(tube));
                }

                // Walking both lists downward means that removing the current entry only shifts
                // entries already visited.
                for (int i = m_ListLoadGroup.Count - 1; i >= 0; i--)
                {
                    lock (m_ListLoadGroup)
                    {
                        groupLoadInfo = m_ListLoadGroup[i];
                    }
                    for (int j = groupLoadInfo.ListTubeLoadInfo.Count - 1; j >= 0; j--)
                    {
                        if (LimitMemorySize - UsedMemorySize < tubeMemorySize)
                        {                                
                            findTube = groupLoadInfo.ListTubeLoadInfo[j];
                            if (!listTubeUsedByGroup.Contains(findTube.Tube))
                            {
                                ReleaseTube(findTube.Tube);
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }

            // With UnloadUsedTube set, the load is allowed even if the loops could not free enough
            // space.
            if (UnloadUsedTube)
            {
                return true;
            }

            return LimitMemorySize - UsedMemorySize >= tubeMemorySize;
        }

        /// <summary>
        /// Sums the sizes of listTubeUsed entries that are not yet loaded but have a file, then
        /// frees tail-first tubes outside that list until the sum fits. Example: unloaded tubes of
        /// 20 and 30, limit 100, used 60 need 50 with 40 free, so eviction runs until used ≤ 50. An
        /// empty or fully loaded list needs 0 and passes unless usage already exceeds the limit.
        /// </summary>
        public bool AllowLoadListTubeByGroup(List<ITube> listTubeUsed)
        {
            long totalMemorySize = 0;
            foreach (ITube tube in listTubeUsed)
            {
                if (!tube.IsLoadData)
                {
                    if (tube.IsHaveFile)
                    {
                        totalMemorySize += CTG_CalcTubeUpperLimit.CalcTubeMemorySize(tube);
                    }                    
                }
            }

            if (LimitMemorySize - UsedMemorySize >= totalMemorySize)
            { 
                return true;
            }

            TubeLoadInfo findTube = null;
            GroupLoadInfo groupLoadInfo = null;
            if (ReleaseTube != null)
            {
                for (int i = m_ListLoadGroup.Count - 1; i >= 0; i--)
                {
                    lock (m_ListLoadGroup)
                    {
                        groupLoadInfo = m_ListLoadGroup[i];
                    }
                    for (int j = groupLoadInfo.ListTubeLoadInfo.Count - 1; j >= 0; j--)
                    {
                        if (LimitMemorySize - UsedMemorySize < totalMemorySize)
                        {
                            findTube = groupLoadInfo.ListTubeLoadInfo[j];
                            if (!listTubeUsed.Contains(findTube.Tube))
                            {
                                ReleaseTube(findTube.Tube);
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }

            return LimitMemorySize - UsedMemorySize >= totalMemorySize;
        }

        /// <summary>
        /// Releases nothing. Returns true as soon as any one unloaded tube with a file fits the
        /// current free space, and false for an empty list or when none fits.
        /// </summary>
        public bool AllowLoadOneTube(List<ITube> listTubeUsed)
        {
            long tubeMemorySize = 0;
            foreach (ITube tube in listTubeUsed)
            {
                if (!tube.IsLoadData)
                {
                    if (tube.IsHaveFile)
                    {
                        tubeMemorySize = CTG_CalcTubeUpperLimit.CalcTubeMemorySize(tube);
                        if (LimitMemorySize - UsedMemorySize >= tubeMemorySize)
                        {
                            return true;
                        }
                    }                    
                }
            }
            return false;
        }

        /// <summary>
        /// Tubes with IsEmptyEvent or without loaded data are ignored and not counted. A group seen
        /// for the first time goes to the front of the group list.
        /// </summary>
        public void LoadTube(ITube tube)
        {
            if (tube.IsEmptyEvent || !tube.IsLoadData)
            {
                return;
            }
            long tubeMemorySize = CTG_CalcTubeUpperLimit.CalcTubeMemorySize(tube);
            // Each call adds the size and a new entry without looking for an existing one, so one
            // call per load keeps the total right; a repeat counts the tube twice.
            UsedMemorySize += tubeMemorySize;
            GroupLoadInfo groupLoadInfo = FindByTube(tube);
            if (groupLoadInfo != null)
            {
                groupLoadInfo.LoadTube(tube);
            }
            else
            {
                groupLoadInfo = new GroupLoadInfo();
                groupLoadInfo.GroupID = tube.GroupID;
                groupLoadInfo.LoadTube(tube);
                lock (m_ListLoadGroup)
                {
                    if (m_ListLoadGroup.Count > 0)
                    {
                        m_ListLoadGroup.Insert(0, groupLoadInfo);
                    }
                    else
                    {
                        m_ListLoadGroup.Add(groupLoadInfo);
                    }                   
                }
            }
        }

        /// <summary>
        /// Subtracts the size even when no entry is found, so the size must be computed the same
        /// way as when the tube was counted. A group is dropped from the list together with its
        /// last tube.
        /// </summary>
        public void UnloadTube(ITube tube)
        {
            long tubeMemorySize = CTG_CalcTubeUpperLimit.CalcTubeMemorySize(tube);
            UsedMemorySize -= tubeMemorySize;
            GroupLoadInfo groupLoadInfo = FindByTube(tube);
            if (groupLoadInfo != null)
            {
                groupLoadInfo.UnloadTube(tube);
                if (groupLoadInfo.ListTubeLoadInfo.Count == 0)
                {
                    lock (m_ListLoadGroup)
                    {
                        m_ListLoadGroup.Remove(groupLoadInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the tube to the head of its group and refreshes its stamp, making it the last pick
        /// within that group. Group order changes only through UseGroup and group creation.
        /// </summary>
        public void UseTube(ITube tube)
        {
            if (tube.IsEmptyEvent || !tube.IsLoadData)
            {
                return;
            }
            GroupLoadInfo groupLoadInfo = FindByTube(tube);
            if (groupLoadInfo != null)
            {
                groupLoadInfo.UseTube(tube);
            }
        }

        /// <summary>
        /// Moves the group to the front so that position-based eviction (AllowLoadTubeByGroup,
        /// UnloadTube_OutofMemory) reaches it last. Unknown IDs are ignored.
        /// </summary>
        public void UseGroup(uint groupID)
        {
            GroupLoadInfo groupLoadInfo = FindByGroupID(groupID);
            if (groupLoadInfo != null)
            {
                lock (m_ListLoadGroup)
                {
                    m_ListLoadGroup.Remove(groupLoadInfo);
                    m_ListLoadGroup.Insert(0, groupLoadInfo);
                }
            }
        }

        /// <summary>
        /// Copies entries under the lock into a new list: most recent group first and, within each
        /// group, most recent tube first. Eviction therefore reads this list from its end.
        /// </summary>
        public List<ITube> GetLoadedTube()
        {
            List<ITube> result = new List<ITube>();
            lock (m_ListLoadGroup)
            {
                for (int i = 0; i < m_ListLoadGroup.Count; i++)
                {
                    GroupLoadInfo groupLoadInfo = m_ListLoadGroup[i];
                    List<TubeLoadInfo> listInfo = groupLoadInfo.ListTubeLoadInfo;
                    for (int j = 0, count = listInfo.Count; j < count; j++)
                    {
                        TubeLoadInfo item = listInfo[j];
                        result.Add(item.Tube);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same order for one group; returns an empty list when the ID is not tracked.
        /// </summary>
        public List<ITube> GetLoadedTube(uint groupID)
        {
            List<ITube> result = new List<ITube>();
            lock (m_ListLoadGroup)
            {
                for (int i = 0; i < m_ListLoadGroup.Count; i++)
                {
                    GroupLoadInfo groupLoadInfo = m_ListLoadGroup[i];
                    if (groupLoadInfo.GroupID == groupID)
                    {
                        List<TubeLoadInfo> listInfo = groupLoadInfo.ListTubeLoadInfo;
                        for (int j = 0, count = listInfo.Count; j < count; j++)
                        {
                            TubeLoadInfo item = listInfo[j];
                            result.Add(item.Tube);
                        }
                        break;
                    }
                }
            } 
            return result;
        }

        public void LoadListTube(List<ITube> listTube)
        {
 
        }
        #endregion

        #region "member property"

        /// <summary>
        /// Set by CollectRun and cleared by CollectStop.
        /// </summary>
        public ITube TubeCollecting { get; set; }

        public ITube TubeLoading { get; set; }

        public ITube TubeExporting { get; set; }

        public List<ITube> ListTubeLoading { get; set; }

        /// <summary>
        /// Uses the same unit as CalcTubeMemorySize.
        /// </summary>
        public long LimitMemorySize { get; set; }

        /// <summary>
        /// Raised by LoadTube and CollectStop, lowered by UnloadTube and CollectRun; nothing clamps
        /// it.
        /// </summary>
        public long UsedMemorySize { get; set; }

        /// <summary>
        /// Decides whether tubes reported as in use may be released.
        /// </summary>
        public bool UnloadUsedTube { get; set; }

        public GetListTubeUsedFunc GetListTubeUsed { get; set; }

        public GetListTubeUsedByGroupFunc GetListTubeUsedByGroup { get; set; }

        /// <summary>
        /// Callback that frees a tube. The eviction loops rely on it removing the tube from these
        /// lists and lowering UsedMemorySize.
        /// </summary>
        public ReleaseTubeFunc ReleaseTube { get; set; }

        #endregion

        #region "release tube"

        /// <summary>
        /// Asks ReleaseTube to free every tracked tube, tail group first and tail tube first. The
        /// count is read once, and this method itself removes no entries.
        /// </summary>
        public void UnloadAllTube()
        {
            if (ReleaseTube != null)
            {
                GroupLoadInfo groupLoadInfo = null;
                int nGrpCount = 0;
                lock (m_ListLoadGroup)
                {
                    nGrpCount = m_ListLoadGroup.Count;
                }
                for (int i = nGrpCount - 1; i >= 0; i--)
                {
                    lock (m_ListLoadGroup)
                    {
                        groupLoadInfo = m_ListLoadGroup[i];
                    }
                    List<TubeLoadInfo> listInfo = groupLoadInfo.ListTubeLoadInfo;
                    for (int j = listInfo.Count - 1; j >= 0; j--)
                    {
                        TubeLoadInfo item = listInfo[j];
                        ReleaseTube(item.Tube);
                    }
                }
            }
        }

        /// <summary>
        /// Releases only tubes whose data is still loaded, then empties every tube list and the
        /// group list whether or not the callback removed them. UsedMemorySize is changed only by
        /// what the callback does.
        /// </summary>
        public void Clear()
        {
            GroupLoadInfo groupLoadInfo = null;

            int nGrpCount = 0;
            lock (m_ListLoadGroup)
            {
                nGrpCount = m_ListLoadGroup.Count;
            }
            for (int i = nGrpCount - 1; i >= 0; i--)
            {
                lock (m_ListLoadGroup)
                {
                    groupLoadInfo = m_ListLoadGroup[i];
                }

                List<TubeLoadInfo> listInfo = groupLoadInfo.ListTubeLoadInfo;
                for (int j = listInfo.Count - 1; j >= 0; j--)
                {
                    TubeLoadInfo item = listInfo[j];
                    ITube tube = item.Tube;
                    if (tube.IsLoadData)
                    {
                        ReleaseTube(tube);
                    }
                }
                listInfo.Clear();
            }
            lock (m_ListLoadGroup)
            {
                m_ListLoadGroup.Clear();
            }
        }

        #endregion

        #region "tube collection"

        /// <summary>
        /// Takes the tube's current size out of UsedMemorySize and refreshes or adds its entry at
        /// the head of its group, creating the group at the front if needed. CollectStop adds the
        /// final size back. Example: a tube counted at 10 leaves the total during collection and
        /// returns as 25 if it has grown to 25 by CollectStop.
        /// </summary>
        public void CollectRun(ITube tube)
        {
            long tubeMemorySize = CTG_CalcTubeUpperLimit.CalcTubeMemorySize(tube);
            UsedMemorySize -= tubeMemorySize;
            GroupLoadInfo groupLoadInfo = FindByTube(tube);
            if (groupLoadInfo != null)
            {
                bool isExistTube = groupLoadInfo.IsExistTube(tube);
                if (isExistTube)
                {
                    groupLoadInfo.UseTube(tube);
                }
                else
                {
                    groupLoadInfo.LoadTube(tube);
                }
            }
            else
            {
                groupLoadInfo = new GroupLoadInfo();
                groupLoadInfo.GroupID = tube.GroupID;
                groupLoadInfo.LoadTube(tube);
                lock (m_ListLoadGroup)
                {
                    if (m_ListLoadGroup.Count > 0)
                    {
                        m_ListLoadGroup.Insert(0, groupLoadInfo);
                    }
                    else
                    {
                        m_ListLoadGroup.Add(groupLoadInfo);
                    }
                }
            }

            TubeCollecting = tube;
        }

        /// <summary>
        /// A positive final size is added back and the tube becomes most recent. A zero size drops
        /// its entry instead, and TubeCollecting is cleared in both cases.
        /// </summary>
        public void CollectStop(ITube tube)
        {
            long tubeMemorySize = CTG_CalcTubeUpperLimit.CalcTubeMemorySize(tube);
            if (tubeMemorySize > 0)
            {
                UsedMemorySize += tubeMemorySize;
                GroupLoadInfo groupLoadInfo = FindByTube(tube);
                if (groupLoadInfo != null)
                {
                    groupLoadInfo.UseTube(tube);    
                }
            }
            else
            {
                GroupLoadInfo groupLoadInfo = FindByTube(tube);
                if (groupLoadInfo != null)
                {
                    groupLoadInfo.UnloadTube(tube);
                }
            }
            TubeCollecting = null;
        }


        #endregion

        /// <summary>
        /// Frees at most one tube, taken from the end of GetLoadedTube. It skips tubes that are in
        /// listTubeUsed (unless UnloadUsedTube is set), collecting, without loaded data, being
        /// exported, or in ListTubeLoading. The chosen tube's data is unloaded, its entry removed
        /// via UnloadTube, and it is returned in a list of zero or one tubes.
        /// </summary>
        public List<ITube> UnloadTube_OutofMemory(List<ITube> listTubeUsed)
        {
            List<ITube> listTubeUnload = new List<ITube>();
            List<ITube> listLoadedTube = GetLoadedTube();
            int nTubeCount = listLoadedTube.Count;
            if (nTubeCount == 0)
            {
                return listTubeUnload;
            }
            // With a single loaded tube, nothing is unloaded while a collection or export runs or
            // when no load is in progress.
            if (nTubeCount == 1)
            {
                if (TubeCollecting != null || TubeLoading == null || TubeExporting != null)
                {
                    return listTubeUnload;
                }

            }
            for (int i = nTubeCount - 1; i >= 0; i--)
            {
                ITube loadedTube = listLoadedTube[i];
                if (listTubeUsed.Contains(loadedTube) && (!UnloadUsedTube))
                {
                    continue;
                }
                if (loadedTube.IsCollecting)
                {
                    continue;
                }
                if (!loadedTube.IsLoadData)
                {
                    continue;
                }
                if (loadedTube == TubeExporting)
                {
                    continue;
                }

                if ((ListTubeLoading != null) && (ListTubeLoading.Contains(loadedTube)))
                {
                    continue;
                }
                loadedTube.UnloadData();
                this.UnloadTube(loadedTube);
                listTubeUnload.Add(loadedTube);
                break;
            }

            return listTubeUnload;
        }

        /// <summary>
        /// Checks only that the tube fits within the total limit; current usage is ignored.
        /// </summary>
        public bool AllowLoadCollectTube(ITube tube)
        {
            long tubeMemorySize = CTG_CalcTubeUpperLimit.CalcTubeMemorySize(tube);
            if (tubeMemorySize <= LimitMemorySize)
            {
                return true;
            }
            return false;
        }
    }
}
