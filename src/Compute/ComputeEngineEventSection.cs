/*
 * Operations on lists of event sections (VListEventSection). A list is read as one run of events:
 * the global event index walks section 0 from event 0 to Count - 1, then section 1, and so on.
 * Appending fills the last section up to its Capacity before adding new sections of
 * MemoryManage.GetCapacity() events. A compensated list is kept aligned with its raw list: the same
 * number of sections with the same Count, where each signal flagged for reuse is shared with the
 * raw section and every other signal is an own copy that compensation overwrites. "Share"
 * operations build views whose signals refer to other sections; releasing a view never frees the
 * data it refers to.
 */
using System;
using System.Collections.Generic;

namespace Compute
{
    /// <summary>
    /// Operations on lists of event sections: counts, append, copy, extract and signal values.
    /// </summary>
    public class ComputeEngineEventSection
    {
        #region "counts and release"

        /// <summary>
        /// Sum of Count over all sections; 0 for a null list.
        /// </summary>
        public int GetTotalCount(VListEventSection listEventSection)
        {
            long total = 0;
            if (listEventSection != null)
            {
                for (int i = 0; i < listEventSection.Count; i++)
                {
                    if (listEventSection[i] != null)
                    {
                        total += listEventSection[i].Count;
                    }
                }
            }
            return (int)Math.Min(total, int.MaxValue);
        }

        /// <summary>
        /// Keeps only the first countLimit events of the list: later events are dropped by
        /// lowering the sections' Count (sections stay in the list, possibly with Count 0).
        /// </summary>
        public void SetCountLimit(VListEventSection listEventSection, int countLimit)
        {
            if (listEventSection == null)
            {
                return;
            }
            long remain = Math.Max(0, countLimit);
            for (int i = 0; i < listEventSection.Count; i++)
            {
                EventSection section = listEventSection[i];
                if (section.Count > remain)
                {
                    section.Count = (int)remain;
                }
                remain -= section.Count;
            }
        }

        /// <summary>
        /// Destroys every section of the list (own data freed, shared signals unlinked) and
        /// empties it.
        /// </summary>
        public void ReleaseListSection(VListEventSection listEventSection)
        {
            if (listEventSection == null)
            {
                return;
            }
            for (int i = 0; i < listEventSection.Count; i++)
            {
                if (listEventSection[i] != null)
                {
                    listEventSection[i].Destroy();
                }
            }
            listEventSection.Clear();
        }

        /// <summary>
        /// Releases the compensated list and then the raw list.
        /// </summary>
        public void ReleaseListSection(VListEventSection listEventSection, VListEventSection listEventSectionCompensation)
        {
            ReleaseListSectionCompensation(listEventSection, listEventSectionCompensation);
            ReleaseListSection(listEventSection);
        }

        /// <summary>
        /// Destroys and removes the compensated sections. The raw list is left untouched: the
        /// compensated signals that were shared with it only lose their link.
        /// </summary>
        public void ReleaseListSectionCompensation(VListEventSection listEventSection, VListEventSection listEventSectionCompensation)
        {
            ReleaseListSection(listEventSectionCompensation);
        }

