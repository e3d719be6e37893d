/*
 * Contract carrying a map from channel name to gain for one tube, together with the system
 * cytometer settings.
 */
#region using

using System.Collections.Generic;
using CTG_Signal_RDC;
using CTG_Cytometer_RDC;

#endregion

namespace EldaTec
{
	public interface ICommand_BatchChangeTubeGains : CMN_Command.ICommand
	{

		Dictionary<string, int> DicChannelGainMap { get; set; }

		ITube Tube { get; set; }

        CytometerInfo CytometerInfo_System { get; set; }
	}

}
