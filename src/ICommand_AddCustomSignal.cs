/*
 * Command contract for adding a custom signal, given by name and formula string, to a tube held by
 * a tube manager.
 */
#region using

using CTG_Cytometer_RDC;
using CTG_Signal_RDC;

#endregion

namespace EldaTec
{
    public interface ICommand_AddCustomSignal : CMN_Command.ICommand
    {
        string Formula { get; set; }

        string SignalName { get; set; }

        ITube Tube { get; set; }

        ITubeManage TubeManage { get; set; }
    }
}
