/*
 * Reorders the tubes held by a tube manager according to a list of strings supplied by the caller.
 * Do checks that both the manager and the list are set, then hands the list straight to the
 * manager's SortTube, which decides the ordering.
 */
#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using CMN_Command;

#endregion

namespace EldaTec
{
    internal class CTG_Command_SortTube : CMN_Command.CMN_Command, ICommand_SortTube, CMN_Command.ICommand
    {
        private ITubeManage m_TubeManage;

        /// <summary>
        /// Starts as an empty list, so the null check in Do fails only when a caller assigns null.
        /// An empty list is passed through unchanged.
        /// </summary>
        private List<string> m_ListTubeSort = new List<string>();

        public List<string> ListTubeSort
        {
            get
            {
                return m_ListTubeSort;
            }

            set
            {
                m_ListTubeSort = value;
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

            if (m_ListTubeSort == null)
            {
                throw new Exception("Command need prepare ListTubeSort!");
            }

            m_TubeManage.SortTube(m_ListTubeSort);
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
