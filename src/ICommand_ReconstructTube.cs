/*
 * Takes only a tube and a set of cytometer settings; there is no tube manager.
 */
#region using

using CTG_Cytometer_RDC;
using CTG_Tube_RDC;
using CTG_Signal_RDC;

#endregion

namespace EldaTec
{
	public interface ICommand_ReconstructTube : CMN_Command.ICommand
	{

		CytometerInfo CytometerInfo { get; set; }

		ITube Tube { get; set; }
	}


}
