/*
 * Creates Count tubes in one command by running the single-tube creation repeatedly and renaming
 * each result from a prefix, a start index and a number format. Observer notifications are
 * switched off during the loop, and one notification carrying the whole list is sent afterwards.
 * The last new tube is remembered so that a repeated Do only reselects it. Undo restores the tube
 * that was current before the batch.
 */
using System;
using System.Collections.Generic;
using CMN_Command;
using CMN_DataManage;
using CMN_Patterns.Observer;
using CTG_Tube_RDC;
using CTG_Cytometer_RDC;
using CTG_Signal_RDC;
using CTG_MessageNotify;
using CTG_AuditTrail_EDC;
namespace EldaTec
{
    class CTG_Command_AddMultipleTubes : CTG_Command_AddTube, ICommandAddMultipleTubes
    {

        public string NamePrefix { get; set; }
        /// <summary>
        /// Tube个数
        /// </summary>
        public int Count { get; set; }

        public int StartIndex { get; set; }
        public string IndexFormatStyle { get; set; }

        private ITube m_lastNewTube = null;

        /// <summary>
        /// This field is separate from the base class's private field of the same name. It holds
        /// the tube that was current before the first tube of the batch, while the base copy is
        /// overwritten on every loop pass.
        /// </summary>
        private ITube m_preCurrentTube = null;

        private List<string> newTubesNameList = new List<string>();

        public CTG_Command_AddMultipleTubes()
        {
            IsUserModify = true;
            IsNeedBlockUserInput = true;
        }

        public override void Do()
        {
            if (TubeManage == null) { throw new Exception("Command need prepare TubeManage!"); }

            if (CytometerInfo == null) { throw new Exception("CTG_Command_AddTube need m_CytometerInfo,Please add it in CTG_CommandCenter.PreExcute()!"); }
            if (CompensationInfoHeight == null || CompensationInfoArea == null) { throw new Exception("CTG_Command_AddTube need CompensationInfo,Please add it in CTG_CommandCenter.PreExcute()!"); }

            if (m_lastNewTube != null)
            {
                Msg_Current_Tube_Parameter msgPara = new Msg_Current_Tube_Parameter();
                msgPara.Tube = m_lastNewTube;
                TubeManage.SetCurrentWithPara(m_lastNewTube, msgPara);
                return;
            }

            m_preCurrentTube = TubeManage.Current;

            //生成新Tube
            CMN_Patterns.Observer.Subject.AllowNotify = false;
            List<ITube> newTubeList = new List<ITube>();
            // Notifications come back on even when a tube of the batch throws.
            try
            {
                for (int i = 0; i < Count; i++)
                {
                    // m_newTube is reset to null after each pass, so every base.Do call creates and
                    // adds a fresh tube instead of taking its reselect branch. The audit entry written
                    // inside base.Do carries the generated name, because the rename happens
                    // afterwards.
                    base.Do();
                    if (m_newTube != null)
                    {
                        string newTubeName = CreateTubeName(i, m_newTube.Name);
                        m_newTube.Name = newTubeName;
                        newTubesNameList.Add(m_newTube.Name);
                    }

                    newTubeList.Add(m_newTube);
                    m_newTube = null;
                }
            }
            finally
            {
                CMN_Patterns.Observer.Subject.AllowNotify = true;
            }

            // Count must be at least one; with no tubes the index is -1 and this line throws.
            m_lastNewTube = newTubeList[newTubeList.Count - 1];
            TubeManage.Notify(1140, newTubeList);
        }
        /// <summary>
        ///  NamePrefix + (StartIndex + tubeIndex).ToString(IndexFormatStyle)
        /// </summary>
        /// <param name="tubeIndex"></param>
        /// <param name="defaultName"></param>
        /// <returns></returns>
        private string CreateTubeName(int tubeIndex, string defaultName)
        {
            // Example: NamePrefix "S", StartIndex 1, IndexFormatStyle "D3" and tubeIndex 0 give
            // "S001". If that name already exists in the group, was assigned earlier in this
            // batch, or its upper-case form matches RegexTubeName, the method recurses with the
            // next index to try "S002", and so on until a free name is found.
            string indexFormatStr = (StartIndex + tubeIndex).ToString(IndexFormatStyle);
            string name = string.Format("{0}{1}", NamePrefix, indexFormatStr);

            //备份时与原有文件名一致，可以不改变
            if (name.Equals(defaultName, StringComparison.OrdinalIgnoreCase))
            {
                // The tube already holds its generated name in the manager, so a candidate equal
                // to it would otherwise be rejected as existing.
                return name;
            }
            bool ret = this.TubeManage.IsExistTube(name, this.TubeManage.GroupID);
            if (ret)
            {
                name = CreateTubeName(tubeIndex + 1, defaultName);
            }
            else if (newTubesNameList.Contains(name))
            {
                name = CreateTubeName(tubeIndex + 1, defaultName);
            }
            else if (this.TubeManage.RegexTubeName.IsMatch(name.ToUpperInvariant()))
            {
                name = CreateTubeName(tubeIndex + 1, defaultName);
            }
            return name;
        }

        public override void Undo()
        {
            if (m_preCurrentTube != null)
            {
                Msg_Current_Tube_Parameter msgPara = new Msg_Current_Tube_Parameter();
                msgPara.Tube = m_preCurrentTube;
                TubeManage.SetCurrentWithPara(m_preCurrentTube, msgPara);
            }
        }
    }
}
