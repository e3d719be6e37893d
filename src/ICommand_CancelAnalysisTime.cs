/*
 * The tube manager can only be set, and the tube list can only be read, never replaced.
 */
using System.Collections.Generic;

namespace EldaTec
{
	public interface ICommand_CancelAnalysisTime : CMN_Command.ICommand
	{
        ITubeManage TubeManage
        {
            set;
        }
        List<ITube> TubeList
        {
            get;
        }
    }
}
