/*
 * Produces fluorescence-compensated event data for a loaded tube. ConvertCompensation reads the
 * area and height compensation matrices, flags which signals are reused unchanged, has the compute
 * engine align the output sections with the input, and finds the signal positions each matrix
 * applies to. CompensationEx then applies the matrices, either in one engine call or as one
 * thread-pool work item per section. In multithreaded mode, a static counter, an AutoResetEvent
 * and an optional semaphore sized from free memory and processor count coordinate the workers.
 * These static objects are shared by every call.
 */
using System;
using System.Collections.Generic;
using CMN_DataManage;
using CTG_Tube_RDC;
using Compute;
using CTG_Signal_RDC;
using System.Threading;
using CTG_Cytometer_RDC;
namespace EldaTec
{
    public class CTG_CalcCompensation
    {
        public static bool ConvertCompensation(ITube tube, Compute.VListEventSection listEventSection,
           Compute.VListEventSection listEventSectionCompensation, bool useMultiThread)
        {
            // The flags built here are not returned to the caller.
            VListBool listResueFlag = new VListBool();
            return ConvertCompensation(tube, listEventSection, listEventSectionCompensation, ref listResueFlag, useMultiThread);
        }
        public static bool ConvertCompensation(ITube tube, Compute.VListEventSection listEventSection,
           Compute.VListEventSection listEventSectionCompensation, ref VListBool listResueFlag, bool useMultiThread)
        {
            // A tube without loaded data returns false without touching either section list.
            if (tube.IsLoadData)
            {
                VListFloat listErrAdustA = new VListFloat();
                Matrix matrixValueA = null;
                List<string> listChannelA = new List<string>();
                // Each AnalyzeCompensationInfo call fills in the matrix's channel names, its
                // values and a per-channel adjustment list, which is passed on as the background
                // list.
                tube.CompensationInfoArea.AnalyzeCompensationInfo(ref listChannelA, ref matrixValueA, ref listErrAdustA);
                // Channel names are upper-cased here so that the ToUpperInvariant detector names
                // looked up below match them.
                ListStringToUpperCase(listChannelA);

                VListFloat listErrAdustH = new VListFloat();
                Matrix matrixValueH = null;
                List<string> listChannelH = new List<string>();
                tube.CompensationInfoHeight.AnalyzeCompensationInfo(ref listChannelH, ref matrixValueH, ref listErrAdustH);
                ListStringToUpperCase(listChannelH);

                List<SignalInfo> listSigInfo = tube.TubeInfo.ListSignal;
                int nSigCount = listSigInfo.Count;


                // The flags must exist before the engine call that takes them. The false flags
                // belong to exactly the signals gathered into the index lists below.
                CalcListReuseFlag(ref listResueFlag, listChannelA, listChannelH, tube);
                bool ret = CTG_Tube.ComputeEngineEventSection.SynchronousEventSectionCompensation(listEventSectionCompensation,
                listEventSection, listResueFlag);
                // A failed synchronization returns false before any compensation; an empty source
                // returns true with nothing to compute.
                if (ret == false)
                {
                    return false;
                }
                long totalCount = CTG_Tube.ComputeEngineEventSection.GetTotalCount(listEventSection);
                if (totalCount == 0)
                {
                    return true;
                }

                VListInt listSignalIndexA = new VListInt();
                VListInt listSignalIndexH = new VListInt();
                // Example: take signals [S0 non-fluorescence, S1 area on detector FL1, S2 height
                // on FL1, S3 area on FL2], an area matrix over FL1 and FL2, and a height matrix
                // over FL1 only. Then listSignalIndexA becomes [1, 3] and listSignalIndexH becomes
                // [2], while the reuse flags start [true, false, false, false].
                for (int i = 0; i < nSigCount; i++)
                {
                    if (listSigInfo[i].IsFluorescenceChannel() && listSigInfo[i].ChannelSignalType != EnumChannelSignalType.CustomSignal)
                    {
                        var cytometerChannel = tube.TubeInfo.CytometerInfo.FindChannel(listSigInfo[i]);
                        string detectorName = string.Empty;
                        if (cytometerChannel != null)
                        {
                            detectorName = cytometerChannel.Channel.ChannelName;
                        }

                        if (listSigInfo[i].ChannelSignalType == EnumChannelSignalType.Area)
                        {
                            int index = listChannelA.IndexOf(detectorName.ToUpperInvariant());
                            if (index != -1)
                            {
                                listSignalIndexA.Add(i);
                            }
                        }
                        else if (listSigInfo[i].ChannelSignalType == EnumChannelSignalType.High)
                        {
                            int index = listChannelH.IndexOf(detectorName.ToUpperInvariant());
                            if (index != -1)
                            {
                                listSignalIndexH.Add(i);
                            }
                        }

                    }
                }

                CompensationEx(listEventSectionCompensation, listEventSection,
                    matrixValueA, listErrAdustA, listSignalIndexA,
                    matrixValueH, listErrAdustH, listSignalIndexH, useMultiThread, tube.IsCollecting);

                // These lists are freed only after CompensationEx returns. In multithreaded mode
                // with at least one section, CompensationEx first waits for every worker, so no
                // worker still reads them.
                listSignalIndexA.Dispose();
                listSignalIndexH.Dispose();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Appends one flag per signal in ListSignal order, then one extra true per custom signal.
        /// A flag is true for non-fluorescence and custom signals, and for area or height signals
        /// whose detector is absent from the matching matrix.
        /// </summary>
        private static void CalcListReuseFlag(ref Compute.VListBool listReuseFlag,
            List<string> listChannelA, List<string> listChannelH, ITube tube)
        {
            List<SignalInfo> listSigInfo = tube.TubeInfo.ListSignal;
            int nSigCount = listSigInfo.Count;
            for (int i = 0; i < nSigCount; i++)
            {
                if (listSigInfo[i].IsFluorescenceChannel() == false || listSigInfo[i].ChannelSignalType == EnumChannelSignalType.CustomSignal)
                {
                    listReuseFlag.Add(true);
                    continue;
                }

                var cytometerChannel = tube.TubeInfo.CytometerInfo.FindChannel(listSigInfo[i]);
                string detectorName = string.Empty;
                if (cytometerChannel != null)
                {
                    detectorName = cytometerChannel.Channel.ChannelName;
                }

                if (listSigInfo[i].ChannelSignalType == EnumChannelSignalType.Area)
                {
                    int index = listChannelA.IndexOf(detectorName.ToUpperInvariant());
                    if (index != -1)
                    {
                        listReuseFlag.Add(false);
                    }
                    else
                    {
                        listReuseFlag.Add(true);
                    }
                }
                else if (listSigInfo[i].ChannelSignalType == EnumChannelSignalType.High)
                {
                    int index = listChannelH.IndexOf(detectorName.ToUpperInvariant());
                    if (index != -1)
                    {
                        listReuseFlag.Add(false);
                    }
                    else
                    {
                        listReuseFlag.Add(true);
                    }
                }

            }
            var customSignalList = tube.TubeInfo.ListCustomSignal;
            for (int i = 0; i < customSignalList.Count; i++)
            {
                listReuseFlag.Add(true);
            }
        }

        private static void InitList(ref List<float[]> listSignalValue, int nCount)
        {
            for (int i = 0; i < nCount; i++)
            {
                listSignalValue.Add(null);
            }
        }

        private static void ListStringToUpperCase(List<string> listData)
        {
            for (int i = 0; i < listData.Count; i++)
            {
                listData[i] = listData[i].ToUpperInvariant();
            }
        }

        /// <summary>
        /// Section i of the source pairs with section i of the output. The single-threaded path
        /// hands both whole lists and all matrices to the engine in one call.
        /// </summary>
        private static void CompensationEx(Compute.VListEventSection listEventSectionCompensation,
            VListEventSection listEventSection,
            Matrix matrixA, VListFloat listBackGroundA, VListInt listSignalIndexA,
            Matrix matrixH, VListFloat listBackGroundH, VListInt listSignalIndexH, bool useMultiThread,
            bool IsCollecting)
        {
            int nSecCount = listEventSection.Count;

            if (useMultiThread)
            {
                int maxSignalCount = Math.Max(listSignalIndexA.Count, listSignalIndexH.Count);
                // The counter is set to the section count before any work item is queued, so only
                // the last finishing worker's decrement reaches zero and sets the wait event.
                Interlocked.Exchange(ref m_ThreadCount, nSecCount);
                SetRunMultiThreadLimit(maxSignalCount, IsCollecting);
            }

            if (useMultiThread)
            {
                for (int i = 0; i < nSecCount; i++)
                {
                    // All work items share the same matrices, background lists and index lists;
                    // only the two section references differ.
                    CompensationData mData = new CompensationData();
                    mData.EventSection = listEventSection[i];
                    mData.EventSectionCompensation = listEventSectionCompensation[i];
                    mData.MatrixA = matrixA;
                    mData.ListBackGroundA = listBackGroundA;
                    mData.ListSignalIndexA = listSignalIndexA;
                    mData.MatrixH = matrixH;
                    mData.ListBackGroundH = listBackGroundH;
                    mData.ListSignalIndexH = listSignalIndexH;
                    ThreadPool.QueueUserWorkItem(Work_CompensationExInner, mData);
                }
            }
            else
            {
                CTG_Tube.ComputeEngineCompensation.CalcCompensation(listEventSectionCompensation,
                 listEventSection, matrixA, listBackGroundA, listSignalIndexA,
                 matrixH, listBackGroundH, listSignalIndexH);
            }


            // With zero sections, no work item runs to set the event, so the wait is skipped. The
            // AutoResetEvent resets itself when WaitOne returns, which leaves it unsignaled for
            // the next call.
            if (useMultiThread && nSecCount > 0)
            {
                CompensationData.waitEvent.WaitOne();
                ClearRunMultiThreadLimit();
            }
        }
        /// <summary>
        /// Each concurrent section is estimated at signalCount × capacity × 4 bytes of floats, and
        /// the thread limit is free memory divided by that, with a minimum of one. Example: 6
        /// signals and a capacity of 10000 give 240000 bytes, so 2400000 free bytes allow 10
        /// threads. While collecting, the limit is further capped at half the processor count, so
        /// on 8 processors it becomes 4.
        /// </summary>
        private static void SetRunMultiThreadLimit(int signalCount, bool IsCollecting)
        {
            int maxThreadCount = Environment.ProcessorCount;
            // With no compensated signals, the memory estimate is skipped and the limit stays at
            // the processor count.
            if (signalCount != 0)
            {
                int capacity = MemoryManage.GetCapacity();
                long estimateSizeInByteOfManagedCodeExecuteOnce = signalCount * capacity * 4; // float
                long surplusSize = MemoryManage.GetUpperSize() - MemoryManage.GetUseSize();
                maxThreadCount = (int)(surplusSize / estimateSizeInByteOfManagedCodeExecuteOnce);
                if (maxThreadCount < 1)
                {
                    maxThreadCount = 1;
                }
            }

            if (IsCollecting)
            {
                maxThreadCount = Math.Min(maxThreadCount, Environment.ProcessorCount / 2);
                if (maxThreadCount < 1)
                {
                    maxThreadCount = 1;
                }
                // During collection, the semaphore is rebuilt only when the limit differs from the
                // one it was built with. Its initial count is the limit and its maximum is the
                // processor count.
                if (maxThreadCount != CompensationData.InitCount || CompensationData.Semaphore == null)
                {
                    ResetRunMultiThreadLimit();
                    CompensationData.Semaphore = new Semaphore(maxThreadCount, Environment.ProcessorCount);
                    CompensationData.InitCount = maxThreadCount;
                }
            }
            else
            {
                // Outside collection, a limit below the processor count always gets a new
                // semaphore, because the reset just before it clears Semaphore and InitCount.
                // Otherwise no semaphore exists, and workers run without this limit.
                if (maxThreadCount < Environment.ProcessorCount)
                {
                    ResetRunMultiThreadLimit();

                    if (maxThreadCount != CompensationData.InitCount || CompensationData.Semaphore == null)
                    {

                        CompensationData.Semaphore = new Semaphore(maxThreadCount, Environment.ProcessorCount);
                        CompensationData.InitCount = maxThreadCount;
                    }
                }
                else
                {
                    ResetRunMultiThreadLimit();
                }
            }
        }

        private static void ClearRunMultiThreadLimit()
        {
        }

        /// <summary>
        /// Disposes the shared semaphore and zeroes InitCount, so the next SetRunMultiThreadLimit
        /// builds a new one.
        /// </summary>
        private static void ResetRunMultiThreadLimit()
        {
            if (CompensationData.Semaphore != null)
            {
                CompensationData.Semaphore.Close();
                CompensationData.Semaphore.Dispose();
            }
            CompensationData.Semaphore = null;
            CompensationData.InitCount = 0;
        }

        private static int m_ThreadCount = 0;
        private static void Work_CompensationExInner(object state)
        {
            // A worker holds one semaphore slot only while computing its section, and releases it
            // before decrementing the shared counter.
            if (CompensationData.Semaphore != null)
            {
                CompensationData.Semaphore.WaitOne();
            }

            CompensationData cmData = (CompensationData)state;
            CTG_Tube.ComputeEngineCompensation.CalcCompensation_Section(cmData.EventSectionCompensation,
                cmData.EventSection, cmData.MatrixA, cmData.ListBackGroundA, cmData.ListSignalIndexA,
                cmData.MatrixH, cmData.ListBackGroundH, cmData.ListSignalIndexH);

            if (CompensationData.Semaphore != null)
            {
                CompensationData.Semaphore.Release();
            }

            if (Interlocked.Decrement(ref m_ThreadCount) == 0)
            {
                CompensationData.waitEvent.Set();
            }
        }


        /// <summary>
        /// Work item for one section on the thread pool. Its static members are shared by all
        /// calls: the completion event, the optional semaphore and the count that semaphore was
        /// built with.
        /// </summary>
        private class CompensationData
        {
            public Compute.EventSection EventSection;
            public Compute.EventSection EventSectionCompensation;



            public Compute.Matrix MatrixA;
            public Compute.VListFloat ListBackGroundA;
            public Compute.VListInt ListSignalIndexA;
            public Compute.Matrix MatrixH;
            public Compute.VListFloat ListBackGroundH;
            public Compute.VListInt ListSignalIndexH;

            public static EventWaitHandle waitEvent = new AutoResetEvent(false);
            public static Semaphore Semaphore = null;

            public static int InitCount = 0;
        }

    }
}
