/*
 * Command contract with a source tube and the list of tubes that receive its customized
 * parameters. Unlike the other apply commands, it takes no tube manager.
 */
#region using

using CMN_DataManage;
using System.Collections.Generic;

#endregion

namespace EldaTec
{
    /// <summary>
    /// 应用当前管子自定义参数到其它管子
    /// </summary>
    public interface ICommand_ApplyTubeCustomizedParametersTo : CMN_Command.ICommand
    {
        List<ITube> ApplyTubeList
        {
            get;
            set;
        }

        ITube Tube
        {
            get;
            set;
        }
    }
}