        /// <summary>
        /// Removes from the list the share sections (views built with share = true, e.g. by the
        /// three-argument ExtractEventSection) and unlinks them. Sections that own data are left
        /// in the list and untouched, so a list that is the tube's own data is not emptied.
        /// </summary>
        public void ReleaseListSectionShare(VListEventSection listEventSection)
        {
            if (listEventSection == null)
            {
                return;
            }
            for (int i = listEventSection.Count - 1; i >= 0; i--)
            {
                EventSection section = listEventSection[i];
                if (section == null || section.IsShare)
                {
                    if (section != null)
                    {
                        section.Destroy();
                    }
                    listEventSection.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Empties the list without freeing the sections' data.
        /// </summary>
        public void ClearListSection(VListEventSection listEventSection)
        {
            if (listEventSection != null)
            {
                listEventSection.Clear();
            }
        }

        #endregion

        #region "append and remove"

        /// <summary>
        /// Copies all events of listEventSectionAdd, in order, to the end of listEventSection.
        /// The last destination section is filled up to its Capacity first (when its SignalCount
        /// matches), then new sections of MemoryManage.GetCapacity() events are added. Returns
        /// false when memory runs out.
        /// </summary>
        public bool AppendEventSection(VListEventSection listEventSectionAdd, VListEventSection listEventSection)
        {
            if (listEventSectionAdd == null || listEventSection == null)
            {
                return false;
            }
            try
            {
                for (int i = 0; i < listEventSectionAdd.Count; i++)
                {
                    EventSection source = listEventSectionAdd[i];
                    if (source == null)
                    {
                        continue;
                    }
                    AppendEvents(listEventSection, source, 0, source.Count);
                }
                return true;
            }
            catch (OutOfMemoryException)
            {
                return false;
            }
        }

        /// <summary>
        /// Same as the two-argument overload. recordTempIndex is the number of leading temporary
        /// events of the destination (recording started there); it does not change where the new
        /// events go.
        /// </summary>
        public bool AppendEventSection(VListEventSection listEventSectionAdd, VListEventSection listEventSection, int recordTempIndex)
        {
            return AppendEventSection(listEventSectionAdd, listEventSection);
        }

        /// <summary>
        /// Brings listEventSectionCompensation in line with listEventSection (the raw list, already
        /// appended to): for every raw section a compensated section with the same Capacity and
        /// Count, signals whose listRef flag is true (or missing) shared with the raw section, the
        /// others own. The raw events not yet covered are filled: the last n of them, with n = the
        /// smaller of the uncovered count and the event total of listEventSectionCompensationAdd,
        /// take the own-signal values of the first n events of listEventSectionCompensationAdd;
        /// uncovered events before them keep their raw values. Returns false when memory runs out.
        /// </summary>
        public bool AppendEventSectionCompensation(VListEventSection listEventSectionCompensationAdd,
            VListEventSection listEventSectionCompensation, VListEventSection listEventSection, VListBool listRef)
        {
            if (listEventSectionCompensation == null || listEventSection == null)
            {
                return false;
            }
            try
            {
                int rawTotal = GetTotalCount(listEventSection);
                int compTotal = GetTotalCount(listEventSectionCompensation);
                int uncovered = Math.Max(0, rawTotal - compTotal);
                int addTotal = GetTotalCount(listEventSectionCompensationAdd);
                int newCount = Math.Min(uncovered, addTotal);
                int firstNew = rawTotal - newCount;

                int sectionStart = 0;
                int addSection = 0;
                int addEvent = 0;
                for (int i = 0; i < listEventSection.Count; i++)
                {
                    EventSection raw = listEventSection[i];
                    EventSection comp;
                    int start;
                    if (i < listEventSectionCompensation.Count)
                    {
                        comp = listEventSectionCompensation[i];
                        start = comp.Count;
                        if (comp.Capacity < raw.Capacity)
                        {
                            comp.Capacity = raw.Capacity;
                        }
                        if (start > raw.Count)
                        {
                            start = raw.Count;
                        }
                        comp.Count = raw.Count;
                    }
                    else
                    {
                        comp = CreateCompensationSection(raw, listRef, false);
                        listEventSectionCompensation.Add(comp);
                        start = 0;
                    }

                    for (int e = start; e < raw.Count; e++)
                    {
                        int g = sectionStart + e;
                        bool fromAdd = g >= firstNew;
                        if (fromAdd)
                        {
                            while (addSection < listEventSectionCompensationAdd.Count &&
                                addEvent >= listEventSectionCompensationAdd[addSection].Count)
                            {
                                addSection++;
                                addEvent = 0;
                            }
                        }
                        EventSection add = fromAdd && addSection < listEventSectionCompensationAdd.Count ?
                            listEventSectionCompensationAdd[addSection] : null;
                        for (int s = 0; s < comp.SignalCount; s++)
                        {
                            if (comp.IsSignalShared(s))
                            {
                                continue;
                            }
                            float value;
                            if (add != null && s < add.SignalCount)
                            {
                                value = add.GetValue(addEvent, s);
                            }
                            else
                            {
                                value = s < raw.SignalCount ? raw.GetValue(e, s) : 0f;
                            }
                            comp.SetValue(e, s, value);
                        }
                        if (add != null)
                        {
                            addEvent++;
                        }
                    }
                    sectionStart += raw.Count;
                }
                return true;
            }
            catch (OutOfMemoryException)
            {
                return false;
            }
        }

        /// <summary>
        /// Same as the four-argument overload; recordTempIndex does not change the result.
        /// </summary>
        public bool AppendEventSectionCompensation(VListEventSection listEventSectionCompensationAdd,
            VListEventSection listEventSectionCompensation, VListEventSection listEventSection, VListBool listRef, int recordTempIndex)
        {
            return AppendEventSectionCompensation(listEventSectionCompensationAdd, listEventSectionCompensation, listEventSection, listRef);
        }

        /// <summary>
        /// Removes the first nCount events (the temporary ones) from the raw list and from the
        /// compensated list. Sections emptied completely are removed (and destroyed); the section
        /// holding the boundary keeps its later events, moved to the front. Section objects are
        /// kept, so compensated sections stay linked to their raw sections.
        /// </summary>
        public void RemoveEventSection(int nCount, VListEventSection listEventSection, VListEventSection listEventSectionCompensation)
        {
            RemoveFirstEvents(listEventSection, nCount);
            RemoveFirstEvents(listEventSectionCompensation, nCount);
        }

        #endregion

        #region "compensation layout"

        /// <summary>
        /// Rebuilds listEventSectionCompensation to match listEventSection: section i gets the
        /// SignalCount, Capacity and Count of source section i; signal s is shared with the source
        /// when listReuseFlag[s] is true (a missing flag counts as true), otherwise it is an own
        /// copy of the source values, to be overwritten by compensation. Returns false for a null
        /// list or when memory runs out (the compensated list is then empty).
        /// </summary>
        public bool SynchronousEventSectionCompensation(VListEventSection listEventSectionCompensation,
            VListEventSection listEventSection, VListBool listReuseFlag)
        {
            if (listEventSectionCompensation == null || listEventSection == null)
            {
                return false;
            }
            listEventSectionCompensation.Clear();
            try
            {
                for (int i = 0; i < listEventSection.Count; i++)
                {
                    listEventSectionCompensation.Add(CreateCompensationSection(listEventSection[i], listReuseFlag, true));
                }
                return true;
            }
            catch (OutOfMemoryException)
            {
                listEventSectionCompensation.Clear();
                return false;
            }
        }

        #endregion

        #region "copy"

        /// <summary>
        /// Fills eventSection with the events of listEventSection starting at global index
        /// startIndex: Count becomes min(Capacity, total - startIndex), or 0 when startIndex is past
        /// the end. Signals beyond either side's SignalCount are not copied.
        /// </summary>
        public void CopyOneEventSection(VListEventSection listEventSection, EventSection eventSection, int startIndex)
        {
            if (eventSection == null)
            {
                return;
            }
            int total = GetTotalCount(listEventSection);
            int count = Math.Max(0, Math.Min(eventSection.Capacity, total - Math.Max(0, startIndex)));
            eventSection.Count = count;
            CopyEvents(listEventSection, Math.Max(0, startIndex), eventSection, count);
        }

        /// <summary>
        /// Shapes listEventSection to hold exactly nCount events of nSignal signals, in sections of
        /// MemoryManage.GetCapacity() events (all full except the last). Sections with the right
        /// SignalCount are reused; their values are left to be overwritten.
        /// </summary>
        public void SynchronousSignalValue(VListEventSection listEventSection, int nCount, int nSignal)
        {
            if (listEventSection == null)
            {
                return;
            }
            int capacity = MemoryManage.GetCapacity();
            int remain = Math.Max(0, nCount);
            int index = 0;
            while (remain > 0)
            {
                int count = Math.Min(capacity, remain);
                if (index < listEventSection.Count && listEventSection[index] != null &&
                    listEventSection[index].SignalCount == nSignal && !listEventSection[index].IsShare)
                {
                    EventSection section = listEventSection[index];
                    if (section.Capacity < capacity)
                    {
                        section.Capacity = capacity;
                    }
                    section.Count = count;
                }
                else
                {
                    EventSection section = new EventSection(nSignal);
                    section.Capacity = capacity;
                    section.Count = count;
                    if (index < listEventSection.Count)
                    {
                        listEventSection[index] = section;
                    }
                    else
                    {
                        listEventSection.Add(section);
                    }
                }
                remain -= count;
                index++;
            }
            while (listEventSection.Count > index)
            {
                listEventSection.RemoveAt(listEventSection.Count - 1);
            }
        }

        /// <summary>
        /// Copies events of listEventSectionSource, starting at global index nSkipCount, into the
        /// sections of listEventSectionDest in order, filling each destination section's Count
        /// events. Stops when either side runs out.
        /// </summary>
        public void CopyEventSection(VListEventSection listEventSectionSource, VListEventSection listEventSectionDest, int nSkipCount)
        {
            if (listEventSectionSource == null || listEventSectionDest == null)
            {
                return;
            }
            int position = Math.Max(0, nSkipCount);
            for (int i = 0; i < listEventSectionDest.Count; i++)
            {
                EventSection dest = listEventSectionDest[i];
                int copied = CopyEvents(listEventSectionSource, position, dest, dest.Count);
                position += copied;
                if (copied < dest.Count)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Builds in listEventSectionDest one new own section per source section (same Count and
        /// Capacity) whose signal k is a copy of source signal listSignalIndex[k]; an index of -1
        /// or out of range gives a signal of zeros. Returns false when memory runs out.
        /// </summary>
        public bool InitListEventSectionData(ref VListEventSection listEventSectionDest, VListEventSection listEventSectionSource,
            VListInt listSignalIndex)
        {
            if (listEventSectionSource == null || listSignalIndex == null)
            {
                return false;
            }
            if (listEventSectionDest == null)
            {
                listEventSectionDest = new VListEventSection();
            }
            try
            {
                for (int i = 0; i < listEventSectionSource.Count; i++)
                {
                    EventSection source = listEventSectionSource[i];
                    EventSection dest = new EventSection(listSignalIndex.Count);
                    dest.Capacity = source.Capacity;
                    dest.Count = source.Count;
                    for (int k = 0; k < listSignalIndex.Count; k++)
                    {
                        int s = listSignalIndex[k];
                        if (s < 0 || s >= source.SignalCount)
                        {
                            continue;
                        }
                        for (int e = 0; e < source.Count; e++)
                        {
                            dest.SetValue(e, k, source.GetValue(e, s));
                        }
                    }
                    listEventSectionDest.Add(dest);
                }
                return true;
            }
            catch (OutOfMemoryException)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds to listEventSectionDest one share section per source section (same Count) whose
        /// signal k refers to source signal listSignalIndex[k]; an index of -1 or out of range
        /// gives a signal of zeros. Release the result with ReleaseListSectionShare.
        /// </summary>
        public void ExtractEventSection(VListEventSection listEventSectionDest, VListEventSection listEventSectionSource,
            VListInt listSignalIndex)
        {
            if (listEventSectionDest == null || listEventSectionSource == null || listSignalIndex == null)
            {
                return;
            }
            for (int i = 0; i < listEventSectionSource.Count; i++)
            {
                EventSection source = listEventSectionSource[i];
                EventSection dest = new EventSection(listSignalIndex.Count, true);
                dest.Capacity = source.Count;
                dest.Count = source.Count;
                for (int k = 0; k < listSignalIndex.Count; k++)
                {
                    int s = listSignalIndex[k];
                    if (s >= 0 && s < source.SignalCount)
                    {
                        dest.SetSignalShare(k, s, source);
                    }
                }
                listEventSectionDest.Add(dest);
            }
        }

        /// <summary>
        /// Appends to listEventSectionDest copies of the source events that pass the gate: event e
        /// of source section i is kept when listFilterSection[i][e] is true (a missing array or
        /// entry means not kept). Kept events are packed, in order, into new own sections of
        /// MemoryManage.GetCapacity() events whose signal k is source signal listSignalIndex[k]
        /// (zeros for -1 or out of range). Release the result with ReleaseListSection.
        /// </summary>
        public void ExtractEventSection(VListEventSection listEventSectionDest, VListEventSection listEventSectionSource,
            VListFilterSection listFilterSection, VListInt listSignalIndex)
        {
            if (listEventSectionDest == null || listEventSectionSource == null || listSignalIndex == null)
            {
                return;
            }
            int signalCount = listSignalIndex.Count;
            EventSection dest = null;
            for (int i = 0; i < listEventSectionSource.Count; i++)
            {
                EventSection source = listEventSectionSource[i];
                bool[] filter = (listFilterSection != null && i < listFilterSection.Count) ? listFilterSection[i] : null;
                if (filter == null)
                {
                    continue;
                }
                int n = Math.Min(source.Count, filter.Length);
                for (int e = 0; e < n; e++)
                {
                    if (!filter[e])
                    {
                        continue;
                    }
                    if (dest == null || dest.Count >= dest.Capacity)
                    {
                        dest = new EventSection(signalCount);
                        listEventSectionDest.Add(dest);
                    }
                    int target = dest.Count;
                    dest.Count = target + 1;
                    for (int k = 0; k < signalCount; k++)
                    {
                        int s = listSignalIndex[k];
                        float value = (s >= 0 && s < source.SignalCount) ? source.GetValue(e, s) : 0f;
                        dest.SetValue(target, k, value);
                    }
                }
            }
        }

        /// <summary>
        /// Adds to listEventSectionDest, per source section, a new own section with
        /// matrix.Rows signals and the same Count, where for every event y = M x:
        /// y[r] = sum over c &lt; min(matrix.Columns, source.SignalCount) of M[r, c] * x[c].
        /// A null matrix gives sections with 0 signals.
        /// </summary>
        public void ListEventSection_Multi_Matrix(VListEventSection listEventSection, Matrix matrix, ref VListEventSection listEventSectionDest)
        {
            if (listEventSectionDest == null)
            {
                listEventSectionDest = new VListEventSection();
            }
            if (listEventSection == null)
            {
                return;
            }
            int rows = matrix != null ? matrix.Rows : 0;
            for (int i = 0; i < listEventSection.Count; i++)
            {
                EventSection source = listEventSection[i];
                EventSection dest = new EventSection(rows);
                dest.Capacity = source.Count;
                dest.Count = source.Count;
                if (rows > 0)
                {
                    int columns = Math.Min(matrix.Columns, source.SignalCount);
                    double[] x = new double[columns];
                    for (int e = 0; e < source.Count; e++)
                    {
                        for (int c = 0; c < columns; c++)
                        {
                            x[c] = source.GetValue(e, c);
                        }
                        for (int r = 0; r < rows; r++)
                        {
                            double sum = 0.0;
                            for (int c = 0; c < columns; c++)
                            {
                                sum += matrix[r, c] * x[c];
                            }
                            dest.SetValue(e, r, (float)sum);
                        }
                    }
                }
                listEventSectionDest.Add(dest);
            }
        }

        #endregion

        #region "signal values"

        /// <summary>
        /// Clears listSignalSection, then adds per section a float array of the Count values of
        /// signal idxSignal (zeros when the section has no such signal).
        /// </summary>
        public void GetListSignalSection(VListEventSection listEventSection, int idxSignal, VListSignalSection listSignalSection)
        {
            if (listSignalSection == null)
            {
                return;
            }
            listSignalSection.Clear();
            if (listEventSection == null)
            {
                return;
            }
            for (int i = 0; i < listEventSection.Count; i++)
            {
                EventSection section = listEventSection[i];
                float[] values = new float[section.Count];
                if (idxSignal >= 0 && idxSignal < section.SignalCount)
                {
                    for (int e = 0; e < section.Count; e++)
                    {
                        values[e] = section.GetValue(e, idxSignal);
                    }
                }
                listSignalSection.Add(values);
            }
        }

        /// <summary>
        /// Fills listValueMax and listValueMin (cleared first, created when null) with one entry
        /// per signal (up to the largest SignalCount): the largest and smallest value over all
        /// events. A signal without events gets 0 in both.
        /// </summary>
        public void GetValueMaxAndMin(VListEventSection listEventSection, ref VListFloat listValueMax, ref VListFloat listValueMin)
        {
            if (listValueMax == null)
            {
                listValueMax = new VListFloat();
            }
            if (listValueMin == null)
            {
                listValueMin = new VListFloat();
            }
            listValueMax.Clear();
            listValueMin.Clear();
            if (listEventSection == null)
            {
                return;
            }
            int signalCount = 0;
            for (int i = 0; i < listEventSection.Count; i++)
            {
                signalCount = Math.Max(signalCount, listEventSection[i].SignalCount);
            }
            for (int s = 0; s < signalCount; s++)
            {
                bool found = false;
                float max = 0f;
                float min = 0f;
                for (int i = 0; i < listEventSection.Count; i++)
                {
                    EventSection section = listEventSection[i];
                    if (s >= section.SignalCount)
                    {
                        continue;
                    }
                    for (int e = 0; e < section.Count; e++)
                    {
                        float value = section.GetValue(e, s);
                        if (!found)
                        {
                            max = value;
                            min = value;
                            found = true;
                        }
                        else
                        {
                            if (value > max)
                            {
                                max = value;
                            }
                            if (value < min)
                            {
                                min = value;
                            }
                        }
                    }
                }
                listValueMax.Add(max);
                listValueMin.Add(min);
            }
        }

        /// <summary>
        /// Value of signal idxSignal of the last event of the list (the last section with events);
        /// 0 when there is none.
        /// </summary>
        public float GetLastValue(VListEventSection listEventSection, int idxSignal)
        {
            if (listEventSection == null)
            {
                return 0f;
            }
            for (int i = listEventSection.Count - 1; i >= 0; i--)
            {
                EventSection section = listEventSection[i];
                if (section.Count > 0)
                {
                    if (idxSignal < 0 || idxSignal >= section.SignalCount)
                    {
                        return 0f;
                    }
                    return section.GetValue(section.Count - 1, idxSignal);
                }
            }
            return 0f;
        }

        /// <summary>
        /// Adds value to signal idxSignal of every event of the list.
        /// </summary>
        public void SignalValueAddValue(VListEventSection listEventSection, int idxSignal, float value)
        {
            if (listEventSection == null)
            {
                return;
            }
            for (int i = 0; i < listEventSection.Count; i++)
            {
                EventSection section = listEventSection[i];
                if (idxSignal < 0 || idxSignal >= section.SignalCount)
                {
                    continue;
                }
                for (int e = 0; e < section.Count; e++)
                {
                    section.SetValue(e, idxSignal, section.GetValue(e, idxSignal) + value);
                }
            }
        }

        /// <summary>
        /// Recomputes the width signal of every event: W = A / H * coefficient, with A the value
        /// of signal idxArea, H that of idxHeight; W = 0 when H is 0.
        /// </summary>
        public void CalcWidthSignalValue(VListEventSection listEventSection, int idxArea, int idxHeight, int idxWidth, float coefficient)
        {
            if (listEventSection == null)
            {
                return;
            }
            for (int i = 0; i < listEventSection.Count; i++)
            {
                EventSection section = listEventSection[i];
                int n = section.SignalCount;
                if (idxArea < 0 || idxArea >= n || idxHeight < 0 || idxHeight >= n || idxWidth < 0 || idxWidth >= n)
                {
                    continue;
                }
                for (int e = 0; e < section.Count; e++)
                {
                    float height = section.GetValue(e, idxHeight);
                    float width = 0f;
                    if (height != 0f)
                    {
                        width = section.GetValue(e, idxArea) / height * coefficient;
                    }
                    section.SetValue(e, idxWidth, width);
                }
            }
        }

        #endregion

        #region "private method"

        /// <summary>
        /// A section shaped like source; flagged (or unflagged) signals are shared with it, the
        /// others are own copies of its values.
        /// </summary>
        private static EventSection CreateCompensationSection(EventSection source, VListBool listReuseFlag, bool copyOwn)
        {
            EventSection comp = new EventSection(source.SignalCount);
            comp.Capacity = source.Capacity;
            comp.Count = source.Count;
            for (int s = 0; s < source.SignalCount; s++)
            {
                bool reuse = listReuseFlag == null || s >= listReuseFlag.Count || listReuseFlag[s];
                if (reuse)
                {
                    comp.SetSignalShare(s, s, source);
                }
                else if (copyOwn)
                {
                    for (int e = 0; e < source.Count; e++)
                    {
                        comp.SetValue(e, s, source.GetValue(e, s));
                    }
                }
            }
            return comp;
        }

        /// <summary>
        /// Appends count events of source, from event start, to the end of the list.
        /// </summary>
        private static void AppendEvents(VListEventSection list, EventSection source, int start, int count)
        {
            int signalCount = source.SignalCount;
            int done = 0;
            while (done < count)
            {
                EventSection last = list.Count > 0 ? list[list.Count - 1] : null;
                if (last == null || last.Count >= last.Capacity || last.SignalCount != signalCount || last.IsShare)
                {
                    last = new EventSection(signalCount);
                    list.Add(last);
                }
                int n = Math.Min(count - done, last.Capacity - last.Count);
                int target = last.Count;
                last.Count = target + n;
                for (int e = 0; e < n; e++)
                {
                    for (int s = 0; s < signalCount; s++)
                    {
                        last.SetValue(target + e, s, source.GetValue(start + done + e, s));
                    }
                }
                done += n;
            }
        }

        /// <summary>
        /// Copies up to count events of the list, from global index position, into dest events
        /// 0.. ; returns how many were copied.
        /// </summary>
        private static int CopyEvents(VListEventSection list, int position, EventSection dest, int count)
        {
            if (list == null || count <= 0)
            {
                return 0;
            }
            int copied = 0;
            int offset = position;
            for (int i = 0; i < list.Count && copied < count; i++)
            {
                EventSection source = list[i];
                if (offset >= source.Count)
                {
                    offset -= source.Count;
                    continue;
                }
                int signals = Math.Min(source.SignalCount, dest.SignalCount);
                int n = Math.Min(source.Count - offset, count - copied);
                for (int e = 0; e < n; e++)
                {
                    for (int s = 0; s < signals; s++)
                    {
                        dest.SetValue(copied + e, s, source.GetValue(offset + e, s));
                    }
                }
                copied += n;
                offset = 0;
            }
            return copied;
        }

        private static void RemoveFirstEvents(VListEventSection list, int nCount)
        {
            if (list == null)
            {
                return;
            }
            int remain = nCount;
            while (remain > 0 && list.Count > 0)
            {
                EventSection first = list[0];
                if (first.Count <= remain)
                {
                    remain -= first.Count;
                    list.RemoveAt(0);
                    first.Destroy();
                }
                else
                {
                    first.RemoveFirstEvents(remain);
                    remain = 0;
                }
            }
        }

        #endregion
    }
}
