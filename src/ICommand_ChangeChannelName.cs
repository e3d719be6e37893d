/*
 * Channel-rename contract. Unlike the label and channel commands, its dictionary maps each channel
 * definition to a single new name string.
 */
#region using

using System.Collections.Generic;
using CTG_Signal_RDC;
using CTG_Cytometer_RDC;

#endregion

namespace EldaTec
{
	public interface ICommand_ChangeChannelName : CMN_Command.ICommand
	{
		bool ApplyToAll { get; set; }

        CytometerInfo CytometerInfo { get; set; }

        Dictionary<EnumChannelDefine, string> DictFluorescent { get; set; }

        ITubeManage TubeManage { get; set; }
    }
}
