/*
 * Renames the width channel. With no tube, it changes the instrument settings held in
 * CytometerInfo, rebuilds their signal list and informs the manager's observers through a
 * temporary tube built from that list. With a tube, it renames the tube's width signal, flags the
 * tube's text as changed, and also updates CytometerInfo when that contains all of the tube's
 * channels. A tube that is collecting has its signal lists patched directly; otherwise the tube's
 * own ModifyWidthChannel is used. Only WidthChannelName is checked. Nothing is audited, and Undo
 * does nothing.
 */
using System.Collections.Generic;
using CMN_Command;
using CTG_Signal_RDC;
using CTG_Cytometer_RDC;
using CMN_Patterns.Observer;

namespace EldaTec
{
    /// <summary>
    /// 修改宽度通道命令
    /// </summary>
    class CTG_Command_ModifyWidthChannel : CMN_Command.CMN_Command, ICommand_ModifyWidthChannel
    {
        //功能：修改道名称 ，并更新信号管理器中的信号，并修改相应Tube中的宽度信息
        #region 变量
        /// <summary>
        /// Tube
        /// </summary>
        private ITube m_Tube = null;
        /// <summary>
        /// Tube Manage
        /// </summary>
        private ITubeManage m_TubeManage = null;

        /// <summary>
        /// The instrument settings to edit. When it is null and no tube is set, Do changes nothing
        /// after the name check.
        /// </summary>
        CytometerInfo m_CytometerInfo = null;

        private string m_WidthChannelName;
        #endregion

        #region 构造函数
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public CTG_Command_ModifyWidthChannel()
        {
            this.IsUserModify = true;
        }
        #endregion

        #region 属性
        /// <summary>
        /// Tube
        /// </summary>
        public ITube Tube
        {
            get
            {
                return this.m_Tube;
            }
            set
            {
                this.m_Tube = value;
            }
        }


        /// <summary>
        /// Tube Manage
        /// </summary>
        public ITubeManage TubeManage
        {
            get
            {
                return this.m_TubeManage;
            }
            set
            {
                this.m_TubeManage = value;
            }
        }

        /// <summary>
        /// 待修改的道信息
        /// </summary>
        public CytometerInfo CytometerInfo
        {
            get
            {
                return m_CytometerInfo;
            }
            set
            {
                m_CytometerInfo = value;
            }
        }

        /// <summary>
        /// 宽度道名称
        /// </summary>
        public string WidthChannelName
        {
            get
            {
                return m_WidthChannelName;
            }

            set
            {
                m_WidthChannelName = value;
            }
        }

        #endregion
        #region 方法

        /// <summary>
        /// 执行
        /// 如果修改的Tube为空，则一个Tube也不存在
        /// 则只需要修改仪器配置文件中的宽度道名称即可
        /// 如果Tube不为空则需要修改Tube文件和仪器配置文件中的宽度道名称
        /// </summary>
        public override void Do()
        {
            // A null or empty name throws before anything is changed.
            if (string.IsNullOrEmpty(m_WidthChannelName))
            {
                throw new System.Exception("Command need prepare m_WidthChannelName!");
            }
            if (m_Tube == null)
            {
                //修改仪器配置文件中的道名称
                if (this.CytometerInfo != null)
                {
                    //修改仪器配置文件中的道名称
                    this.m_CytometerInfo.WidthChannelName = m_WidthChannelName;
                    // UpdateListSignal runs after the name is set, so the rebuilt list uses the
                    // new width name.
                    CytometerInfo.UpdateListSignal();
                    //修改Tube编辑管理器的相关的Tube和命令
                    ITube tube = EldaTec_Factory.CreateTube();
                    // The temporary tube takes the manager's group and the refreshed signal list,
                    // so observers of CytometerInfoChanged can read the new signals from
                    // EditObject.
                    tube.GroupID = this.m_TubeManage.GroupID;
                    tube.TubeInfo.ListSignal = CytometerInfo.ListSignal;
                    tube.ComposeListSignal();
                    this.m_TubeManage.EditObject = tube;
                    m_TubeManage.Notify((int)EnumSubjectMessage.CytometerInfoChanged);
                    // EditObject holds the temporary tube only for the notification above and is
                    // cleared right after.
                    this.m_TubeManage.EditObject = null;
                }

            }
            else//需要修改具体的Tube，那么就要修改数据库中的集合，并修改仪器配置文件
            {
                if (m_Tube.IsCollecting)//修改正在采集的道名称
                {                    
                    // While collecting, the name is written into the tube's instrument info and
                    // the width signal in both lists is renamed in place; ComposeListSignal then
                    // rebuilds the composed list from them.
                    m_Tube.TubeInfo.CytometerInfo.WidthChannelName = m_WidthChannelName;
                    UpdateWidthSignal(m_Tube.TubeInfo.CytometerInfo.ListSignal, m_WidthChannelName);
                    UpdateWidthSignal(m_Tube.TubeInfo.ListSignal, m_WidthChannelName);

                    Tube.ComposeListSignal();
                    m_Tube.Notify((int)EnumSubjectMessage.CytometerInfoChanged);
                }
                else
                {
                    //修改还未采集的道名称
                    m_Tube.ModifyWidthChannel(m_WidthChannelName);              
                    
                    // Both branches send the same notification once the tube has been changed.
                    m_Tube.Notify((int)EnumSubjectMessage.CytometerInfoChanged);
                }
                // Runs for both the collecting and the non-collecting tube.
                m_TubeManage.SetTubeTextChangedFlag(m_Tube);//文本修改再保存

                //如果编辑Tube和下位机的Tube一致 修改编辑的集合列表
                if (CytometerInfo != null &&
                    this.CytometerInfo.IsContainAllChannelsOfCytometer(Tube.TubeInfo.CytometerInfo))
                {
                    //修改仪器配置文件中的道名称
                    this.m_CytometerInfo.WidthChannelName = m_WidthChannelName;
                    CytometerInfo.UpdateListSignal();
                }                
            }
        }

        /// <summary>
        /// Renames the first Width-type signal to the channel name plus "-Width", so "A" becomes
        /// "A-Width". Any later width signals, and lists with no width signal, are left alone.
        /// Copying the element into tmp, changing it and storing it back at index i makes the
        /// change reach the list even when SignalInfo is a value type.
        /// </summary>
        private void UpdateWidthSignal(List<SignalInfo> listSignal, string widthChannelName)
        {
            for (int i = 0; i < listSignal.Count; i++)
            {
                if (listSignal[i].ChannelSignalType == EnumChannelSignalType.Width)
                {
                    SignalInfo tmp = listSignal[i];
                    tmp.SignalName = widthChannelName + "-Width";
                    listSignal[i] = tmp;
                    break;
                }
            }
        }



        public override void Undo()
        {
        }


        #endregion

        public override void Serialize(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {

        }

        public override void Deserialize(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {

        }

    }
}
