/*
 * Creates one new tube from the prepared cytometer and compensation settings, adds it to the tube
 * manager and writes an audit entry. Do needs TubeManage, CytometerInfo and both compensation
 * infos set first. It builds the tube, optionally pushes channel gains into both compensation
 * matrices, copies valid custom signals from the tube that is current at that moment, and then
 * adds the tube. The created tube is kept in m_newTube, so running Do again on the same command
 * only makes that tube current again. Undo only restores the previously current tube; the added
 * tube stays in the manager.
 */
using System;
using System.Collections.Generic;
using CMN_Command;
using CMN_DataManage;
using CMN_Patterns.Observer;
using CTG_Tube_RDC;
using CTG_Cytometer_RDC;
using CTG_Signal_RDC;
using CTG_MessageNotify;
using CTG_AuditTrail_EDC;



namespace EldaTec
{
    /// <summary>
    /// 新建文件命令(可以添加到命令中心管理，支持撤销)
    /// </summary>
    class CTG_Command_AddTube : CMN_Command.CMN_Command, ICommand_AddTube
    {
        private ITubeManage m_TubeManage;
        private CytometerInfo m_CytometerInfo;
        private bool m_bUseCompensation;
        private bool m_bAHCompSync;

        private CompensationInfo m_CompensationInfoHeight;
        private CompensationInfo m_CompensationInfoArea;

        private uint m_groupID = 0;

        /// <summary>
        /// Set in Do to the tube that was current before the new one is added. It stays null when
        /// nothing was current, and then Undo does nothing.
        /// </summary>
        private ITube m_preCurrentTube = null;
        private string m_TubeLocation = string.Empty;
        private string m_sampleID = string.Empty;
        public string SampleID
        {
            get { return m_sampleID; }
            set { m_sampleID = value; }
        }

        /// <summary>
        /// IsAuditTrail is read in Do to decide whether to log. A derived command's constructor
        /// runs after this one, so these flags still hold there unless it changes them.
        /// </summary>
        public CTG_Command_AddTube()
        {
            IsUserModify = true;
            IsNeedBlockUserInput = true;
            IsAuditTrail = true;

            IsCanUndo = true;
        }

        public bool UseCompensation
        {
            get { return m_bUseCompensation; }
            set { m_bUseCompensation = value; }
        }

        public bool AHCompSync
        {
            get { return m_bAHCompSync; }
            set { m_bAHCompSync = value; }
        }

        public CompensationInfo CompensationInfoHeight
        {
            get { return m_CompensationInfoHeight; }
            set { m_CompensationInfoHeight = value; }
        }
        public CompensationInfo CompensationInfoArea
        {
            get { return m_CompensationInfoArea; }
            set { m_CompensationInfoArea = value; }
        }

        public CytometerInfo CytometerInfo
        {
            get { return m_CytometerInfo; }
            set { m_CytometerInfo = value; }
        }

        public ITubeManage TubeManage
        {
            get { return m_TubeManage; }
            set { m_TubeManage = value; }
        }

        public string TubeLocation
        {
            get { return m_TubeLocation; }
            set { m_TubeLocation = value; }
        }
        public uint GroupID
        {
            get { return m_groupID; }
            set { m_groupID = value; }
        }

        /// <summary>
        /// Null until the first Do succeeds; once set, Do switches to reselecting it. Derived
        /// commands reset it to null to force another tube to be created.
        /// </summary>
        protected ITube m_newTube;
        /// <summary>
        /// When true, the new tube takes the current tube's ParameterRelation and
        /// ParameterTimeStamp values.
        /// </summary>
        public bool IsSyncLinked { set; get; } = false;

