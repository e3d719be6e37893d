/*
 * Review contract: the reviewer, comment, review time and tube manager are write-only inputs, and
 * the tube list can only be read.
 */
using System;
using System.Collections.Generic;

namespace EldaTec
{
	public interface ICommand_ReviewTubes : CMN_Command.ICommand
	{
        ITubeManage TubeManage
        {
            set;
        }
        List<ITube> TubeList
        {
            get;
        }

        string Reviewer
        {
            set;
        }

        string Comment
        {
            set;
        }

        DateTime ReviewTime
        {
            set;
        }
    }
}
