/*
 * Describes one channel's gain change by channel name, with the gain before and after. The tube
 * manager can be set but not read.
 */
#region using

using CMN_DataManage;
using CMN_Patterns.TimeStamp;
using CTG_Cytometer_RDC;
using CTG_Signal_RDC;

#endregion

namespace EldaTec
{
    public interface ICommand_SetGain : CMN_Command.ICommand
	{
        string ChannelName { get; set; }

        int GainAfter { get; set; }

        int GainBefore { get; set; }

        ITubeManage TubeManage { set; }
	}
}
