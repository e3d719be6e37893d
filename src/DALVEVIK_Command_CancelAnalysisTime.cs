/*
 * Clears the analysis sign-off on every tube in TubeList, with undo. Do snapshots each tube's
 * analysis info into m_auditList in list order before clearing it. Undo copies the snapshots back
 * by index. Both paths then send Tube_AnalysisInfoChanged through TubeManage with the same
 * TubeList.
 */
using CMN_Command;
using CTG_MessageNotify;
using CTG_Tube_RDC;
using System.Collections.Generic;
using CMN_Patterns.Observer;

namespace EldaTec
{
    class CTG_Command_CancelAnalysisTime : CMN_Command.CMN_Command, ICommand_CancelAnalysisTime
    {
        public ITubeManage TubeManage { get; set; }
        public List<ITube> TubeList { get; set; }

        /// <summary>
        /// Parallel to TubeList: m_auditList[i] holds the analysis info that TubeList[i] had when
        /// Do ran.
        /// </summary>
        private List<AuditInfo> m_auditList = new List<AuditInfo>();

        public CTG_Command_CancelAnalysisTime()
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
                tube.AuditInfo.ClearAnalysisInfo();
            }

            Notify();
        }

        public override void Undo()
        {
            // If TubeList grew after Do, m_auditList[i] runs past its end and throws
            // ArgumentOutOfRangeException.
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
            // Cleared so a second Do replaces the snapshots rather than appending to them.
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
