/*
 * Single-tube load contract taking one tube and its manager. AllowLoadTubeFun is a per-tube
 * predicate that returns whether loading is allowed.
 */
#region using

using CMN_DataManage;
using CMN_Patterns.TimeStamp;

#endregion

namespace EldaTec
{
	public delegate bool AllowLoadTubeFun(ITube tube);

    /// <summary>
    /// 加载管子
    /// </summary>
    public interface ICommand_LoadTube : CMN_Command.ICommand
    {
        /// <summary>
        /// 是否需要调LoadTube，默认不需要,调用一次后值改为false
        /// </summary>
        bool IsNeedLoadTube { get; set; }
        /// <summary>
        /// 通知加载开始，默认为true,调用一次后值改为false
        /// </summary>
        bool NotifyLoadStart { set; }

        ITube Tube { get; set; }

        ITubeManage TubeManage { get; set; }
    }
}
