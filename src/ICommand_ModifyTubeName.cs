/*
 * Contract holding a tube, its manager and the new tube name.
 */
#region using

using CMN_DataManage;

#endregion

namespace EldaTec
{
	public interface ICommand_ModifyTubeName : CMN_Command.ICommand
	{
		ITube Tube { get; set; }

		ITubeManage TubeManage { get; set; }

		string TubeName { get; set; }
	}

}
