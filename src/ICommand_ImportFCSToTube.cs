/*
 * Takes the path of the FCS file, the target tube and the tube manager.
 */
#region using

using CMN_DataManage;

#endregion

namespace EldaTec
{
    /// <summary>
    /// 导入本地FCS文件到管子
    /// </summary>
    public interface ICommand_ImportFCSToTube : CMN_Command.ICommand
    {
        string FCSPath { get; set; }

        ITubeManage TubeManage { get; set; }

        ITube TubeTarget { get; set; }
    }
}
