/*
 * Collection-tube contract with no tube input; only the tube manager is supplied.
 */
namespace EldaTec
{
    public interface ICommand_SetCollectTubeWithCurrent : CMN_Command.ICommand
    {
        ITubeManage TubeManage { get; set; }
    }
}
