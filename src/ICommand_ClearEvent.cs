/*
 * Command contract for clearing events from one tube in a tube manager.
 */
using CMN_DataManage;

namespace EldaTec
{
	public interface ICommand_ClearEvent : CMN_Command.ICommand
	{
		ITube Tube { get; set;}

		ITubeManage TubeManage { get; set; }
	}
}
