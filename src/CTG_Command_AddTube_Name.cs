/*
 * Creates one named sample tube, configures it from the supplied cytometer settings and
 * compensation flag, and stores it in the tube manager. When auditing is on, it also records a
 * tube-add audit entry. Callers set TubeManage, CytometerInfo, TubeName, Label, TubeType, Comment
 * and UseCompensation before calling Do, and Do throws if TubeManage or CytometerInfo is missing.
 * The tube's channel label is synced to Label before its signal list is copied. Compensation gains
 * are filled from the channel gains only when the tube info follows them.
 */
#region using

using System;
using System.IO;
using System.Runtime.Serialization;
using CMN_Command;
using CMN_DataManage;
using CTG_Cytometer_RDC;
using CTG_Signal_RDC;
using CTG_Tube_RDC;
using CTG_AuditTrail_EDC;
using CMN_Patterns.Observer;

#endregion

namespace EldaTec
{
    internal class CTG_Command_AddTube_Name : CMN_Command.CMN_Command, ICommand_AddTube_Name, CMN_Command.ICommand
    {
        private ITubeManage m_TubeManage;
        private CytometerInfo m_CytometerInfo;
        private bool m_bUseCompensation;
        private CompensationInfo m_CompensationInfoHeight;
        private CompensationInfo m_CompensationInfoArea;
        private string m_TubeName;
		private string m_Label;

        /// <summary>
        /// The user-modify and audit-trail flags start on, so every Do writes an audit log unless a
        /// caller turns IsAuditTrail off.
        /// </summary>
        public CTG_Command_AddTube_Name()
        {
            IsUserModify = true;
            IsAuditTrail = true;
        }

        #region ICommand_AddTube_Name 成员
		public string TubeName
		{
			get
			{
				return m_TubeName;
			}
			set
			{
				m_TubeName = value;
			}
		}

        public bool UseCompensation
        {
            get
            {
                return m_bUseCompensation;
            }
            set
            {
                m_bUseCompensation = value;
            }
        }

        public CompensationInfo CompensationInfoHeight
        {
            get
            {
                return m_CompensationInfoHeight;
            }
            set
            {
                m_CompensationInfoHeight = value;
            }
        }

        public CompensationInfo CompensationInfoArea
        {
            get
            {
                return m_CompensationInfoArea;
            }
            set
            {
                m_CompensationInfoArea = value;
            }
        }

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

        public ITubeManage TubeManage
        {
            get
            {
                return m_TubeManage;
            }
            set
            {
                m_TubeManage = value;
            }
        }

		public string Label
		{
			get
			{
				return m_Label;
			}
			set
			{
				m_Label = value;
			}
		}
        public string TubeType
        {
            get;
            set;
        }

        public string Comment
		{ get; set; }

        /// <summary>
        /// Both checks run before any tube is created, so a missing manager or cytometer leaves
        /// nothing half-added in the manager.
        /// </summary>
        public override void Do()
        {
            if (TubeManage == null)
            {
                throw new Exception("Command need prepare TubeManage!");
            }

            if (CytometerInfo == null)
            {
                throw new Exception("CTG_Command_AddTube need m_CytometerInfo,Please add it in CTG_CommandCenter.PreExcute()!");
            }

            ITube tube = EldaTec_Factory.CreateTube();
			
            // The tube joins the manager's group as it stands when Do runs; the command itself
            // stores no group.
            tube.GroupID = TubeManage.GroupID;

            tube.Name = TubeName;

            tube.TubeInfo.CytometerInfo = CytometerInfo;
			//新建试管同步Channel的Label
			CytometerChannel channel = tube.TubeInfo.CytometerInfo.FindChannel(TubeName);
			// Looks up a channel whose name matches the tube name. If one exists and its label
			// differs when case is ignored, the label is replaced and the signal list is
			// resynchronised. Example: a label "CD4" with Label "cd4" is left alone, while "CD8"
			// becomes "cd4". If no channel matches, Label is ignored.
			if(channel != null && !String.Equals(channel.Label, m_Label, StringComparison.OrdinalIgnoreCase))
			{
				channel.Label = m_Label;
				tube.TubeInfo.CytometerInfo.SynchronizeListSignal();
			}

            // Copied after the resync so that the tube's signal list carries the updated label.
            tube.TubeInfo.ListSignal = tube.TubeInfo.CytometerInfo.ListSignal;
			tube.UseCompensation = UseCompensation;
			// AHCompSync is forced off for every new tube, and CheckCompensationInfo runs only
			// after UseCompensation has been assigned.
			tube.AHCompSync = false;
			tube.CheckCompensationInfo();
			if (tube.TubeInfo.IsFollow)
			{
				tube.CheckCompensationInfo();
				string name;
				int gain;
				// Pushes each channel's gain into whichever compensation matrices contain that
				// channel name. A channel missing from a matrix is skipped for that matrix. Both
				// matrices are recalculated once, after the loop.
				for (int i = 0; i < tube.TubeInfo.CytometerInfo.ListChannels.Count; i++)
				{
					name = tube.TubeInfo.CytometerInfo.ListChannels[i].Channel.ChannelName;
					gain = tube.TubeInfo.CytometerInfo.ListChannels[i].Gain;

					if (tube.CompensationInfoArea.IsMatrixContainChannelName(name))
					{
						tube.CompensationInfoArea.SetGainAndUpdateCompensation(name, gain);
					}
					if (tube.CompensationInfoHeight.IsMatrixContainChannelName(name))
					{
						tube.CompensationInfoHeight.SetGainAndUpdateCompensation(name, gain);
					}
				}

				tube.CompensationInfoHeight.CalcCompensationData();
				tube.CompensationInfoArea.CalcCompensationData();
			}
			// TubeType is stored as the sample source and Comment as the cells text; either may be
			// null.
			tube.TubeInfo.SampleSource = TubeType;
			tube.TubeInfo.Cells = Comment;
            // The tube is added before the audit log is built, so the log describes a tube already
            // held by the manager.
            TubeManage.Add(tube);

            //审计追踪
            if (IsAuditTrail)
            {
                IAuditTrailLog log = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.TubeAdd);
                log.Index.Add(tube.UID);

                // The tube name becomes the log key only when the log uses a single-string key;
                // otherwise the log carries just the UID index.
                RecordInfo.RecordKeySingleString recordKey = log.RecordKey as RecordInfo.RecordKeySingleString;
                if (recordKey != null)
                 {   
                     recordKey.Key = tube.Name;
                }
                CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLog(log);
            }
        }

        public override void Undo()
        {
        }

        public override void Serialize(IFormatter formatter, Stream stream)
        {
        }

        public override void Deserialize(IFormatter formatter, Stream stream)
        {
        }
        #endregion
    }
}
