/*
 * Builds on the single-tube delete contract, so implementers also carry Tube, and adds a list of
 * tubes to delete and a current-tube flag.
 */
#region using

using CMN_DataManage;
using System.Collections.Generic;

#endregion

namespace EldaTec
{
    /// <summary>
    /// 删除管子、删除门、规则等
    /// </summary>
    public interface ICommand_DeleteTubeList : ICommand_DeleteTube
    {
        List<ITube> ListTubeToDelete { get; set; }
        bool IsNeedSetCurrentTube { get; set; }
    }
}
