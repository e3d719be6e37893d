/*
 * Deletes several tubes at once. It reuses the single-delete command's TubeManage and flags but
 * replaces Do. On success it sends one DeleteRange notification carrying the list, and tells the
 * manager whether to pick a new current tube. On failure it sends DeleteRange without the list,
 * restores a current tube and throws the exception again.
 */
using System.Collections.Generic;
using CMN_Patterns.Observer;

namespace EldaTec
{
    internal class CTG_Command_DeleteTubeList : CTG_Command_DeleteTube,ICommand_DeleteTubeList
    {
        public List<ITube> ListTubeToDelete
        {
            get;
            set;
        }

        /// <summary>
        /// Copied into the manager only for the DeleteRange notification, then reset to true.
        /// </summary>
        public bool IsNeedSetCurrentTube { get; set; }
        public CTG_Command_DeleteTubeList()
        {
            this.IsNeedSetCurrentTube = true;
        }

        public override void Do()
        {
            try
            {
                this.TubeManage.DeleteList(this.ListTubeToDelete);
            }
            catch (System.Exception ee)
            {
                //通知界面删除失败了
                TubeManage.Notify((int)EnumSubjectMessage.DeleteRange);
                if (TubeManage.Current != null)
                {
                    //current需要重新设置，否则会显示成空白
                    TubeManage.Current=TubeManage.Current;
                }
                else
                {
                    //如果删除过程中处于Current的Tube都没有删除，那么一个都没有又如何判断current
                    if (TubeManage.DataCount > 0)
                    {
                        // With no current tube left, the last tube in the manager becomes current;
                        // if the manager is empty, Current stays null.
                        TubeManage.Current = TubeManage.GetDatabyIndex(TubeManage.DataCount - 1);
                    }                    
                }               

                throw ee;
            }

            // The manager reads this flag while handling the notification on the next line.
            TubeManage.IsNeedSetCurrentTubeAfterDeleteTube = this.IsNeedSetCurrentTube;
            this.TubeManage.Notify((int)EnumSubjectMessage.DeleteRange, this.ListTubeToDelete);
            // Reset to true so later deletes keep the default of choosing a new current tube.
            TubeManage.IsNeedSetCurrentTubeAfterDeleteTube = true;
        }
    }
}
