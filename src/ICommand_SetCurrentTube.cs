/*
 * Contract for making one tube current, with flags for whether it is loaded, loaded with
 * parameters, or loaded during acquisition. TriggerByNextTube can only be set.
 */
#region using

using CMN_DataManage;

#endregion

namespace EldaTec
{
    /// <summary>
    /// 设置当前管子为xx
    /// </summary>
    public interface ICommand_SetCurrentTube : CMN_Command.ICommand
    {
        /// <summary>
        /// 是否需要带参数加载。
        /// </summary>
        bool IsWithParameter { get; set; }

        bool IsNeedLoadTube { get; set; }

        bool IsLoadWhenAcquisition { get; set; }
        ITube Tube { get; set; }

        ITubeManage TubeManage { get; set; }

		bool TriggerByNextTube { set; }
	}
}
