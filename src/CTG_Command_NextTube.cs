/*
 * Moves to the next tube. If the manager has a next tube, it is loaded when its data is not in
 * memory, made current and selected alone. With no next tube, compensation mode wraps round to the
 * first tube, while normal mode falls back to the inherited add-tube command and creates a new
 * tube. Undo reverses the add through the base class when a tube was added; otherwise it makes the
 * earlier current tube current again.
 */
using System.Collections.Generic;
using CMN_Command;
using CMN_Patterns.Observer;
using CTG_MessageNotify;
using CTG_AuditTrail_EDC;
using CTG_Tube_RDC;
using CTG_FCSConvert;

namespace EldaTec
{
    internal class CTG_Command_NextTube : CTG_Command_AddTube, ICommand_NextTube
    {
        /// <summary>
        /// 载入是否启动加载管理器工作
        /// </summary>
        private bool m_NotifyLoadStart;
        // is add new tube
        private bool m_addNewTube = false;
        //return the preCurrentTube
        private ITube m_preCurrentTube = null;
        public bool IsCompensationMode { set; get; }
        public CTG_Command_NextTube()
        {
            this.IsUserModify = true;
        }
        public bool NotifyLoadStart
        {
            get
            {
                return this.m_NotifyLoadStart;
            }
            set
            {
                this.m_NotifyLoadStart = value;
            }
        }


        public override void Do()
        {
            // Holds the single tube to select, so the selection is replaced by just that tube.
            List<ITube> listCurrentTubeGroup = new List<ITube>();
            ITube nextTube = this.TubeManage.NextTube();
            if (nextTube != null)
            {
                this.m_preCurrentTube = this.TubeManage.Current;

                if (!nextTube.IsLoadData)
                {// 加载模式下:如果next tube存在 但是没有加载数据等情况

                    //nextTube中的数据可以删除tubeManage的Current为null。因为DataLoad中会设置为Current,如果不删除则界面显示会Reset一次fcs
                    this.TubeManage.Current = null;

                    // The caller's NotifyLoadStart applies only to this load; the manager's
                    // previous value is restored right after.
                    bool oldStartState = this.TubeManage.NotifyLoadTubeStart;
                    this.TubeManage.NotifyLoadTubeStart = this.NotifyLoadStart;
                    this.TubeManage.LoadTubeData(nextTube);
                    this.TubeManage.NotifyLoadTubeStart = oldStartState;
                }

                listCurrentTubeGroup.Add(nextTube);
                // Current is set after the load and the tube is then selected alone.
                this.TubeManage.Current = nextTube;
                this.TubeManage.SetSelectTube(listCurrentTubeGroup);
            }
            else
            {
                if (IsCompensationMode)
                {
                    // In compensation mode with no tubes at all, nothing changes, and Undo has no
                    // earlier tube to return to.
                    if (TubeManage.DataCount > 0)
                    {
                        this.m_preCurrentTube = this.TubeManage.Current;
                        // Wraps round to index 0, the first tube in the manager.
                        listCurrentTubeGroup.Add(this.TubeManage.GetDatabyIndex(0));

                        this.TubeManage.Current = this.TubeManage.GetDatabyIndex(0);
                        this.TubeManage.SetSelectTube(listCurrentTubeGroup);
                    }
                }
                else
                {
                    //addTube
                    m_addNewTube = true;
                    // Runs the inherited add-tube command with whatever properties were set on
                    // this instance.
                    base.Do();
                }

            }

        }

        public override void Undo()
        {
            if (m_addNewTube)
            {
                base.Undo();
                return;
            }

            if (this.m_preCurrentTube != null)
            {
                Msg_Current_Tube_Parameter parameter = new Msg_Current_Tube_Parameter();
                parameter.Tube = this.m_preCurrentTube;
                this.TubeManage.SetCurrentWithPara(this.m_preCurrentTube, parameter);
            }
        }


    }
}
