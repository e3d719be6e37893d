/*
 * Command contract naming a source tube, its target tubes and their tube manager for applying
 * channel settings.
 */
#region using

using CMN_DataManage;
using System.Collections.Generic;

#endregion

namespace EldaTec
{
    public interface ICommand_ApplyChannelSettingToTubes : CMN_Command.ICommand
    {
        List<ITube> ListTargetTubes { get; set; }

        ITubeManage TubeManage { get; set; }

        ITube TubeSource { get; set; }
    }
}
