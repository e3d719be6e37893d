/*
 * Contract holding a tube, its manager and the sample ID to assign.
 */
#region using


#endregion

namespace EldaTec
{
    public interface ICommand_ModifyTubeSampleID : CMN_Command.ICommand
    {
        string SampleID { get; set; }

        ITube Tube { get; set; }

        ITubeManage TubeManage { get; set; }
    }
}