        public override void Do()
        {
            if (m_TubeManage == null) { throw new Exception("Command need prepare TubeManage!"); }

            if (CytometerInfo == null) { throw new Exception("CTG_Command_AddTube need m_CytometerInfo,Please add it in CTG_CommandCenter.PreExcute()!"); }
            if (CompensationInfoHeight == null || CompensationInfoArea == null) { throw new Exception("CTG_Command_AddTube need CompensationInfo,Please add it in CTG_CommandCenter.PreExcute()!"); }

            // On a repeat run such as redo, the tube from the first run is made current again
            // instead of adding a duplicate.
            if (m_newTube != null)
            {
                Msg_Current_Tube_Parameter msgPara = new Msg_Current_Tube_Parameter();
                msgPara.Tube = m_newTube;
                m_TubeManage.SetCurrentWithPara(m_newTube, msgPara);

                return;
            }

            // Read before Add so that Undo can return to the tube that was current before this
            // command.
            m_preCurrentTube = m_TubeManage.Current;

            //生成新Tube;
            ITube newTube = EldaTec_Factory.CreateTube();
            newTube.TubeInfo.Operator = EldaTec_Factory.Operator;
            newTube.GroupID = m_TubeManage.GroupID;
            newTube.Name = m_TubeManage.GenerateNewTubeName(m_TubeManage.GroupID);
            newTube.TubeInfo.CytometerInfo = CytometerInfo;
            newTube.TubeInfo.ListSignal = CytometerInfo.ListSignal;
            newTube.UseCompensation = UseCompensation;
            newTube.AHCompSync = AHCompSync;
            newTube.CompensationInfoHeight = CompensationInfoHeight;
            newTube.CompensationInfoArea = CompensationInfoArea;

            newTube.Location = this.m_TubeLocation;
            newTube.SampleNO = this.m_sampleID;

            //同步通道间补偿
            if (newTube.TubeInfo.IsFollow)
            {
                // With IsFollow set, each cytometer channel's gain is written into whichever
                // compensation matrix contains that channel name. Only after that are both
                // matrices recalculated, so the calculation sees every updated gain.
                newTube.CheckCompensationInfo();
                string channelName;
                int gain;
                for (int i = 0; i < newTube.TubeInfo.CytometerInfo.ListChannels.Count; i++)
                {
                    channelName = newTube.TubeInfo.CytometerInfo.ListChannels[i].Channel.ChannelName;
                    gain = newTube.TubeInfo.CytometerInfo.ListChannels[i].Gain;
                    if (newTube.CompensationInfoArea.IsMatrixContainChannelName(channelName))
                    {
                        newTube.CompensationInfoArea.SetGainAndUpdateCompensation(channelName, gain);
                    }
                    if (newTube.CompensationInfoHeight.IsMatrixContainChannelName(channelName))
                    {
                        newTube.CompensationInfoHeight.SetGainAndUpdateCompensation(channelName, gain);
                    }
                }
                newTube.CompensationInfoHeight.CalcCompensationData();
                newTube.CompensationInfoArea.CalcCompensationData();
            }

            // TubeManage.Current is still the previous tube here because Add has not run yet, so
            // custom signals and sync links come from the tube the user was on. With no current
            // tube, the new tube gets neither.
            ITube currentTube = this.TubeManage.Current;
            if (currentTube != null)
            {
                List<CustomSignalInfo> listCustomSignal = newTube.CheckVaildCustomSignal(currentTube.TubeInfo.ListCustomSignal);
                newTube.TubeInfo.ListCustomSignal = listCustomSignal;
                // ListSignal is recomposed after ListCustomSignal is replaced, so the combined
                // signal list includes the copied custom signals.
                newTube.ComposeListSignal();

                if (IsSyncLinked)
                {
                    newTube.ParameterRelation = currentTube.ParameterRelation;


                    newTube.ParameterTimeStamp = currentTube.ParameterTimeStamp;
                }
            }

            m_TubeManage.Add(newTube);

            m_newTube = newTube;

            if (IsAuditTrail)
            {
                IAuditTrailLog newTubeTrailLog = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.Add_Tube);
                newTubeTrailLog.Index.Add(newTube.UID);
                // Only a single-string record key receives the tube name; other key types are
                // logged with just the UID index.
                if (newTubeTrailLog.RecordKey is RecordInfo.RecordKeySingleString)
                {
                    RecordInfo.RecordKeySingleString key = newTubeTrailLog.RecordKey as RecordInfo.RecordKeySingleString;
                    key.Key = newTube.Name;
                }
                CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLog(newTubeTrailLog);
            }

        }

        public override void Undo()
        {
            if (m_preCurrentTube != null)
            {
                Msg_Current_Tube_Parameter msgPara = new Msg_Current_Tube_Parameter();
                msgPara.Tube = m_preCurrentTube;
                m_TubeManage.SetCurrentWithPara(m_preCurrentTube, msgPara);
            }
        }

        public override void Serialize(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
        }
        public override void Deserialize(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
        }
    }
}
