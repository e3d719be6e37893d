/*
 * Records an analysis sign-off with one analyser name and time on every tube in TubeList, with
 * undo. Do snapshots each tube's analysis info into m_auditList in list order before overwriting
 * it. Undo restores the snapshots by index. Each path ends by sending Tube_AnalysisInfoChanged
 * with the tube list through TubeManage.
 */
using CMN_Command;
using CTG_MessageNotify;
using CTG_Tube_RDC;
using System;
using System.Collections.Generic;
using CMN_Patterns.Observer;

namespace EldaTec
{
    class CTG_Command_SetAnalysisTime : CMN_Command.CMN_Command, ICommand_SetAnalysisTime
    {
        public ITubeManage TubeManage { get; set; }
        public List<ITube> TubeList { get; set; }

        public string Analyser { get; set; }
        public DateTime AnalysisTime { get; set; }

        /// <summary>
        /// Parallel to TubeList: m_auditList[i] holds what TubeList[i] had before Do.
        /// </summary>
        private List<AuditInfo> m_auditList = new List<AuditInfo>();

        public CTG_Command_SetAnalysisTime()
            : base()
        {
            IsUserModify = true;
            this.m_IsCanUndo = true;

            TubeList = new List<ITube>();
        }

        public override void Do()
        {
            // Undo前对象列表中每个Tube的AnalysisInformation拷贝
            CopyAuditInfo(TubeList);

            foreach (ITube tube in TubeList)
            {
                // Every tube gets the same Analyser and AnalysisTime; neither is checked, so an
                // unset DateTime is written as default(DateTime).
                tube.AuditInfo.SetAnalysisInfo(Analyser, AnalysisTime);
            }

            Notify();
        }

        public override void Undo()
        {
            // Pairs by position, so TubeList must be unchanged between Do and Undo; extra tubes
            // make m_auditList[i] throw.
            for (int i = 0; i < TubeList.Count; i++)
            {
                AuditInfo auditInfo = TubeList[i].AuditInfo;
                auditInfo.CopyAnalysisInfo(m_auditList[i]);
            }

            Notify();
        }

        private void Notify()
        {
            Msg_Tube_AnalysisInfoChanged_Parameter msgParam = new Msg_Tube_AnalysisInfoChanged_Parameter();
            msgParam.TubeList = TubeList;
            TubeManage.Notify((int)EnumTubeEvent.Tube_AnalysisInfoChanged, msgParam);
        }

        private void CopyAuditInfo(List<ITube> tubeList)
        {
            // Cleared so a second Do replaces the earlier snapshots.
            m_auditList.Clear();

            foreach (ITube tube in tubeList)
            {
                AuditInfo auditInfo = new AuditInfo();
                auditInfo.CopyAnalysisInfo(tube.AuditInfo);
                m_auditList.Add(auditInfo);
            }
        }
    }
}
