/*
 * Imports an FCS file into a target tube through the tube manager, between a start notification
 * and a completed notification. The errors the manager collects during import and save are
 * gathered into one list, which is sent with the completed message. The audit entry is written
 * only when that list is empty.
 */
using System.Collections.Generic;
using CMN_Command;
using CMN_Patterns.Observer;
using CTG_AuditTrail_EDC;

namespace EldaTec
{
    internal class CTG_Command_ImportFCSToTube : CMN_Command.CMN_Command, ICommand_ImportFCSToTube
    {
        public ITube TubeTarget { set; get; }
        public string FCSPath { set; get; }
        public ITubeManage TubeManage { set; get; }
        public CTG_Command_ImportFCSToTube()
        {           
            this.IsUserModify = true;
            this.IsNeedBlockUserInput = true;
            IsAuditTrail = true;
        }
        public override void Do()
        {            
            TubeManage.Notify((int)EnumSubjectMessage.FCSImportStart, FCSPath);

            // Both error lists are cleared first so that only this import's errors are reported.
            TubeManage.ListTubeImportError.Clear();
            TubeManage.ListTubeSaveError.Clear();
            TubeManage.ImportFCSFileToTube(FCSPath, TubeTarget);

            List<string> listError = new List<string>();
            listError.AddRange(TubeManage.ListTubeImportError);
            listError.AddRange(TubeManage.ListTubeSaveError);

            // Cleared again after copying so the manager's lists do not carry this import's errors
            // into the next operation; observers receive the copy.
            TubeManage.ListTubeImportError.Clear();
            TubeManage.ListTubeSaveError.Clear();
            TubeManage.Notify((int)EnumSubjectMessage.FCSImportCompleted, listError);



            // Any error blocks the log: for example, one save error and no import errors give
            // Count 1, so nothing is recorded.
            if (IsAuditTrail && listError.Count <= 0)
            {
                IAuditTrailLog tmp = CTG_AuditTrail_EDC_Factory.CreateAuditTrailLog(EnumOperateID.ImportFCS);

                tmp.Index.Add(this.TubeTarget.UID);

                RecordInfo.RecordKeyDoubleString tmpKey = tmp.RecordKey as RecordInfo.RecordKeyDoubleString;
                if (tmpKey != null)
                {
                    // Key1 is the source file path and Key2 is the target tube's name.
                    tmpKey.Key1 = this.FCSPath;
                    tmpKey.Key2 = this.TubeTarget.Name;
                }

                //工作记录
                CTG_AuditTrail_EDC_Factory.AuditTrailManage.AddAuditTrailLog(tmp);
            }
        }
    }
}
