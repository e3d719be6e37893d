/*
 * Swaps tube data in memory: it unloads data from the tubes that may be unloaded, then loads data
 * for the tubes that are needed, without changing the current tube. All three inputs must be set
 * or Do throws. An empty required list returns at once, without unloading anything. The command is
 * neither a user edit nor undoable, and Undo does nothing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.IO;
using CMN_Command;

namespace EldaTec
{
    class CTG_Command_LoadAndUnloadTube : CMN_Command.CMN_Command, ICommand_LoadAndUnloadTube
    {
        ITubeManage m_TubeManage = null;
        /// <summary>
        /// 卸载
        /// </summary>        
        List<ITube> m_CanUnloadedTubes = null;
        /// <summary>
        /// 加载
        /// </summary>
        List<ITube> m_RequiredLoadedTubes = null; 

        public CTG_Command_LoadAndUnloadTube() 
        {
            this.IsUserModify = false;
            this.IsCanUndo = false;
        }

        public List<ITube> CanUnloadedTubes 
        {
            get
            {
                return m_CanUnloadedTubes;
            }
            set
            {
                m_CanUnloadedTubes = value;
            }
        }

        public List<ITube> RequiredLoadedTubes 
        {
            get
            {
                return m_RequiredLoadedTubes;
            }
            set
            {
                m_RequiredLoadedTubes = value;
            }        
        }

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

        public override void Do()
        {
            if (m_TubeManage == null)
            {
                throw new Exception("Command need prepare TubeManage!");
            }

            if (m_CanUnloadedTubes == null)
            {
                throw new Exception("Command need prepare unloaded tube list!");
            }

            if (m_RequiredLoadedTubes == null)
            {
                throw new Exception("Command need prepare Required tube list!");
            }

            // Because this check comes before the unload loop, an empty required list also leaves
            // every loaded tube in memory.
            if (m_RequiredLoadedTubes.Count == 0)
            {
                return;//第一个Tube的时候不用加载和卸载操作，保证执行速度最快
            }

            for (int i = 0; i < m_CanUnloadedTubes.Count; i++)
            {
                ITube tube = m_CanUnloadedTubes[i];
                // A tube is unloaded only if the manager still holds it, its data is loaded and it
                // has at least one event; a tube with EventCount 0 is skipped.
                if (this.m_TubeManage.IsExist(tube) && tube.IsLoadData 
                    && tube.TubeInfo.EventCount > 0)
                {
                    m_TubeManage.UnloadTubeData(tube);
                }
            }


            // The manager's start flag is forced on for the loads, and the caller's earlier value
            // is put back afterwards.
            bool oldStartState = this.m_TubeManage.NotifyLoadTubeStart;
            this.m_TubeManage.NotifyLoadTubeStart = true;
            // Every unload finishes before any load begins.
            for (int i = 0; i < m_RequiredLoadedTubes.Count; i++)
            {
                ITube tube = m_RequiredLoadedTubes[i];                
                //添加一个Load的函数 不设置为current
                m_TubeManage.LoadTubeData(tube,false);
            }
            this.m_TubeManage.NotifyLoadTubeStart = oldStartState;

            // Any save errors left in the manager's list are discarded here rather than reported.
            this.m_TubeManage.ListTubeSaveError.Clear();
        }

        public override void Undo()
        {

        }

        public override void Serialize(IFormatter formatter, Stream stream)
        {
        }


        public override void Deserialize(IFormatter formatter, Stream stream)
        {
        }


    }
}
