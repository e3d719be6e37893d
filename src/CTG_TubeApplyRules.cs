/*
 * Decides whether one acquisition channel setup can stand in for another, and extracts the channel
 * groups that the comparison and the tube editing code work with. Two checks are offered:
 * CheckUseChannelExist matches the source's used fluorescence channels against the target by name,
 * and CheckAcqApplyTo requires every channel name in use in the source to appear in the
 * destination. The remaining helpers look up the threshold and width channels, list used
 * fluorescence channels, and list fluorescence channels or name-differing channels relative to a
 * reference list. Every method is static and reads only the CytometerInfo objects passed in.
 */
using CTG_Cytometer_RDC;
using CTG_Tube_RDC;
using System;
using System.Collections.Generic;

namespace EldaTec
{
    /// <summary>
    /// CTGTubeApplyRule, 实验管约束类
    /// </summary>
    public class CTG_TubeApplyRules
    {
        /// <summary>
        /// 检查数据采集仪的相关的属性是否一致
        /// </summary>
        /// <param name="srcInfo">数据采集的配置信息</param>
        /// <param name="tgtInfo">要与之关联的数据采集的配置信息</param>
        /// <returns></returns>
        public static bool CheckUseChannelExist(CytometerInfo srcInfo, CytometerInfo tgtInfo)
        {
            // Collects the source's used fluorescence channels; targetChannels collects the distinct
            // target channels matched to them by name.
            List<CytometerChannel> fluorescence = new List<CytometerChannel>();
            List<CytometerChannel> targetChannels = new List<CytometerChannel>();

            foreach (CytometerChannel cc in srcInfo.ListChannels)
            {
                if (cc.IsFluorescence() && cc.UseFluorescence)
                {
                    fluorescence.Add(cc);

                    CytometerChannel tgtCC = tgtInfo.FindChannel(cc.Channel.ChannelName);
                    // Each target channel is counted once, so two source channels that resolve to
                    // the same target make the counts differ and the check fail.
                    if (tgtCC != null && !targetChannels.Contains(tgtCC))
                    {
                        targetChannels.Add(tgtCC);
                    }
                }
            }
            // Equal counts mean every used source channel found its own target channel; e.g. the
            // source uses FL1 and FL2 and the target has only FL1: 2 against 1, so false.
            if (fluorescence.Count != targetChannels.Count)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 检查ACQ的通道属性是否被包含
        /// </summary>
        /// <param name="srcInfo">数据采集的配置信息</param>
        /// <param name="dstInfo">要与之关联的数据采集的配置信息</param>
        /// <returns></returns>
        public static bool CheckAcqApplyTo(CytometerInfo srcInfo, CytometerInfo dstInfo)
        {
            // Both lists hold upper-cased names, so the comparison ignores case.
            List<string> sourceNames = GetListChannelNames(srcInfo);
            List<string> destinationNames = GetListChannelNames(dstInfo);

            // List.Remove drops only the first equal entry per destination name, and extra
            // destination channels are simply ignored.
            foreach (string name in destinationNames)
            {
                //源配置的通道中，删除目标配置包含的通道
                sourceNames.Remove(name);
            }
            // True when every source name was found in the destination; e.g. source {FSC, SSC,
            // FL1} against destination {FSC, SSC, FL1, FL2} leaves nothing, so true, while the
            // reverse leaves FL2, so false. An empty source also gives true.
            if (sourceNames.Count == 0)
            {//没有剩余的通道
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取使用中的通道名称（大写）
        /// </summary>
        /// <param name="info">数据采集的配置信息</param>
        /// <returns></returns>
        private static List<string> GetListChannelNames(CytometerInfo info)
        {
            List<string> names = new List<string>();
            foreach (CytometerChannel cc in info.ListChannels)
            {
                // Non-fluorescence channels always count as in use; fluorescence channels count
                // only when UseFluorescence is set.
                if (!cc.IsFluorescence())
                {
                    names.Add(cc.Channel.ChannelName.ToUpperInvariant());
                }
                else
                {
                    if (cc.UseFluorescence)
                    {
                        names.Add(cc.Channel.ChannelName.ToUpperInvariant());
                    }
                }
            }
            return names;
        }

        /// <summary>
        /// 获取阈值的两个通道
        /// </summary>
        /// <param name="info">数据采集的配置信息</param>
        /// <param name="primaryChannel">主阈值通道</param>
        /// <param name="secondaryChannel">第二阈值通道</param>
        public static void GetThresholdChannels(CytometerInfo info, out CytometerChannel primaryChannel, out CytometerChannel secondaryChannel)
        {
            primaryChannel = info.FindChannel(info.CytometerTriggerLogic.PrimaryChannelName);
            // A secondary threshold channel exists only when the trigger logic is not Single;
            // otherwise it is set to null so callers can tell single-channel triggering.
            if (info.CytometerTriggerLogic.TriggerLogic != EnumTriggerLogicDefine.Single)
            {
                secondaryChannel = info.FindChannel(info.CytometerTriggerLogic.SecondChannelName);
            }
            else
            {
                secondaryChannel = null;
            }
        }

        /// <summary>
        /// 获取宽度通道
        /// </summary>
        /// <param name="info">数据采集的配置信息</param>
        /// <param name="widthChannel">宽度通道</param>
        public static void GetWidthChannel(CytometerInfo info, out CytometerChannel widthChannel)
        {
            widthChannel = info.FindChannel(info.WidthChannelName);
        }

        /// <summary>
        /// 获取已使用的荧光通道
        /// </summary>
        /// <param name="info">数据采集的配置信息</param>
        public static List<CytometerChannel> GetUsedFluorescenceChannel(CytometerInfo info)
        {
            List<CytometerChannel> listChannels = new List<CytometerChannel>();
            foreach (CytometerChannel cc in info.ListChannels)
            {
                if (cc.IsFluorescence() && cc.UseFluorescence)
                {
                    listChannels.Add(cc);
                }
            }
            return listChannels;
        }

        /// <summary>
        /// 获取未实验管参考的荧光通道
        /// </summary>
        /// <param name="info">数据采集的配置信息</param>
        /// <param name="listChannelsRef">实验管参考的通道</param>
        public static List<CytometerChannel> GetExcludeFluorescenceChannel(CytometerInfo info, List<CytometerChannel> listChannelsRef)
        {
            // Reference channels come from another setup, so they are first mapped by channel ID
            // to this setup's own channel objects; Contains at the next loop then compares objects
            // of the same setup.
            List<CytometerChannel> listChannels = new List<CytometerChannel>();
            List<CytometerChannel> refChannels = new List<CytometerChannel>();

            foreach (CytometerChannel cc in listChannelsRef)
            {
                CytometerChannel tempCC = info.FindChannel(cc.Channel.ChannelID);
                if (tempCC != null)
                {
                    refChannels.Add(tempCC);
                }
            }
            // The result holds every fluorescence channel of this setup, used or not, that no
            // reference channel mapped to.
            foreach (CytometerChannel cc in info.ListChannels)
            {
                if (cc.IsFluorescence())
                {
                    if (!refChannels.Contains(cc))
                    {
                        listChannels.Add(cc);
                    }
                }
            }

            return listChannels;
        }

        /// <summary>
        /// 获取名称发生变化的配置通道
        /// </summary>
        /// <param name="info">数据采集的配置信息</param>
        /// <param name="listChannelsRef">实验管参考的通道</param>
        public static List<CytometerChannel> GetNameChangedChannel(CytometerInfo info, List<CytometerChannel> listChannelsRef)
        {
            List<CytometerChannel> listChannels = new List<CytometerChannel>();

            foreach (CytometerChannel cc in listChannelsRef)
            {
                // A channel found by the reference name is reported when its own name differs from
                // the reference name ignoring case, and reference channels with no match are
                // skipped.
                CytometerChannel tempCC = info.FindChannel(cc.Channel.ChannelName);
                if (tempCC != null)
                {
                    if (!String.Equals(tempCC.Channel.ChannelName, cc.Channel.ChannelName, StringComparison.OrdinalIgnoreCase))
                    {
                        listChannels.Add(tempCC);
                    }
                }
            }
            return listChannels;
        }
    }
}
