/*
 * Contract for relabelling channels. The command reads each DictFluorescent value as a three-item
 * list: old name, new label and a checked flag.
 */
#region using

using System.Collections.Generic;
using CTG_Cytometer_RDC;
using CTG_Signal_RDC;
using CMN_DataManage;

#endregion

namespace EldaTec
{
	/// <summary>
	/// Called with no arguments to close the progress display, and only when ApplyToAll is set.
	/// </summary>
	public delegate void CloseProcess();
	public interface ICommand_SetChannelLabel : CMN_Command.ICommand
	{
		bool ApplyToAll { get; set; }
		CloseProcess CloseProcess { get; set; }
		CytometerInfo CytometerInfo { get; set; }
		Dictionary<EnumChannelDefine, List<object>> DictFluorescent { get; set; }
		ShowProcess ShowProcess { get; set; }
		string Title { get; set; }

		ITubeManage TubeManage { get; set; }
		
	}
}
