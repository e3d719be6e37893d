/*
 * Holds everything about one tube save as a plain bag of settable properties with no logic of its
 * own: the tube to write, the target and backup file paths, a list that collects error texts, and
 * a flag.
 */
using System.Collections.Generic;
using CTG_FCSConvert;
using CTG_Signal_RDC;
using CMN_FCS;
using CMN_Patterns;

namespace EldaTec
{
    internal class SaveTubePara
    {
        private ITube m_TubeSave = null;
        /// <summary>
        /// Starts null, so a caller must assign a list before any error text can be added to it.
        /// </summary>
        private List<string> m_ListTubeSaveError = null;
        private string m_strSaveFile;
        private string m_strBackupFile;

        public SaveTubePara()
        {
            m_TubeSave = null;
            m_ListTubeSaveError = null;
            // The paths start as empty strings, while the tube and the error list start null.
            m_strSaveFile = string.Empty;
            m_strBackupFile = string.Empty;
        }
        
        public ITube TubeSave
        {
            get { return m_TubeSave; }
            set { m_TubeSave = value; }
        }

        public List<string> ListTubeSaveError
        {
            get { return m_ListTubeSaveError; }
            set { m_ListTubeSaveError = value; }
        }

        public string SaveFile
        {
            get { return m_strSaveFile; }
            set { m_strSaveFile = value; }
        }

        public string BackupFile
        {
            get { return m_strBackupFile; }
            set { m_strBackupFile = value; }
        }

        /// <summary>
        /// An auto-property, so it is false until a caller sets it.
        /// </summary>
        public bool InvokeSaveTubeText { get; set; }
    }
}
