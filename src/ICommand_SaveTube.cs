/*
 * Contract for saving one tube through its tube manager.
 */
#region using

using CMN_DataManage;

#endregion

namespace EldaTec
{
    public interface ICommand_SaveTube : CMN_Command.ICommand
    {
        ITube Tube { get; set; }

        ITubeManage TubeManage { get; set; }
    }
}
