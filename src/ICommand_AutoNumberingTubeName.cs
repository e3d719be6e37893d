/*
 * Write-only inputs for auto-numbering a tube name: the tube and its manager.
 */
#region using


#endregion

namespace EldaTec
{
	public interface ICommand_AutoNumberingTubeName : CMN_Command.ICommand
	{
		ITubeManage TubeManage { set; }

		ITube Tube { set; }
	}
}
