/*
 * Renames fluorescent channels through the tube manager and copies the new names into an
 * instrument configuration. Do needs DictFluorescent and TubeManage. It opens a save batch with
 * BeginSaveTubeText and asks the manager to set the names, passing ApplyToAll. When CytometerInfo
 * is given, it then copies the current tube's signal channel names into the matching signals and
 * channels of that configuration before EndSaveTubeText closes the batch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using CMN_Command;
using CTG_Cytometer_RDC;
using CTG_Signal_RDC;

namespace EldaTec
{
    class CTG_Command_ChangeChannelName : CMN_Command.CMN_Command, ICommand_ChangeChannelName
    {
        private Dictionary<EnumChannelDefine, string> m_DictFluorescent;
        private ITubeManage m_TubeManage;
        /// <summary>
        /// Defaults to false and is passed unchanged to SetFluorescentChannelName.
        /// </summary>
        private bool m_bApplyToAll = false;
        private CytometerInfo m_CytometerInfo;

        public CTG_Command_ChangeChannelName()
        {
            this.IsUserModify = true;
        }

        public CytometerInfo CytometerInfo
        {
            get { return m_CytometerInfo; }
            set { m_CytometerInfo = value; }
        }

        public bool ApplyToAll
        {
            get { return m_bApplyToAll; }
            set { m_bApplyToAll = value; }
        }

        public ITubeManage TubeManage
        {
            get { return m_TubeManage; }
            set { m_TubeManage = value; }
        }

        public Dictionary<EnumChannelDefine, string> DictFluorescent
        {
            get { return m_DictFluorescent; }
            set { m_DictFluorescent = value; }
        }

        public override void Do()
        {
            if (m_DictFluorescent == null)
            {
                throw new Exception("Command need prepare DictFluorescent!");
            }

            if (m_TubeManage == null)
            {
                throw new Exception("Command need prepare TubeManage!");
            }

        

            // BeginSaveTubeText and EndSaveTubeText bracket both the rename and the configuration
            // update, so any new tube-text change belongs between them.
            TubeManage.BeginSaveTubeText();
            TubeManage.SetFluorescentChannelName(m_DictFluorescent, m_bApplyToAll);
            //由于本功能所相关模块的调取都是以当前样本为基准进行调工，因此当前样本的就只需要保存，
            //以便在打开当前样本或预览最近信息时直接显示当前的通道信息；而当ApplyToAll情况下以当前样本的通道信息修改所有样本的
            //通道信息，因此修改所有样本时也不需要加载各个样本，采用文件修改的方式。
            if (CytometerInfo!=null)
            {
                // TubeManage.Current is used without a null check, so this block needs a current
                // tube whenever CytometerInfo is set.
                for (int i = 0; i < TubeManage.Current.TubeInfo.ListSignal.Count; i++)
                {
                    for (int j = 0; j < CytometerInfo.ListSignal.Count; j++)
                    {
                        // Signals are matched with IsEqual, and only the first match is updated
                        // before the inner loop stops.
                        if (TubeManage.Current.TubeInfo.ListSignal[i].IsEqual(CytometerInfo.ListSignal[j]))
                        {
                            // The SignalInfo is read out, renamed and written back into the list.
                            // The write-back keeps the change even when SignalInfo is a value
                            // type.
                            SignalInfo info = CytometerInfo.ListSignal[j];
                            info.ChannelName = TubeManage.Current.TubeInfo.ListSignal[i].ChannelName;
                            CytometerInfo.ListSignal[j] = info;
                            break;
                        }
                    }
                    for (int j = 0; j < CytometerInfo.ListChannels.Count; j++)
                    {
                        // Channels are matched by ChannelID instead of name, because the name is
                        // the value being replaced.
                        if (TubeManage.Current.TubeInfo.ListSignal[i].ChannelID == CytometerInfo.ListChannels[j].Channel.ChannelID)
                        {
                            // The Channel is read, renamed and assigned back, so the change holds
                            // whether Channel is a value or a reference type.
                            Channel ch=CytometerInfo.ListChannels[j].Channel;
                            ch.ChannelName = TubeManage.Current.TubeInfo.ListSignal[i].ChannelName;
                            CytometerInfo.ListChannels[j].Channel = ch;
                            break;
                        }
                    }
                }
            }
            TubeManage.EndSaveTubeText();

        }

        /// <summary>
        /// 撤消命令
        /// </summary>
        public override void Undo()
        {
            //通道名称更改暂时不支持撤消操作
        }

        public override void Serialize(IFormatter formatter, Stream stream)
        {

        }

        public override void Deserialize(IFormatter formatter, Stream stream)
        {

        }
    }
}
