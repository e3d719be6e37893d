/*
 * Takes one reference tube and a list of target tubes, both belonging to the given tube manager.
 */
using CMN_DataManage;
using System.Collections.Generic;

namespace EldaTec
{
    /// <summary>
	/// 停止规则作用至其它管子。
	/// </summary>
	public interface ICommand_ApplyStoppingRulesTo : CMN_Command.ICommand
	{
		/// <summary>
		/// 目标的管子。
		/// </summary>
		List<ITube> ListTubeTo
		{
			get;
			set;
		}

		/// <summary>
		/// 参考的管子。
		/// </summary>
		ITube TubeFrom
		{
			get;
			set;
		}

		/// <summary>
		/// 管子管理器。
		/// </summary>
		ITubeManage TubeManage
		{
			get;
			set;
		}
	}
}
