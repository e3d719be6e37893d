/*
 * Names the tube to use for collection and the manager that holds it.
 */
namespace EldaTec
{
    public interface ICommand_SetCollectTube : CMN_Command.ICommand
    {
        ITube CollectTube { get; set; }
        ITubeManage TubeManage { get; set; }
    }
}
