/*
 * Export contract taking the FCS conversion settings, the output file path, and the tube data as a
 * TubeInfo rather than an ITube.
 */
#region using

using CMN_DataManage;
using CTG_FCSConvert;
using CTG_Tube_RDC;

#endregion

namespace EldaTec
{
    /// <summary>
    /// 导出FCS
    /// </summary>
    public interface ICommand_ExportFCS : CMN_Command.ICommand
    {
        FCSConvertConfig FCSConvertConfig { get; set; }

        string FCSFilePath { get; set; }

        TubeInfo Tube { get; set; }

        ITubeManage TubeManage { get; set; }
    }
}
