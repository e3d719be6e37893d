/*
 * Takes the tube to show and the tube manager that holds it.
 */
using CMN_DataManage;

namespace EldaTec
{
    /// <summary>
    /// 显示管子
    /// </summary>
    public interface ICommand_ShowFouceTube : CMN_Command.ICommand
    {
        ITube Tube { get; set; }

        ITubeManage TubeManage { get; set; }
    }
}
