/*
 * Passes a list of custom signal definitions and the tube manager, with an apply-all flag, OnStart
 * and OnComplete actions, and a ShowSetCustomSignal callback.
 */
#region using

using System;
using System.Collections.Generic;
using CTG_Cytometer_RDC;
using CTG_Signal_RDC;

#endregion

namespace EldaTec
{
    public interface ICommand_SetCustomSignal : CMN_Command.ICommand
    {
        List<CustomSignalInfo> ListCustomSignal { get; set; }

        ITubeManage TubeManage { get; set; }
		bool ApplyAll { get; set; }
		ShowSetCustomSignal ShowSetCustomSignal { get; set; }
		Action OnComplete
		{
			get;
			set;
		}

		Action OnStart
		{
			get;
			set;
		}
	}
}
