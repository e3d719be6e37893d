/*
 * Contract for deleting one tube from its tube manager.
 */
#region using

using CMN_DataManage;

#endregion

namespace EldaTec
{
    public  interface ICommand_DeleteTube : CMN_Command.ICommand
    {
        ITube Tube { get; set; }

        ITubeManage TubeManage { get; set; }
    }
}
