/*
 * Multi-gain contract for one tube, with a flag for whether a failed tube save shows a message.
 */
#region using

using CMN_DataManage;
using CTG_Cytometer_RDC;
using CTG_Signal_RDC;

#endregion

namespace EldaTec
{
    public interface ICommand_SetGains : CMN_Command.ICommand
    {
        ITubeManage TubeManage { set; }

        bool NeedShowSaveTubeFailedMessage { get; set; }

        ITube Tube { get; set; }
    }
}
