/*
 * Makes a tube current, either loading its data or only selecting it, and remembers the tube that
 * was current before so that Undo can return to it. TubeManage and Tube must be set. If the
 * manager no longer holds the tube, nothing changes. NotifyLoadStart is applied to the manager
 * only while the load runs, and the manager's own flag is restored afterwards.
 */
using System.Runtime.Serialization;
using System.IO;
using CMN_Command;

namespace EldaTec
{
    internal class CTG_Command_LoadTube : CMN_Command.CMN_Command, ICommand_LoadTube
    {
        /// <summary>
        /// Tube Manage
        /// </summary>
        private ITubeManage m_TubeManage = null;
        /// <summary>
        /// current tube 
        /// </summary>
        private ITube m_Tube = null;
        /// <summary>
        /// 命令是否加载数据
        /// </summary>
        public bool IsNeedLoadTube { get; set; }
        /// <summary>
        /// 加载操作启动加载管理器工作
        /// </summary>
        private bool m_NotifyLoadStart;
        //return the preCurrentTube
        private ITube m_preCurrentTube = null;
        /// <summary>
        /// Defaults to loading data; setting IsNeedLoadTube to false makes Do select the tube
        /// without loading it.
        /// </summary>
        public CTG_Command_LoadTube()
        {
            this.IsUserModify = true;
            this.IsNeedBlockUserInput = true;
            this.IsNeedLoadTube = true;
            this.IsCanUndo = true;
        }
        public ITube Tube
        {
            get
            {
                return this.m_Tube;
            }
            set
            {
                this.m_Tube = value;
            }
        }
        public ITubeManage TubeManage
        {
            get
            {
                return this.m_TubeManage;
            }
            set
            {
                this.m_TubeManage = value;
            }
        }
        /// <summary>
        /// Write-only. If the caller never sets it, it stays false, so the manager's start flag is
        /// false during the load.
        /// </summary>
        public bool NotifyLoadStart
        {
            set
            {
                this.m_NotifyLoadStart = value;
            }
        }
        public override void Do()
        {
            if (this.m_TubeManage == null)
            {
                throw new System.Exception("Command need prepare TubeManage!");
            }

            if (this.m_Tube == null)
            {
                throw new System.Exception("Command need prepare Tube!");
            }

            if (this.m_TubeManage.IsExist(m_Tube))
            {
                // Recorded only when the tube exists. After a skipped Do, Undo uses the value from
                // an earlier Do, or does nothing if there was none.
                m_preCurrentTube = this.m_TubeManage.Current;
                if (!this.IsNeedLoadTube)
                {
                    // Selecting without loading passes null as the second argument and returns
                    // before the start flag is touched.
                    m_TubeManage.SetCurrentTubeWithoutLoad(this.m_Tube, null);                   
                    return;
                }


                // The manager's flag is swapped in around SetCurrentTubeWithLoad and put back
                // right after.
                bool oldStartState = this.m_TubeManage.NotifyLoadTubeStart;
                this.m_TubeManage.NotifyLoadTubeStart = this.m_NotifyLoadStart;
                this.m_TubeManage.SetCurrentTubeWithLoad(this.m_Tube);
                this.m_TubeManage.NotifyLoadTubeStart = oldStartState;
            }
        }

        /// <summary>
        /// Restores the earlier tube through SetCurrentWithPara with a current-tube message, as the
        /// copy and next-tube commands also do; a null earlier tube leaves the current tube
        /// unchanged.
        /// </summary>
        public override void Undo()
        {
            if (this.m_preCurrentTube != null)
            {
                CTG_MessageNotify.Msg_Current_Tube_Parameter parameter = new CTG_MessageNotify.Msg_Current_Tube_Parameter();
                parameter.Tube = this.m_preCurrentTube;
                this.m_TubeManage.SetCurrentWithPara(this.m_preCurrentTube, parameter);
            }
        }

        public override void Serialize(IFormatter formatter, Stream stream)
        {
        }


        public override void Deserialize(IFormatter formatter, Stream stream)
        {
        }


    }
}
