/*
 * Asks TubeManage to rename the given tube by auto-numbering. Both TubeManage and Tube must be set
 * before Do. The command is flagged as a user modification that blocks user input.
 */
using CMN_Command;

namespace EldaTec
{
    class CTG_Command_AutoNumberingTubeName : CMN_Command.CMN_Command, ICommand_AutoNumberingTubeName
    {
        /// <summary>
        /// TubeManage
        /// </summary>
        public ITubeManage TubeManage { get; set; }
        /// <summary>
        /// Tube
        /// </summary>
        public ITube Tube { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public CTG_Command_AutoNumberingTubeName()
            : base()
        {
            // 是否用户修改
            IsUserModify = true;
            // 需要阻止用户输入
            IsNeedBlockUserInput = true;
        }

        public override void Do()
        {
            // No null check is made here, so an unset TubeManage throws NullReferenceException.
            TubeManage.ModifyTubeNameByAutoNumbering(Tube);
        }
    }
}
