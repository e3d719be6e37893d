/*
 * Rebuilds a tube's description from an instrument configuration. It copies the tube's name and
 * UID into its TubeInfo, attaches CytometerInfo and its signal list, and switches compensation off
 * before rechecking it. It then marks the tube as having a file and notifies observers with a
 * reconstruct event. Tube and CytometerInfo must be set before Do, and the command also sets
 * IsNeedBlockUserInput.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using CMN_Patterns.Observer;
using CMN_Command;
using CTG_Cytometer_RDC;

namespace EldaTec
{
    class CTG_Command_ReconstructTube : CMN_Command.CMN_Command, ICommand_ReconstructTube
    {
        public CTG_Command_ReconstructTube()
        {
            this.IsUserModify = true;
            this.IsNeedBlockUserInput = true;
        }

        #region DALVEVIK_Command_ReconstructTube接口
        public CytometerInfo CytometerInfo
        { get { return m_CytometerInfo; } set { m_CytometerInfo = value; } }
        private CytometerInfo m_CytometerInfo;
        public ITube Tube { get { return m_Tube; } set { m_Tube = value; } }
        ITube m_Tube = null;
        #endregion

        #region ICommand成员

        //命令：1 需要在更新光学配置时，重新分析INSTRUMENT。 2 需要提示最近配置不正确
        public override void Do()
        {
            #region
            if (m_Tube == null)
            {
                throw new Exception("Command need prepare Tube!");
            }

            if (m_CytometerInfo == null)
            {
                throw new Exception("DALVEVIK_Command_AddTube need m_CytometerInfo," +
                    "Please add it in DALVEVIK_CommandCenter.PreExcute()!");
            }
            // Name and UID come from the tube itself, so TubeInfo matches the tube before the
            // cytometer settings are put in.
            m_Tube.TubeInfo.Name = m_Tube.Name;
            m_Tube.TubeInfo.UID = m_Tube.UID;
            m_Tube.TubeInfo.CytometerInfo = m_CytometerInfo;
            m_Tube.TubeInfo.ListSignal = m_CytometerInfo.ListSignal;
            // Compensation and AH sync are turned off first, so CheckCompensationInfo runs against
            // the new signal list with compensation disabled.
            m_Tube.UseCompensation = false;
            m_Tube.AHCompSync = false;
            m_Tube.CheckCompensationInfo();
            m_Tube.IsHaveFile = true;//加入该句是因为6X用行号代替文件名标识不同的机械孔，此时开启文件是不会通知文件改变，
            //因此在重构通知中设置TUBE_INTFILE标志，这样就会触发报告中的通知了。

            m_Tube.Notify((int)Tube_NotifyType.TUBE_RECONSTRUCT);
            #endregion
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
        #endregion
    }
}
