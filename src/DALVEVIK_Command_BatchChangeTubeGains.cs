/*
 * Applies a map from channel name to gain onto the system instrument configuration and then
 * notifies the tube of a batch gain change. Gains are written only when CytometerInfo_System is
 * set and contains every channel of the tube's configuration. Channels missing from
 * DicChannelGainMap keep their gain. The tube's parameter relation is cleared before the
 * notification.
 */
using System.Collections.Generic;
using CMN_Command;
using CMN_Patterns.Observer;
using CTG_AuditTrail_EDC;
using CTG_Cytometer_RDC;
using CTG_Signal_RDC;
using CTG_Tube_RDC.ParamRelation;

namespace EldaTec
{
    /// <summary>
    /// 批量改变以太通道增益
    /// </summary>
    class CTG_Command_BatchChangeTubeGains : CMN_Command.CMN_Command, ICommand_BatchChangeTubeGains
    {
        public CTG_Command_BatchChangeTubeGains()
        {
            this.IsUserModify = true;
        }
        /// <summary>
        /// 样本管
        /// </summary>
        public ITube Tube { get; set; }
        public Dictionary<string, int> DicChannelGainMap { get; set; }
        
        /// <summary>
        /// 仪器配置信息
        /// </summary>
        public CytometerInfo CytometerInfo_System { get; set; }

        /// <summary>
        /// 命令执行函数
        /// </summary>
        public override void Do()
        {
            // A null Tube makes Do return silently instead of throwing.
            if (Tube == null)
            {
                return;
            }


            if (CytometerInfo_System != null)
            {
                if (CytometerInfo_System.IsContainAllChannelsOfCytometer(Tube.TubeInfo.CytometerInfo))
                {
                    List<CytometerChannel> ListChannels = CytometerInfo_System.ListChannels;
                    for (int i = 0; i < ListChannels.Count; i++)
                    {
                        // DicChannelGainMap must be non-null once the system configuration
                        // qualifies. Keys must match channel names exactly. Example: an entry "X"
                        // mapped to 350 sets the gain of the system channel named X to 350.
                        if (DicChannelGainMap.ContainsKey(ListChannels[i].Channel.ChannelName))
                        {
                            ListChannels[i].Gain = DicChannelGainMap[ListChannels[i].Channel.ChannelName];
                        }
                    }
                }
            }

            //将相关数据重置，避免使用的旧数据重置改变的增益值

            if (Tube.HaveParameterRelation)
            {
                // Clearing is skipped when the tube has no parameter relation.
                Tube.ClearRelation();
            }
            Tube.Notify((int)Tube_NotifyType.TUBE_BATCHTUBE_CHANGEGAIN);
        }


    }
}
