/*
 * Takes the tube, its TubeInfo, the tube manager and the name of the FCS file to switch to.
 */
#region using

using CMN_DataManage;
using CTG_Tube_RDC;

#endregion

namespace EldaTec
{
    /// <summary>
    /// 回放时，切换FCS文件
    /// </summary>
    public interface ICommand_SwitchFCSFile : CMN_Command.ICommand
    {
        ITubeManage TubeManage { get; set; }

        ITube Tube { get; set; }

        TubeInfo TubeInfo { get; set; }

        string FileName { get; set; }
    }
}
