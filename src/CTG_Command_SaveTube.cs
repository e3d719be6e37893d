/*
 * Saves one tube through the tube manager after checking that both the manager and the tube were
 * set; if either is missing, Do throws before anything is saved. The constructor sets none of the
 * user-modify, block-input, audit or undo flags that the other tube commands set, and Undo does
 * nothing.
 */
using System.Runtime.Serialization;
using System.IO;
using CMN_Command;

namespace EldaTec
{

    class CTG_Command_SaveTube : CMN_Command.CMN_Command, ICommand_SaveTube
    {
        private ITubeManage m_TubeManage = null;
        /// <summary>
        /// current tube 
        /// </summary>
        private ITube m_Tube = null;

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

            // Which data is written, and where, is decided by the manager's SaveTube.
            this.m_TubeManage.SaveTube(this.m_Tube);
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
