/*
 * List form of the load contract, covering several tubes in one manager. NotifyLoadStart can be
 * set but not read, and the comment on IsNeedLoadTube says this contract leaves that value
 * unchanged.
 */
#region using

using CMN_DataManage;
using System.Collections.Generic;

#endregion

namespace EldaTec
{
    public interface ICommand_LoadListTube : CMN_Command.ICommand
    {
        /// <summary>
        /// 是否需要调LoadTube，默认不需要。
        /// 因为此对象可能会被共用，所以不修改此属性的值，否则会导致因调用时序问题
        /// 而崩溃，默认不需要即不改变此属性的值，相当于封装上一下
        /// </summary>
        bool IsNeedLoadTube { get; set; } 

        /// <summary>
        /// 通知加载开始，默认为true
        /// </summary>
        bool NotifyLoadStart { set; }

        List<ITube> ListTube { get; set; }

        ITubeManage TubeManage { get; set; }
    }
}
