/*
 * Takes the new tube name, remarks and sample ID, together with the tube and its manager.
 */
#region using

using CMN_DataManage;

#endregion

namespace EldaTec
{
    /// <summary>
    /// 修改管子名称备注
    /// </summary>
    public interface ICommand_ModifyTubeAttribute : CMN_Command.ICommand
    {
        string SampleID { get; set; }

        string StrTubeName { get; set; }

        string StrTubeRemarks { get; set; }

        ITube Tube { get; set; }

        ITubeManage TubeManage { get; set; }
    }
}
