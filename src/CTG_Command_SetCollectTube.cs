/*
 * Sets which tube the manager treats as the collect tube, after checking that both the manager and
 * the tube are given.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using CMN_Command;

namespace EldaTec
{
    internal class CTG_Command_SetCollectTube : CMN_Command.CMN_Command, ICommand_SetCollectTube
    {
        private ITubeManage m_TubeManage;
        private ITube m_CollectTube;
        public ITube CollectTube
        {
            get { return m_CollectTube; }
            set { m_CollectTube = value; }
        }

        public ITubeManage TubeManage
        {
            get { return m_TubeManage; }
            set { m_TubeManage = value; }
        }

        /// <summary>
        /// Throws when the manager or the tube is missing. Otherwise it only assigns CollectTube,
        /// so nothing is logged or marked changed, and Undo does nothing.
        /// </summary>
        public override void Do()
        {
            if (m_TubeManage == null)
            {
                throw new Exception("Command need prepare TubeManage!");
            }

            if (m_CollectTube == null)
            {
                throw new Exception("Command need prepare m_Tube!");
            }

            m_TubeManage.CollectTube = m_CollectTube;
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
