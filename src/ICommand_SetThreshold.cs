/*
 * Contract for the threshold command, whose Do only flags the manager's current tube text as
 * changed.
 */
using CMN_DataManage;

namespace EldaTec
{
	public interface ICommand_SetThreshold : CMN_Command.ICommand
	{
		ITubeManage TubeManage { get; set; }
	}
}
