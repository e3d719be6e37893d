/*
 * Sort contract: the manager and the string list passed to its SortTube. Do throws if either one
 * is null.
 */
#region using

using System.Collections.Generic;
using CMN_DataManage;

#endregion

namespace EldaTec
{
    public interface ICommand_SortTube : CMN_Command.ICommand
    {
        List<string> ListTubeSort { get; set; }

        ITubeManage TubeManage { get; set; }
    }
}
