/*
 * Contract with a width channel name, a tube, its manager and cytometer settings.
 */
#region using

using CTG_Cytometer_RDC;

#endregion

namespace EldaTec
{
    public interface ICommand_ModifyWidthChannel : CMN_Command.ICommand
    {
        CytometerInfo CytometerInfo { get; set; }

        ITube Tube { get; set; }

        ITubeManage TubeManage { get; set; }

        string WidthChannelName { get; set; }
    }
}
