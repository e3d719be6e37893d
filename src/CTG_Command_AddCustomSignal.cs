/*
 * Adds a named custom signal, defined by a formula, to a tube and marks the tube's text as changed
 * through the manager; Undo and serialization do nothing.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using CMN_Command;

namespace EldaTec
{
    internal class CTG_Command_AddCustomSignal : CMN_Command.CMN_Command, ICommand_AddCustomSignal
    {
        private ITube m_Tube;
        private ITubeManage m_TubeManage;

        private string m_SignalName = String.Empty;
        private string m_Formula = String.Empty;

        public string SignalName
        {
            get
            {
                return m_SignalName;
            }
            set
            {
                m_SignalName = value;
            }
        }

        public string Formula
        {
            get
            {
                return m_Formula;
            }
            set
            {
                m_Formula = value;
            }
        }

        /// <summary>
        /// Marks the command as a user change; the audit and undo flags are left at the base class
        /// defaults.
        /// </summary>
        public CTG_Command_AddCustomSignal()
        {
            this.IsUserModify = true;
        }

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
        /// Throws before changing anything if the tube or manager is missing, or if the signal name
        /// or formula is null or empty, so a failed call leaves the tube as it was.
        /// </summary>
        public override void Do()
        {
            if (m_Tube == null)
            {
                throw new Exception("Command need prepare Tube!");
            }

            if (m_TubeManage == null)
            {
                throw new Exception("Command need prepare TubeManage!");
            }

            if (String.IsNullOrEmpty(m_SignalName))
            {
                throw new Exception("Command need prepare SignalName!");
            }

            if (String.IsNullOrEmpty(m_Formula))
            {
                throw new Exception("Command need prepare Formula!");
            }


            m_Tube.AddCustomSignalInfo(m_SignalName, m_Formula);

            // The flag is set only after AddCustomSignalInfo returns, so a throw there leaves it
            // unset.
            m_TubeManage.SetTubeTextChangedFlag(m_Tube);
        }

        public override void Undo()
        {
        }

        public override void Serialize(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
        }

        public override void Deserialize(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
        }
    }
}
