/*
 * Estimates how much memory a tube's event data needs and how many events fit within the memory
 * upper size. Every channel is weighted as a number of float signals: two fixed, two per
 * non-fluorescence channel and four per fluorescence channel in use. Data is counted in sections
 * of MemoryManage capacity events.
 */
using System;
using System.Collections.Generic;
using CTG_Tube_RDC;
using Compute;
using CTG_Signal_RDC;
using CTG_Tube_WDC;
using CTG_Cytometer_RDC;

namespace EldaTec
{
    public class CTG_CalcTubeUpperLimit
    {
        private const int FixCount = 2;

        public static long CalcUpperLimit(ITube tube)
        {
            int capacity = MemoryManage.GetCapacity();
            long sectionCount = CalcUpperLimitSectionCount(tube);

            //各个Tube上限相同，不用加上tube个数
            long upperLimitEventCount = sectionCount * capacity;
            return upperLimitEventCount;
        }

        public static long CalcUpperLimitSectionCount(ITube tube)
        {
            int useFluorescenceCount;
            int noFluorescenceCount;
            GetCountsOfChannel(tube, out useFluorescenceCount, out noFluorescenceCount);

            // Example: 2 non-fluorescence channels and 3 used fluorescence channels give 2 + 4 +
            // 12 = 18 signals.
            int signalCount = FixCount +
                noFluorescenceCount * 2 +
                useFluorescenceCount * 4;
            long size = GetTubeDataMemorySize();

            int capacity = MemoryManage.GetCapacity();
            // One section costs signals × capacity × 4 bytes. With 18 signals, a capacity of 10000
            // and 1073741824 bytes, that is 720000 bytes per section and floor(1491.3) = 1491
            // sections, which CalcUpperLimit turns into 14910000 events.
            double exactSectionCount = (double)size / (double)(signalCount * capacity * 4);
            long singleSectionCount = (long)Math.Floor(exactSectionCount);
            return singleSectionCount;
        }

        private static void GetCountsOfChannel(ITube tube, out int useFluorescenceCount, out int noFluorescenceCount)
        {
            List<CytometerChannel> listCha = tube.TubeInfo.CytometerInfo.ListChannels;
            useFluorescenceCount = 0;
            noFluorescenceCount = 0;
            for (int i = 0; i < listCha.Count; i++)
            {
                CytometerChannel cha = listCha[i];
                if (cha.IsFluorescence() == false)
                {
                    noFluorescenceCount++;
                    continue;
                }
                // Fluorescence channels with UseFluorescence off fall through and are counted in
                // neither total.
                if (cha.IsFluorescence() == true && cha.UseFluorescence == true)
                {
                    useFluorescenceCount++;
                    continue;
                }
            }
        }


        public static long CalcTubeMemorySize(ITube tube)
        {
            int useFluorescenceCount;
            int noFluorescenceCount;
            GetCountsOfChannel(tube, out useFluorescenceCount, out noFluorescenceCount);

            int signalCount = FixCount +
                noFluorescenceCount * 2 +
                useFluorescenceCount * 4;
            int capacity = MemoryManage.GetCapacity();
            int sectionCount = 0;
            // A loaded tube is sized by its EventCount and any other tube by TubeInfo.Total,
            // rounded up to whole sections: 25000 events at a capacity of 10000 take 3 sections.
            if (tube.IsLoadData)
            {
                sectionCount = (int)Math.Ceiling((double)tube.EventCount / (double)capacity);
            }
            else
            {
                sectionCount = (int)Math.Ceiling((double)tube.TubeInfo.Total / (double)capacity);
            }

            long sizeInByte = (long)sectionCount * (long)signalCount * capacity * 4;
            return sizeInByte;
        }

        /// <summary>
        /// 内存可以分配
        /// </summary>
        /// <returns></returns>
        public static long GetTubeDataMemorySize()
        {
            long size = MemoryManage.GetUpperSize();
            return size;
        }

        public static long GetTubeDataMemorySizeConfig()
        {
            ITubeSettings tubeSetting = CTG_Tube_WDC_Factory.CreateTubeSettings();
            long analysisTubeMemoryUpperLimitInMB = tubeSetting.AnalysisTubeMemoryUpperLimit_MB;
            // The setting is in megabytes and the arithmetic is done in long, so 2048 MB gives
            // 2147483648 bytes.
            long analysisTubeMemoryUpperLimitInByte = analysisTubeMemoryUpperLimitInMB * 1024 * 1024;
            return analysisTubeMemoryUpperLimitInByte;
        }

        public static bool IsCanLoadTubeDataAtMemoryConfig(ITube tube)
        {
            // The limit compared here comes from CalcUpperLimit, which uses
            // MemoryManage.GetUpperSize rather than the configured megabyte setting.
            long size = CalcUpperLimit(tube);
            if (tube.TubeInfo.Total <= size)
            {
                return true;
            }
            return false;
        }



    }
}
