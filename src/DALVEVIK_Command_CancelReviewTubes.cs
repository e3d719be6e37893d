/*
 * Clears the review sign-off on every tube in TubeList, with undo. Do copies each tube's review
 * info into m_auditList in list order before clearing it. Undo restores the copies by index. Both
 * steps then send Tube_ReviewInfoChanged through TubeManage listing the same tubes.
 */
using CMN_Command;
using CTG_MessageNotify;
using CTG_Tube_RDC;
using System.Collections.Generic;
using CMN_Patterns.Observer;

namespace EldaTec
{
    class CTG_Command_CancelReviewTubes : CMN_Command.CMN_Command, ICommand_CancelReviewTubes
    {
        public ITubeManage TubeManage { get; set; }
        public List<ITube> TubeList { get; set; }

        /// <summary>
        /// Parallel to TubeList: m_auditList[i] keeps the review info TubeList[i] had before Do
        /// cleared it.
        /// </summary>
        private List<AuditInfo> m_auditList = new List<AuditInfo>();

        public CTG_Command_CancelReviewTubes()
            : base()
        {
            IsUserModify = true;
            this.m_IsCanUndo = true;

            TubeList = new List<ITube>();
        }

        public override void Do()
        {
            // Undo前对象列表中每个Tube的ReveiweInformation拷贝
            CopyAuditInfo(TubeList);

            foreach (ITube tube in TubeList)
            {
                tube.AuditInfo.ClearReviewInfo();
            }

            Notify();
        }

        public override void Undo()
        {
            // Pairing is by position, so TubeList must not be reordered or extended between Do and
            // Undo.
            for (int i = 0; i < TubeList.Count; i++)
            {
                AuditInfo auditInfo = TubeList[i].AuditInfo;
                auditInfo.CopyReviewInfo(m_auditList[i]);
            }

            Notify();
        }

        private void Notify()
        {
            Msg_Tube_ReviewInfoChanged_Parameter msgParam = new Msg_Tube_ReviewInfoChanged_Parameter();
            msgParam.TubeList = TubeList;
            TubeManage.Notify((int)EnumTubeEvent.Tube_ReviewInfoChanged, msgParam);
        }

        private void CopyAuditInfo(List<ITube> tubeList)
        {
            // Cleared so a repeated Do replaces the snapshots rather than appending to them.
            m_auditList.Clear();

            foreach (ITube tube in tubeList)
            {
                AuditInfo auditInfo = new AuditInfo();
                auditInfo.CopyReviewInfo(tube.AuditInfo);
                m_auditList.Add(auditInfo);
            }
        }
    }
}
