/*
 * SignalNameOld identifies the existing custom signal, and SignalName and Formula give its new
 * values.
 */
namespace EldaTec
{
    public interface ICommand_ModifyCustomSignal : CMN_Command.ICommand
    {
        string Formula { get; set; }

        string SignalName { get; set; }
        string SignalNameOld { get; set; }

        ITube Tube { get; set; }

        ITubeManage TubeManage { get; set; }
    }
}
