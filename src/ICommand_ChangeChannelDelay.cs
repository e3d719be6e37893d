/*
 * Channel-delay command contract whose only input is the tube manager.
 */
#region using

using CTG_Cytometer_RDC;

#endregion

namespace EldaTec
{
	/// <summary>
	/// 修改通道延迟命令
	/// </summary>
	public interface ICommand_ChangeChannelDelay : CMN_Command.ICommand
	{
        ITubeManage TubeManage { get; set; }
	}
}
