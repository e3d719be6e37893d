/*
 * Contract pairing tubes that may be unloaded with tubes that must be loaded. The delegates return
 * the tubes in use, either as a list or as a dictionary from tube to an integer.
 */
#region using

using CMN_DataManage;
using System.Collections.Generic;

#endregion

namespace EldaTec
{
	public delegate System.Collections.Generic.List<ITube> GetUsedTubesFun();
	public delegate System.Collections.Generic.Dictionary<ITube,int> GetUsedTubesWithCountFun();

    /// <summary>
    /// 加载和卸载管子
    /// </summary>
    public interface ICommand_LoadAndUnloadTube : CMN_Command.ICommand
    {
        List<ITube> CanUnloadedTubes { get; set; }

        List<ITube> RequiredLoadedTubes { get; set; }

        ITubeManage TubeManage { get; set; }
    }
}
