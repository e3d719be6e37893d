/*
 * Next-tube contract built on the add-tube contract, so it carries every add-tube input plus the
 * two flags below.
 */
#region using

using CTG_Tube_RDC;

#endregion

namespace EldaTec
{
	public interface ICommand_NextTube : ICommand_AddTube
	{
        /// <summary>
        /// 是否为混合模式
        /// </summary>
        bool IsCompensationMode { get; set; }

		/// <summary>
		/// 通知加载开始，默认为true
		/// </summary>
		bool NotifyLoadStart { get; set; }
	}
}
