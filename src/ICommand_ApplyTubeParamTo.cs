/*
 * Apply-parameters contract in which the target list and tube manager are write-only, so only the
 * source tube can be read back.
 */
#region using

using CMN_DataManage;
using System.Collections.Generic;

#endregion

namespace EldaTec
{
    public interface ICommand_ApplyTubeParamTo : CMN_Command.ICommand
    {
        List<ITube> ApplyTubeList
        {
            set;
        }

        ITube Tube
        {
            get;
            set;
        }

        ITubeManage TubeManage
        {
            set;
        }
    }
}
