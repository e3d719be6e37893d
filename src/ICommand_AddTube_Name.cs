/*
 * Contract for the named add-tube command, whose Do requires TubeManage and CytometerInfo and uses
 * Label to sync the label of the channel that shares the tube's name.
 */
#region using

using CTG_Cytometer_RDC;
using CTG_Signal_RDC;
using CTG_Tube_RDC;
using CMN_DataManage;

#endregion

namespace EldaTec
{
	public interface ICommand_AddTube_Name : CMN_Command.ICommand
	{
		string Comment { get; set; }

		CTG_Tube_RDC.CompensationInfo CompensationInfoArea { get; set; }

		CTG_Tube_RDC.CompensationInfo CompensationInfoHeight { get; set; }

		CTG_Cytometer_RDC.CytometerInfo CytometerInfo { get; set; }

		string Label { get; set; }

		ITubeManage TubeManage { get; set; }

		string TubeName { get; set; }

        string TubeType { get; set; }

		bool UseCompensation { get; set; }
	}
}
