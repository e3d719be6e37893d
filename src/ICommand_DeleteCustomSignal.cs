/*
 * Contract naming the custom signal to delete, its tube and the tube manager.
 */
namespace EldaTec
{
    public interface ICommand_DeleteCustomSignal : CMN_Command.ICommand
    {
        string SignalName { get; set; }

        ITube Tube { get; set; }

        ITubeManage TubeManage { get; set; }
    }
}
