/*
 * Copy-tube contract: the source tube, its manager, whether data is copied, the sample ID, and a
 * write-only new name and auto-record flag.
 */
#region using

using CMN_DataManage;

#endregion

namespace EldaTec
{
	public interface ICommand_CopyTube : CMN_Command.ICommand
	{
		bool CopyData { get; set; }

		ITube Tube { get; set; }

		ITubeManage TubeManage { get; set; }

		string NewTubeName { set; }

        string SampleID { get; set; }
        /// <summary>
        /// 自动记录专用
        /// </summary>
        bool CopyTubeForAutoRecord { set; }
    }
}
