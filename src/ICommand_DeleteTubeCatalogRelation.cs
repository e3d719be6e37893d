/*
 * Takes a single tube and the tube manager that holds it.
 */
using CMN_DataManage;

namespace EldaTec
{
    /// <summary>
    /// 删除菜单阈值等关系
    /// </summary>
    public interface ICommand_DeleteTubeCatalogRelation : CMN_Command.ICommand
    {
        ITube Tube { get; set; }
        ITubeManage TubeManage { get; set; }
    }
}
