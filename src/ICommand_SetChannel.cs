/*
 * Channel-setting contract that uses the same dictionary type as the label command, mapping each
 * channel definition to a list of objects, plus an apply-to-all flag.
 */
#region using

using System.Collections.Generic;
using CTG_Cytometer_RDC;
using CTG_Signal_RDC;

#endregion

namespace EldaTec
{
	public interface ICommand_SetChannel : CMN_Command.ICommand
	{
		bool ApplyToAll { get; set; }

        CytometerInfo CytometerInfo { get; set; }

        Dictionary<EnumChannelDefine, List<object>> DictFluorescent { get; set; }

        ITubeManage TubeManage { get; set; }
	}
}
