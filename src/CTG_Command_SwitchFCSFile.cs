/*
 * Hands a tube, its TubeInfo and a data file name to the manager's SwitchFCSFile; the command is
 * not marked as a user change and cannot be undone.
 */
using CMN_Command;
using CTG_Tube_RDC;

namespace EldaTec
{
    /// <summary>
    /// 切换管道FCS文件命令
    /// </summary>
    internal class CTG_Command_SwitchFCSFile : CMN_Command.CMN_Command, ICommand_SwitchFCSFile
    {
        public CTG_Command_SwitchFCSFile()
        {
            IsUserModify = false;
            m_IsCanUndo = false;
        }
        public override void Do()
        {
            // No property is checked here, so all of them must be set before Do.
            TubeManage.SwitchFCSFile(Tube, TubeInfo, FileName);
        }
        /// <summary>
        /// TubeManage管理器
        /// </summary>
        public ITubeManage TubeManage { get; set; }
        /// <summary>
        /// 待切换的管道
        /// </summary>
        public ITube Tube { get; set; }
        /// <summary>
        /// TubeInfo
        /// </summary>
        public TubeInfo TubeInfo { get; set; }
        /// <summary>
        /// FCS文件名
        /// </summary>
        public string FileName { get; set; }
    }
}
