/*
 * Copies the custom signal definitions of one source tube onto every tube in a list, and marks
 * each tube whose custom signals actually changed.
 */
using System;
using System.Collections.Generic;
using CMN_Command;
using CMN_DataManage;
using CMN_Patterns.Observer;
using CTG_Tube_RDC;
using CTG_Cytometer_RDC;
using CTG_MessageNotify;
using CTG_AuditTrail_EDC;
using CTG_Signal_RDC;


namespace EldaTec
{
    /// <summary>
    /// 应用此manage下面
    /// </summary>
    class CTG_Command_ApplyTubeCustomizedParametersTo : CMN_Command.CMN_Command, ICommand_ApplyTubeCustomizedParametersTo
    {
        public List<ITube> ApplyTubeList { get; set; }
        public ITube Tube { get; set; }

        public CTG_Command_ApplyTubeCustomizedParametersTo()
        {
            IsUserModify = true;
        }

        public override void Do()
        {
            if (Tube == null) { throw new Exception("Command need prepare Tube!"); }
            if (ApplyTubeList == null) { throw new Exception("Command need tube list!"); }

            List<CustomSignalInfo> listCustomSignal = Tube.TubeInfo.ListCustomSignal;
            foreach (ITube tube in ApplyTubeList)
            {
                // A true result from SetCustomSignal is taken as a change, and only then is
                // IsTextChanged set. The same source list is passed to every target.
                bool ret = tube.SetCustomSignal(listCustomSignal);
                if (ret == true)
                {
                    tube.IsTextChanged = true;
                }
            }
        }
    }
}
