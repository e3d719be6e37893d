/*
 * Records a review sign-off with one reviewer, comment and time on every tube in TubeList, with
 * undo. Do first copies each tube's current review info into m_auditList in list order, then sets
 * the new values. Undo copies the saved info back by index. Both paths then send
 * Tube_ReviewInfoChanged with the tube list through TubeManage.
 */
using CMN_Command;
using CTG_MessageNotify;
using CTG_Tube_RDC;
using System;
using System.Collections.Generic;
using CMN_Patterns.Observer;

namespace EldaTec
{
    class CTG_Command_ReviewTubes : CMN_Command.CMN_Command, ICommand_ReviewTubes
    {
        public ITubeManage TubeManage { get; set; }
        public List<ITube> TubeList { get; set; }
        public string Reviewer { get; set; }
        public string Comment { get; set; }
        public DateTime ReviewTime { get; set; }

        /// <summary>
        /// Parallel to TubeList: m_auditList[i] holds TubeList[i]'s review info from before Do.
        /// </summary>
        private List<AuditInfo> m_auditList = new List<AuditInfo>();

        public CTG_Command_ReviewTubes()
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
                // The same Reviewer, Comment and ReviewTime go to every tube; these properties
                // must be set before Do, as nothing here checks them.
                tube.AuditInfo.SetReviewInfo(Reviewer, Comment, ReviewTime);
            }

            Notify();
        }

        public override void Undo()
        {
            // TubeList must hold the same tubes in the same order as at Do; a longer list makes
            // m_auditList[i] throw ArgumentOutOfRangeException.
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
            // Cleared so a repeated Do keeps only the latest snapshots.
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
