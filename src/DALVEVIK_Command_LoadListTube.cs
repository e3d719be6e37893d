/*
 * Passes a list of tubes to TubeManage.LoadListTubeData after checking that both TubeManage and
 * ListTube were set. The command is not counted as a user modification, cannot be undone and
 * blocks user input. Its Undo, Serialize and Deserialize do nothing.
 */
using CMN_Command;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
namespace EldaTec
{
    class CTG_Command_LoadListTube : CMN_Command.CMN_Command, ICommand_LoadListTube
    {
        /// <summary>
        /// Backing field for TubeManage; Do throws if it is still null.
        /// </summary>
        ITubeManage m_TubeManage;
        List<ITube> m_ListTube;
        bool m_NotifyLoadStart;
        /// <summary>
        /// These three flags tell the command framework how to treat this command; none of them is
        /// read in this class.
        /// </summary>
        public CTG_Command_LoadListTube()
            : base()
        {
            // 是否用户修改
            this.IsUserModify = false;
            // 需要阻止用户输入
            this.IsNeedBlockUserInput = true;
            //命令是否可以撤销
            this.IsCanUndo = false;
        }

        /// <summary>
        /// 是否需要装载Tube数据
        /// 此属性主要是针对Tube数据本身是否已经装载到内存中
        /// </summary>
        public bool IsNeedLoadTube
        {
            get;
            set;
        }

        /// <summary>
        /// ListTube
        /// </summary>
        public List<ITube> ListTube
        {
            get
            {
                return m_ListTube;
            }
            set
            {
                m_ListTube = value;
            }
        }

        /// <summary>
        /// TubeManage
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
        /// IsNeedNotifyLoadStart
        /// </summary>
        public bool NotifyLoadStart
        {
            set
            {
                m_NotifyLoadStart = value;
            }
        }

        /// <summary>
        /// 执行
        /// </summary>
        public override void Do()
        {
            // Missing dependencies fail with a plain Exception naming the missing property, before
            // anything is loaded.
            if (m_TubeManage == null)
            {
                throw new Exception("Command need prepare TubeManage!");
            }
            // Only null is rejected; an empty list passes and is handed to LoadListTubeData as it
            // is.
            if (m_ListTube == null)
            {
                throw new Exception("Command need prepare ListTube!");
            }
            //如果有相同数据文件名的tube，载入进来替换现有tube的数据，否则，新增加一个tube

            m_TubeManage.LoadListTubeData(m_ListTube, true);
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
