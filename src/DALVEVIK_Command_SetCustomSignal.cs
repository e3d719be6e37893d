/*
 * Applies a list of custom parameters through TubeManage.SetTubeCustomSignal, with ApplyAll passed
 * along to it. The call is bracketed by optional OnStart and OnComplete callbacks. The returned
 * map pairs each tube with a list of signal names and goes to the optional ShowSetCustomSignal
 * delegate, together with a flag that is true when the map is empty. Every delegate is checked for
 * null, so any of them may be left unset. Undo is empty, so the applied parameters stay in place.
 */
using CMN_Command;
using CTG_Signal_RDC;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
namespace EldaTec
{
    /// <summary>
    /// The backing fields below hold TubeManage, the custom-parameter list and the ApplyAll flag,
    /// which are set through the properties before Do.
    /// </summary>
    class CTG_Command_SetCustomSignal : CMN_Command.CMN_Command, ICommand_SetCustomSignal
    {
        //  Tube管理
        ITubeManage m_TubeManage;
        // 自定义参数列表
        List<CustomSignalInfo> m_ListCustomSignal;
        //是否应用到全部Tube
        bool m_ApplyAll;

        /// <summary>
        /// OnComplete
        /// </summary>
        public Action OnComplete
        {
            // Optional callback run after SetTubeCustomSignal and after ShowSetCustomSignal.
            get;
            set;
        }

        /// <summary>
        /// OnStart
        /// </summary>
        public Action OnStart
        {
            // Optional callback run after both dependency checks pass and before any change.
            get;
            set;
        }

        /// <summary>
        /// 展示SetCustomSignal
        /// </summary>
        public ShowSetCustomSignal ShowSetCustomSignal
        {
            // Receives the tube-to-names map and the empty-map flag once the custom signals are
            // set.
            get;
            set;
        }

        /// <summary>
        /// 是否应用到全部Tube
        /// </summary>
        public bool ApplyAll
        {
            // Passed unchanged to SetTubeCustomSignal; this class does not select the tubes
            // itself.
            get
            {
                return m_ApplyAll;
            }
            set
            {
                m_ApplyAll = value;
            }
        }

        /// <summary>
        /// 自定义参数列表
        /// </summary>
        public List<CustomSignalInfo> ListCustomSignal
        {
            get
            {
                return m_ListCustomSignal;
            }
            set
            {
                m_ListCustomSignal = value;
            }
        }

        /// <summary>
        /// Tube管理
        /// </summary>
        public ITubeManage TubeManage
        {
            get
            {
                return m_TubeManage;
            }
            set
            {
                m_TubeManage = value;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public CTG_Command_SetCustomSignal()
            : base()
        {
            // 是否用户修改
            IsUserModify = true;
        }

        /// <summary>
        /// 执行
        /// </summary>
        public override void Do()
        {
            // Both checks run before OnStart, so a missing dependency throws without either
            // callback firing.
            if (m_TubeManage == null)
            {
                throw new Exception("Command need prepare TubeManage!");
            }
            // Only null is rejected; an empty list is passed on to SetTubeCustomSignal.
            if (m_ListCustomSignal == null)
            {
                throw new Exception("Command need prepare ListCustomSignal!");
            }
            if (OnStart != null)
            {
                OnStart();
            }
            // If SetTubeCustomSignal throws, neither ShowSetCustomSignal nor OnComplete runs.
            Dictionary<ITube, List<string>> dicTubeAndBlockSignalList = m_TubeManage.SetTubeCustomSignal(m_ListCustomSignal, ApplyAll);


            //提示不能被删掉的自定义参数
            if (ShowSetCustomSignal != null)
            {
                // The second argument is true exactly when the map has no keys; for example, an
                // empty dictionary gives Keys.Count 0 and passes true.
                ShowSetCustomSignal(dicTubeAndBlockSignalList, dicTubeAndBlockSignalList.Keys.Count == 0);
            }


            // Runs last, after any ShowSetCustomSignal call has returned.
            if (OnComplete != null)
            {
                OnComplete();
            }
        }

        /// <summary>
        /// 撤消
        /// </summary>
        public override void Undo()
        {
        }

        /// <summary>
        /// 序列化
        /// </summary>
        /// <param name="formatter"></param>
        /// <param name="stream"></param>
        public override void Serialize(IFormatter formatter, Stream stream)
        {
        }

        /// <summary>
        /// 反序列化
        /// </summary>
        /// <param name="formatter"></param>
        /// <param name="stream"></param>
        public override void Deserialize(IFormatter formatter, Stream stream)
        {
        }

    }
}
