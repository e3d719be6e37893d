/*
 * Makes a given tube the manager's current tube, choosing one of the manager's switch methods from
 * the loading and parameter flags. It remembers the previous current tube so that Undo can switch
 * back.
 */
using CMN_Command;
using CTG_MessageNotify;

namespace EldaTec
{
    internal class CTG_Command_SetCurrentTube : CMN_Command.CMN_Command, ICommand_SetCurrentTube
    {
        private ITube m_Tube;
        private ITubeManage m_TubeManage;

        private ITube m_preCurrentTube;

        /// <summary>
        /// Defaults: load the tube's data, pass no parameter, allow undo and send no next-tube
        /// notification.
        /// </summary>
        public CTG_Command_SetCurrentTube()
        {
            IsUserModify = true;
            IsNeedBlockUserInput = true;
            IsNeedLoadTube = true;
            IsWithParameter = false;
            IsCanUndo = true;
            IsLoadWhenAcquisition = false;
            TriggerByNextTube = false;
        }

        //设置当前数据文件时候是否使用参数
        public bool IsWithParameter { get; set; }

        //设置当前管数据文件时候是否需要加载（常规情况下需要，
        //但从单管模式切换到全管模式时候不需要，可以提高界面切换速度）
        public bool IsNeedLoadTube { get; set; }

        //是否正在采集时候切换管/默认为false
        public bool IsLoadWhenAcquisition { get; set; }

        //是否是通过下一管按钮触发
        public bool TriggerByNextTube { get; set; }

        public ITube Tube
        {
            get { return m_Tube; }
            set { m_Tube = value; }
        }

        public ITubeManage TubeManage
        {
            get { return m_TubeManage; }
            set { m_TubeManage = value; }
        }

        /// <summary>
        /// Tube and TubeManage must both be set; neither is checked.
        /// </summary>
        public override void Do()
        {
            // Saved before switching so Undo can restore it; a null here makes Undo do nothing.
            m_preCurrentTube = m_TubeManage.Current;

            // If the manager is not already observing the tube, all other observers are removed
            // and the manager becomes its only one.
            if (!m_Tube.CheckObserver(m_TubeManage))
            {
                m_Tube.DetachAll();
                m_Tube.Attach(m_TubeManage);
            }

            // During acquisition the tube is switched with loading and Do returns at once,
            // ignoring the other flags and sending no next-tube notification.
            if (IsLoadWhenAcquisition)
            {
                TubeManage.SetCurrentTubeWithLoad(m_Tube);
                return;
            }

            if (!IsWithParameter)
            {
                if (!IsNeedLoadTube)
                {
                    m_TubeManage.SetCurrentTubeWithoutLoad(m_Tube, null);
                }
                else
                {
                    m_TubeManage.Current = m_Tube;
                }
            }
            else
            {
                // The parameter carries only the tube itself.
                Msg_Current_Tube_Parameter parameter = new Msg_Current_Tube_Parameter();
                parameter.Tube = m_Tube; 

                if (!IsNeedLoadTube)
                {
                    m_TubeManage.SetCurrentTubeWithoutLoad(m_Tube, parameter);
                }
                else
                {
                    m_TubeManage.SetCurrentWithPara(m_Tube, parameter);
                }
            }
        
            if (TriggerByNextTube)
            {
                m_TubeManage.Notify((int)MessageID.EM_NEXT_TUBE_CLICK);
            }
        }

        /// <summary>
        /// Restores the saved tube without loading only when the switch came from the next-tube
        /// button without a parameter; otherwise it reloads the saved tube with a parameter naming
        /// it.
        /// </summary>
        public override void Undo()
        {
            if (m_preCurrentTube != null)
            {
                if (TriggerByNextTube && !IsWithParameter)
                {
                    m_TubeManage.SetCurrentTubeWithoutLoad(m_preCurrentTube, null);
                }
                else
                {
                    Msg_Current_Tube_Parameter parameter = new Msg_Current_Tube_Parameter();
                    parameter.Tube = m_preCurrentTube;

                    m_TubeManage.SetCurrentWithPara(m_preCurrentTube, parameter);
                }

                if (TriggerByNextTube)
                {
                    m_TubeManage.Notify((int)MessageID.EM_NEXT_TUBE_CLICK);
                }
            }
        }

        public override void Serialize(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
        }

        public override void Deserialize(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
        }
    }
}
