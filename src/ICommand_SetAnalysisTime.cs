/*
 * Counterpart of the cancel-analysis-time contract that also takes the analyser and analysis time.
 * Every input is write-only except the readable tube list.
 */
using System;
using System.Collections.Generic;

namespace EldaTec
{
	public interface ICommand_SetAnalysisTime : CMN_Command.ICommand
	{
        ITubeManage TubeManage
        {
            set;
        }
        List<ITube> TubeList
        {
            get;
        }

        string Analyser
        {
            set;
        }

        DateTime AnalysisTime
        {
            set;
        }
	}
}
