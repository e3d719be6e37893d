/*
 * Keeps the experiment's ordered tube list and moves each tube's data between memory and one FCS
 * file per tube in the shared save folder, with a hidden Backup subfolder and a hidden
 * ReacquireFiles subfolder beside it. Saving goes through a backup step: the old file is moved
 * into Backup, the new file is written, and the backup is then deleted, or moved back if the write
 * failed. Loading reads the main file first and falls back to Backup, promoting the backup when it
 * reads cleanly. Around every read or write the tube file is unlocked and then locked again,
 * except in experiment import/export mode. Save, load and export errors collect in one static
 * message list that callers show and clear through ShowLoadTubeError or SaveTubeTextFailedHandler.
 * The tube list itself is serialized as versioned TubeSummaryInfo records, and Serialize writes
 * changed tube files on thread-pool workers before it writes the list.
 */
using CMN_Command;
using CMN_FCS;
using CMN_Patterns;
using CMN_Patterns.Observer;
using CMN_Patterns.TimeStamp;
using Compute;
using CTG_Cytometer_RDC;
using CTG_FCSConvert;
using CTG_MessageNotify;
using CTG_ReportElement_RDC;
using CTG_Signal_RDC;
using CTG_Tube_RDC;
using CTG_Tube_WDC;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using CMN_DataManage;
using CommonDefinition;
namespace EldaTec
{
    /// <summary>
    /// Tube collection built on DataManage&lt;ITube&gt;, whose list access (GetDatabyIndex,
    /// DataCount, Add, Find, FindIndex, Sort), current item and Notify it uses throughout. Several
    /// fields are static, so every instance shares the save folder, panel mode, file manager,
    /// import/export mode and error list.
    /// </summary>
    class CTG_TubeManage : DataManage<ITube>, ITubeManage
    {
        /// <summary>
        /// One logger for the class; every catch block logs at Fatal level, and only when that
        /// level is enabled.
        /// </summary>
        static ILog m_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #region variable

        /// <summary>
        /// Static so that the static worker Work_SaveTube can record time stamps. It answers
        /// IsNeedSave, IsContain and DeleteTube, and keeps the time stamps recorded after each
        /// successful load or save. The IsExperimentImportExportMode setter swaps it with
        /// m_tubeFileManageImportExportMode.
        /// </summary>
        static private ITubeFileManage m_tubeFileManage = null;
        /// <summary>
        /// Static: setting TubeSavePath on any instance moves the folder for all of them, and every
        /// file, backup and re-acquire path in this class is built from it.
        /// </summary>
        static private string m_TubeSavePath = string.Empty;
        /// <summary>
        /// Tracks which tubes have data in memory and which one is loading or exporting. It must be
        /// assigned through TubeLoadManage before any load, unload or UnloadUsedTube access,
        /// because those members dereference it without a null check.
        /// </summary>
        static private ITubeLoadManage m_tubeLoadManage = null;
        /// <summary>
        /// Default 8. The LoadTubeCount setter clamps anything below 1 up to 1.
        /// </summary>
        static private int m_LoadTubeCount = 8;
        /// <summary>
        /// When true, Serialize writes no tube files and LockTubeFile and UnlockTubeFile do
        /// nothing. Static, so it holds for all instances at once.
        /// </summary>
        static bool m_isExperimentImportExportMode = false;
        /// <summary>
        /// Reserve file manager. It changes places with m_tubeFileManage when the import/export
        /// mode changes, so each mode keeps its own records.
        /// </summary>
        static ITubeFileManage m_tubeFileManageImportExportMode = EldaTec_Factory.CreateTubeFileManage();

        /// <summary>
        /// true : panel mode
        /// false : single tube mode
        /// </summary>
        static bool m_isPanelMode = false;
        /// <summary>
        /// 1024 * 1024 * 1000 = 1,048,576,000 bytes. It is only stored and returned through
        /// TubeMemoryUpperLimit.
        /// </summary>
        private long m_TubeMemoryUpperLimit = 1024 * 1024 * 1000;//byte

        private bool m_bMultiTubeMode = false;
        /// <summary>
        /// Channel range handed to the FCS converter in SaveChangeTubes_SingleThread as cvt.Range.
        /// </summary>
        private int m_RangeSystemMax;

        #region File Attribute Struct
        const short FILE_ATTRIBUTE_NORMAL = 128;
        const short INVALID_HANDLE_VALUE = -1;
        const uint GENERIC_READ = 0x80000000;
        const uint GENERIC_WRITE = 0x40000000;
        const uint FILE_SHARE_READ = 0x00000001;
        const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
        const uint CREATE_NEW = 1;
        const uint CREATE_ALWAYS = 2;
        const uint OPEN_EXISTING = 3;


        #endregion 

        /// <summary>
        /// Equals Int64.MaxValue. The tube-numbering counters stop at this value and start again
        /// from 1, or wrap through a modulo in GenerateNewTubeNameByAutoNumbering.
        /// </summary>
        const long MAXVALUE = 9223372036854775807;
        bool m_IsSingleTube = false;
        /// <summary>
        /// When true, loads send MSG_CTG_TUBE_LOAD_TUBE to the tube before reading.
        /// SetCurrentWithPara forces it on while it sends the current-change notification.
        /// </summary>
        private bool m_NotifyLoadTubeStart = false;
        /// <summary>
        /// Chooses the success message at the end of LoadTubeDataFromFile:
        /// MSG_CTG_TUBE_LOADALLEVENTS_END when true, MSG_CTG_TUBE_LOADED when false.
        /// </summary>
        private bool m_NotifyLoadTubeForExportFCS = false;
        /// <summary>
        /// ImportFCSFile rejects a file when the full destination path reaches this length. For
        /// example, a 230-character save folder plus a backslash plus a 20-character file name
        /// gives 251, so the file is reported as too long and never read.
        /// </summary>
        const int PATHMAXLENGTH = 248;

        /// <summary>
        /// Valid only during the notification sent by the WorksheetItemSetTubes setter, which puts
        /// a fresh SetTubeInfo back right after notifying.
        /// </summary>
        CTG_Tube_RDC.SetTubeInfo m_WorksheetItemSetTubes;
        /// <summary>
        /// The tube being acquired. The CollectTube setter moves this manager's observer
        /// registration to the new tube.
        /// </summary>
        ITube m_CollectTube = null;

       

        /// <summary>
        /// Hidden subfolder of the save folder. BackupFCSFile moves earlier data files of a
        /// re-acquired tube here, named "&lt;UID&gt;_&lt;n&gt;.fcs".
        /// </summary>
        const string ReacquireFilePath = "ReacquireFiles";

        /// <summary>
        /// Formatted with a tube UID. For UID "u" it gives "u*.fcs*", which matches files such as
        /// "u_1.fcs" written by BackupFCSFile.
        /// </summary>
        const string SearchPattern = "{0}*.fcs*";

        /// <summary>
        /// Matches every FCS file in the re-acquire folder; CopyReacquiredFiles uses it to copy the
        /// whole folder.
        /// </summary>
        string CopyPattern = "*.fcs*";

        #endregion

        #region DLL import

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern SafeFileHandle CreateFile(
            string lpFileName,
            uint dwDesiredAccess,
            uint dwShareMode,
            IntPtr lpSecurityAttributes,
            uint dwCreationDisposition,
            uint dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        #endregion

        #region property

        /// <summary>
        /// tubeManage成功加载过的tube列表
        /// </summary>
        public List<string> ListLoadTubeTextOKFile
        {
            // Holds full file paths in lower case, because LoadTubeText adds them with ToLower().
            // Deserialize clears it before loading a new list.
            get { return m_listLoadTubeTextOKFile; }
            set { m_listLoadTubeTextOKFile = value; }
        }
        List<string> m_listLoadTubeTextOKFile = new List<string>();

        /// <summary>
        /// true : panel mode
        /// false : single tube mode
        /// </summary>
        public bool IsPanelMode
        {
            // The backing field is static, so the mode applies to all instances. Every call to
            // GetTubeFileName(m_isPanelMode) in this class, and so every tube file path, depends
            // on it.
            get { return m_isPanelMode; }
            set { m_isPanelMode = value; }
        }

        public bool IsSingleTube
        {
            get
            {
                return m_IsSingleTube;
            }

            set
            {
                m_IsSingleTube = value;
            }
        }

        /// <summary>
        /// 标记使用过的tube，以便数据释放
        /// </summary>
        public bool UnloadUsedTube
        {
            // Passes straight through to the load manager. Bulk operations set it true for their
            // duration and false again at the end.
            get { return m_tubeLoadManage.UnloadUsedTube; }
            set { m_tubeLoadManage.UnloadUsedTube = value; }
        }

        /// <summary>
        /// 取系统通道道数最大值为：Range
        /// </summary>
        public int RangeSystemMax
        {
            // Stored only here; SaveChangeTubes_SingleThread is the only reader in this class.
            get { return m_RangeSystemMax; }

            set { m_RangeSystemMax = value; }
        }

        /// <summary>
        /// Prefix for generated names. SetTubeNameFormat fills it from the non-numeric start of a
        /// name.
        /// </summary>
        string m_TubeNameFormat = "Tube";
        /// <summary>
        /// Next number to append to m_TubeNameFormat. It is set together with the prefix, so the
        /// two must be read together.
        /// </summary>
        long m_TubeID = 1;
        public string TubeNameFormat
        {
            get { return m_TubeNameFormat; }
            set {
                // The value is not stored as given: the setter keeps only the prefix and moves the
                // trailing number, plus one, into m_TubeID.
                m_TubeNameFormat = SetTubeNameFormat(value);
            }
        }

        /// <summary>
        /// Splits a name at its last non-digit character into a prefix, which it returns, and a
        /// starting number, which it writes to m_TubeID. "Tube12" gives prefix "Tube" and m_TubeID
        /// 13. "0012" gives an empty prefix and 13. "Sample" has no trailing digits, so it gives
        /// prefix "Sample" and 1.
        /// </summary>
        private string SetTubeNameFormat(string strTubeName)
        {
            string strTubenameFormat = string.Empty;
            //遍历从后往前的第一个非数字字符,m为该字符的索引+1
            int m = 0;
            // Scans backwards. m stays 0 when every character is a digit, so the whole name
            // becomes the numeric part.
            for (int i = strTubeName.Length - 1; i >= 0; i--)
            {
                if (char.IsNumber(strTubeName, i) == false)
                {
                    m = i+1;
                    break;
                }
            }
            strTubenameFormat = strTubeName.Substring(0, m);//取m之前的字符串
            string strTuebnameNeedChangeToNumber= strTubeName.Substring(m);//取出末尾的数字部分
            //只转换长度小于16的数字
            if (strTuebnameNeedChangeToNumber.Length>0 && strTuebnameNeedChangeToNumber.Length<16)
            {
                m_TubeID = Convert.ToInt64(strTuebnameNeedChangeToNumber);
                if (m_TubeID < MAXVALUE)
                {
                    m_TubeID++;
                }
                else
                {
                    if (strTuebnameNeedChangeToNumber.Length== strTubeName.Length)
                    {
                        strTubenameFormat = strTubeName + "-";
                    } else {
                        strTubenameFormat = strTubeName;
                    }
                    m_TubeID = 1;
                }
            } else {
                // Reached when there are no trailing digits or 16 or more. The whole name becomes
                // the prefix and numbering restarts at 1. A name made only of digits gets "-"
                // appended, so "1234567890123456" leads to names such as "1234567890123456-1".
                if (strTuebnameNeedChangeToNumber.Length== strTubeName.Length)
                {
                    strTubenameFormat = strTubeName + "-";
                } else {
                    strTubenameFormat = strTubeName;
                }
                m_TubeID = 1;
            }
            return strTubenameFormat;
        }

        /// <summary>
        /// Receives the live shared error list from CheckShowLoadTubeError, ReloadUsedTube and
        /// ReloadTube, which clear it right after the call. A handler that keeps the messages must
        /// copy them.
        /// </summary>
        public ShowLoadTubeErrorHandle ShowLoadTubeError { get; set; }

        public ShowReleaseTubeErrorHandle ShowReleaseTubeError { get; set; }

        #region save error haldle
        /// <summary>
        /// Called by SaveTubeTextFailed with a copy of the error list, so EndSaveTubeText can clear
        /// the shared list without emptying what the handler got.
        /// </summary>
        public Action<List<string>> SaveTubeTextFailedHandler { get; set; }
        /// <summary>
        /// 保存文本失败时调用委托
        /// </summary>
        public void SaveTubeTextFailed()
        {
            // Does nothing when no handler is set; the messages stay in the list until someone
            // clears it.
            if (SaveTubeTextFailedHandler != null)
            {
                SaveTubeTextFailedHandler(new List<string>(m_listTubeSaveError));
            }
        }
        /// <summary>
        /// 异常消息列表
        /// </summary>
        public List<string> ListTubeSaveError
        {
            get { return m_listTubeSaveError; }
        }

        /// <summary>
        /// Import errors are kept apart from m_listTubeSaveError. ImportFCSFile clears this list
        /// first; ImportFCSFileToTube shows and clears it.
        /// </summary>
        public List<string> ListTubeImportError
        {
            get { return m_listTubeImportError; }
        }
        /// <summary>
        /// Static and shared by all instances and by the worker threads, which append under a lock.
        /// Despite its name it also collects load, export and integrity messages, and several
        /// operations clear it before they start.
        /// </summary>
        static List<string> m_listTubeSaveError = new List<string>();
        List<string> m_listTubeImportError = new List<string>();
        /// <summary>
        /// Message templates from resources. The format argument is a tube name or a file name,
        /// depending on the caller.
        /// </summary>
        string m_MessageDamaged = EldaTec.Properties.Resources.STRING_EXPORT_DAMAGEDERROR;

        /// <summary>
        /// 导出有问题的tube的名字列表
        /// </summary>
        public Hashtable HTTubeExportDuplicate
        {
            // Entries are keyed by tube name with a bool value. ExportAllTubeFCSFile skips tubes
            // whose entry is false and clears the table when it finishes.
            get { return m_htTubeExportDuplicate; }
        }

        Hashtable m_htTubeExportDuplicate = new Hashtable();

        string m_MessageSaveError = EldaTec.Properties.Resources.STRING_EXPORT_SAVEERROR;
        //文件保存失败提示
        static string m_MessageSaveFailed = EldaTec.Properties.Resources.STRING_SAVETUBE_FAILED;
        //文件保存路径过长解释提示
        static string m_MessageSavePathTooLong = EldaTec.Properties.Resources.STRING_SAVETUBE_PATHTOOLONG;
        //文件保存磁盘空间不足解释提示
        static string m_MessageSaveNoDiskSpace = EldaTec.Properties.Resources.STRING_SAVETUBE_NODISKSPACE;
        //文件保存内存溢出解释提示
        static string m_MessageSaveOutOfMemory = EldaTec.Properties.Resources.STRING_SAVETUBE_OUTOFMEMORY;
        //文件保存FCS文件目录找不到解释提示
        static string m_MessageSaveFileNotFound = EldaTec.Properties.Resources.STRING_SAVETUBE_FILENOTFOUND;
        /// <summary>
        /// Load and import templates, chosen by the FCSErrorDefine code that the tube's read or
        /// import returns.
        /// </summary>
        string m_MessageDataError = EldaTec.Properties.Resources.OPEN_FCS_FILE_DATAERROR;
        string m_MessageOpenError = EldaTec.Properties.Resources.OPEN_FCS_FILE_ERROR;
        string m_MessageNoValidFile = EldaTec.Properties.Resources.STRING_FCSFILE_NOVALIDFILE;
        string m_MessageImportOutOfMemory = EldaTec.Properties.Resources.STRING_IMPORT_OUTOFMEMORY;
        string m_MessageOpenOutOfMemory = EldaTec.Properties.Resources.STRING_OPEN_OUTOFMEMORY;
        string m_MessageOverMaxEventCount = EldaTec.Properties.Resources.STRING_LOADTUBE_OVER_MAX_EVENTCOUNT;
        string m_MessageOpenNotFound = EldaTec.Properties.Resources.STRING_TUBEPATH_ERROR;




        string m_MessageOpenFailed = EldaTec.Properties.Resources.STRING_OPEN_FAILED;
        string m_MessageOpenFCSException = EldaTec.Properties.Resources.STRING_OPEN_FCSEXCEPTION;
        string m_MessageExportNoData = EldaTec.Properties.Resources.STRING_EXPORT_NODATA;
        string m_MessageExportDenied = EldaTec.Properties.Resources.STRING_EXPORT_DENIED;
        string m_MessageExportNoDiskSpace = EldaTec.Properties.Resources.STRING_EXPORT_NODISKSPACE;
        string m_MessageExportOpened = EldaTec.Properties.Resources.STRING_EXPORT_OPEND;
        string m_MessageExportOutOfMemory = EldaTec.Properties.Resources.STRING_EXPORT_OUTOFMEMORY;
        string m_MessageExportPathTooLong = EldaTec.Properties.Resources.STRING_EXPORT_PATHTOOLONG;
        string m_MessageExportNotFound = EldaTec.Properties.Resources.STRING_EXPORT_NOTFOUND;
        string m_MessageExportOutOfRange = EldaTec.Properties.Resources.STRING_EXPORT_OUTOFRANGE;
        #endregion

        /// <summary>
        /// 多线程文件保存完成的通知
        /// </summary>
        static EventWaitHandle m_EventWaitHandleSaveTubeDone = new AutoResetEvent(false);
        /// <summary>
        /// Number of Work_SaveTube items still running. SaveChangeTubes_MultiThread sets it before
        /// queueing; each worker decrements it, and the one that reaches zero signals
        /// m_EventWaitHandleSaveTubeDone, an AutoResetEvent.
        /// </summary>
        static int m_nSaveTubeThreadCount = 0;
        #endregion

        #region other interface
        /// <summary>
        /// Names whose upper-cased form matches this pattern are refused by every name generator.
        /// It must be set before any of them run, because they call IsMatch on it directly.
        /// </summary>
        public System.Text.RegularExpressions.Regex RegexTubeName { get; set; }
        public Func<string, ITube, bool> ChangeChannelSettingHint { get; set; }
        public Func<string, ITube, bool> ChangeCustomSignalSettingHint { get; set; }

        #endregion

        /// <summary>
        /// Tube settings come from the factory before any tube exists. The flag starts true because
        /// a fresh list has no older format to account for.
        /// </summary>
        public CTG_TubeManage()
        {
            CTG_Tube_WDC_Factory.CreateTubeSettings();
            IsCurrentTubeUIDSerializedVersion = true;
        }

        /// <summary>
        /// 是否通知载入tube
        /// </summary>
        public bool NotifyLoadTubeStart
        {
            get { return this.m_NotifyLoadTubeStart; }
            set { this.m_NotifyLoadTubeStart = value; }
        }

        /// <summary>
        /// Read at the end of a successful data load to choose between the LOADED and
        /// LOADALLEVENTS_END messages.
        /// </summary>
        public bool NotifyLoadTubeForExportFCS
        {
            get
            {
                return m_NotifyLoadTubeForExportFCS;
            }

            set
            {
                m_NotifyLoadTubeForExportFCS = value;
            }
        }

        #region save file operator private functions

        /// <summary>
        /// 寻找需要保存的tube
        /// </summary>
        /// <returns></returns>
        private List<ITube> CheckNeedSaveTubes()
        {
            // Collects, in list order, the tubes that IsNeedSave approves. Serialize passes them
            // to the multithreaded save.
            List<ITube> listTubeUserCreate = new List<ITube>();
            for (int order = 0; order < DataCount; order++)
            {
                ITube tube = GetDatabyIndex(order);
                if (IsNeedSave(tube))
                {
                    listTubeUserCreate.Add(tube);
                }
            }

            return listTubeUserCreate;
        }
        /// <summary>
        /// 寻找已载入文本的tube
        /// </summary>
        /// <returns></returns>
        private List<ITube> GetLoadTubes()
        {
            // Used when the save folder had to be recreated. In that case every tube with loaded
            // text is saved, not only the changed ones, because the folder's files are gone.
            List<ITube> listTubeUserCreate = new List<ITube>();
            for (int order = 0; order < DataCount; order++)
            {
                ITube tube = GetDatabyIndex(order);
                if (tube.IsLoadText)
                {
                    listTubeUserCreate.Add(tube);
                }
            }

            return listTubeUserCreate;
        }

        /// <summary>
        /// 判断tube是否保存
        /// </summary>
        /// <param name="tube"></param>
        /// <returns></returns>
        public bool IsNeedSave(ITube tube)
        {
            //没有文件的tube不保存
            if (!tube.IsHaveFile)
            {
                return false;
            }
            // Decision order: a tube with no file is never saved; changed text is always saved,
            // even when no data was loaded; otherwise the tube needs loaded data; it is saved when
            // no file exists under either its current or its old naming; otherwise the file
            // manager compares against the recorded time stamp.
            if (tube.IsTextChanged)
            {
                return true;
            }

            //数据没有载入的tube不保存
            if (!tube.IsLoadData)
            {
                return false;
            }
            // The current-naming path is checked first. The old naming from GetTubeOldFileName is
            // the fallback, so a tube whose file still has the old name is not saved again.
            string fileName = tube.GetTubeFileName(m_isPanelMode);

            string strSaveFile = m_TubeSavePath + "\\" + fileName;
            if (!File.Exists(strSaveFile))
            {
                //旧的.t文件的文件路径加入判断
                fileName = tube.GetTubeOldFileName();
                strSaveFile = m_TubeSavePath + "\\" + fileName;
                if (!File.Exists(strSaveFile))
                {
                    return true;
                }
            }
            // Reached only when a file exists. The file manager's answer depends on the time stamp
            // recorded after the last load or save of this tube.
            return m_tubeFileManage.IsNeedSave(tube);
        }
        /// <summary>
        /// 判断tube文本是否保存
        /// </summary>
        /// <param name="tube"></param>
        /// <returns></returns>
        public bool IsNeedSaveText(ITube tube)
        {
            //文本没有载入的tube不保存
            if (!tube.IsLoadText)
            {
                return false;
            }
            // Unlike IsNeedSave, this ignores IsHaveFile, IsTextChanged and IsLoadData and needs
            // only loaded text. The remaining file-existence and time-stamp checks are the same.
            string fileName = tube.GetTubeFileName(m_isPanelMode);

            string strSaveFile = m_TubeSavePath + "\\" + fileName;
            if (!File.Exists(strSaveFile))
            {
                //旧的.t文件的文件路径加入判断
                fileName = tube.GetTubeOldFileName();
                strSaveFile = m_TubeSavePath + "\\" + fileName;
                if (!File.Exists(strSaveFile))
                {
                    return true;
                }
            }
            return m_tubeFileManage.IsNeedSave(tube);
        }

        /// <summary>
        /// Plain concatenation with a backslash, with no normalization. LoadTubeDataFromFile and
        /// LoadTubeText pass the summary file name here so they find the file that was last saved.
        /// </summary>
        public string ComposeTubeFilePath(string tubeFileName)
        {
            return m_TubeSavePath + "\\" + tubeFileName;
        }

        /// <summary>
        /// Same file name, placed inside the Backup subfolder that CheckSavePath creates.
        /// </summary>
        public string ComposeTubeBackupFilePath(string tubeFileName)
        {
            return TubeBackupPath + "\\" + tubeFileName;
        }

        /// <summary>
        /// Writes each tube's TubeInfo as an FCS file through a .tmp file and reuses one FCS object
        /// for every tube. With old summary name "A.fcs" and new name "B.fcs", it writes B.fcs.tmp,
        /// renames it to B.fcs and deletes A.fcs. When both names are "A.fcs", A.fcs is first
        /// renamed to A.fcs.bak so the temp file can take its name, and the .bak is deleted
        /// afterwards.
        /// </summary>
        private bool SaveChangeTubes_SingleThread(IFormatter formatter, List<ITube> listTubeChanged)
        {
            bool ret = true;
            List<string> listError = new List<string>();
            string strSavePath = TubeSavePath;
            CMN_FCS.FCS fcs = new FCS();
            IFCSConvert cvt = CTG_FCSConvert_Factory.CreateFCSConvert();
            // The converter's range must be set before ConvertTubeToFcs runs.
            cvt.Range = m_RangeSystemMax;

            for (int nTubeChanged = 0; nTubeChanged < listTubeChanged.Count; nTubeChanged++)
            {
                ITube tube = listTubeChanged[nTubeChanged];
                string fileName = tube.GetTubeFileName(m_isPanelMode);
                string summaryFileName = tube.GetTubeSummaryFileName();
                try
                {
                    //生成tube摘要信息
                    tube.GenerateTubeSummaryInfo();

                    UnlockTubeFile(tube);

                    //创建临时文件
                    string strSaveFile = strSavePath + "\\" + fileName;
                    string strTempFile = strSaveFile + ".tmp";

					string strOldSaveFile = strSavePath + "\\" + summaryFileName;
					string strOldTempFile = strOldSaveFile + ".bak";

					// DataFile is set before conversion so the written file records its own new
					// name.
					tube.TubeInfo.DataFile = fileName;
                    cvt.ConvertTubeToFcs(fcs, tube.TubeInfo);
                    fcs.WriteFcs(strTempFile);
                    tube.IsSaved = true;
                    tube.IsTextChanged = false;

					// Only a same-name save needs the old file moved aside first, because
					// File.Move throws when the target already exists.
					if (summaryFileName == fileName)
					{
						File.Move(strOldSaveFile, strOldTempFile);
					}

					File.Move(strTempFile, strSaveFile);

					// Deletes whichever old file is left over: the .bak in a same-name save,
					// otherwise the file under the old name.
					if (summaryFileName != string.Empty)
					{
						string strTempUIDFile = string.Empty;
						if (summaryFileName == fileName)
						{
							strTempUIDFile = strOldTempFile;
						}
						else
						{
							strTempUIDFile = strOldSaveFile;
						}

						try
						{
							// The read-only attribute is cleared first because FileInfo.Delete
							// throws UnauthorizedAccessException on read-only files.
							FileInfo fi = new FileInfo(strTempUIDFile);
							if (fi.IsReadOnly)
							{
								fi.IsReadOnly = false;
							}

							fi.Delete();
						}
						catch (Exception e)
						{
							if (m_log.IsFatalEnabled)
							{
								m_log.Fatal(e);
							}
							CMN_ExceptionMonitor.AddException(e);
						}
					}

					// Relocks only if the rename actually produced the file.
					if (File.Exists(strSaveFile))
					{
						LockTubeFile(tube, strSaveFile);
					}
				}
				catch (Exception e)
                {

                    // A failure on one tube is logged and the loop goes on with the next tube.
                    lock (listError)
                    {
                        listError.Add(fileName);
                    }
                    if (m_log.IsFatalEnabled)
                    {
                        m_log.Fatal(e);
                    }
                }

            }

            return ret;
        }

        /// <summary>
        /// Thread-pool worker, one per tube. It is static, so it reaches only static state and the
        /// SaveTubePara passed in. It calls SaveText or Save as the para says; on success it
        /// deletes the backup, locks the file and records the time stamp. Every path, success or
        /// failure, ends by decrementing the shared counter, so the waiting caller is always
        /// released.
        /// </summary>
        public static void Work_SaveTube(object state)
        {
            SaveTubePara para = (SaveTubePara)state;

            ITube TubeSave = para.TubeSave;
            List<string> ListTubeSaveError = para.ListTubeSaveError;
            string SaveFile = para.SaveFile;
            string BackupFile = para.BackupFile;
            string fileName = TubeSave.GetTubeFileName(m_isPanelMode);
            bool isSaveOK = false;
            try
            {
                // SaveTubeTextFailed is unrelated: this chooses the text-only path that
                // SaveChangeTubes_MultiThread selected for tubes whose only change is text.
                if (para.InvokeSaveTubeText == true)
                {
                    TubeSave.SaveText(SaveFile);
                }
                else
                {
                    TubeSave.Save(SaveFile);
                }
                TubeSave.IsSaved = true;
                TubeSave.IsTextChanged = false;

                // The backup made by BackupTubeFile is no longer needed once the full write has
                // succeeded.
                DeleteBackupTubeFile(fileName, BackupFile);
                LockTubeFile(TubeSave, SaveFile);
                isSaveOK = true;
            }
            catch (Exception e)
            {
                // caution
                if (!para.InvokeSaveTubeText)
                {
                    // Only full saves had their file moved into Backup beforehand, so only they
                    // have something to restore. A text-only save leaves the existing file where
                    // it was.
                    RecoverBackupTubeFile(SaveFile, BackupFile, fileName);
                }

                // common part
                string strMessage = string.Empty;
                // Order matters: PathTooLongException and DirectoryNotFoundException derive from
                // IOException, so they are tested before the general IOException, which is then
                // reported as lack of disk space.
                System.IO.PathTooLongException pe = e as System.IO.PathTooLongException;
                System.OutOfMemoryException ome = e as System.OutOfMemoryException;
                System.IO.DirectoryNotFoundException de = e as System.IO.DirectoryNotFoundException;
                System.IO.IOException ioe = e as System.IO.IOException;
                if (ome != null)
                {
                    strMessage = string.Format(m_MessageSaveOutOfMemory, fileName);
                }
                else if (pe != null)
                {
                    strMessage = string.Format(m_MessageSavePathTooLong, fileName);
                }
                else if (de != null)
                {
                    strMessage = string.Format(m_MessageSaveFileNotFound, TubeSave.Name);
                }
                else if (ioe != null)
                {
                    strMessage = string.Format(m_MessageSaveNoDiskSpace, fileName);
                }
                else
                {
                    strMessage = string.Format(m_MessageSaveFailed, fileName);
                }
                // Several workers can append at once, so the shared list is locked.
                lock (ListTubeSaveError)
                {
                    ListTubeSaveError.Add(strMessage);
                }

                if (m_log.IsFatalEnabled)
                {
                    m_log.Fatal(e);
                }
                isSaveOK = false;

            }

            // The time stamp is recorded only after a successful write, so IsNeedSave keeps
            // reporting the tube as unsaved after a failure.
            if (isSaveOK)
            {
                m_tubeFileManage.RecordTubeTimeStamp(TubeSave);
            }

            // With three queued tubes the counter goes 3 to 2 to 1 to 0, and only the worker that
            // reaches 0 sets the event that releases WaitOne.
            if (Interlocked.Decrement(ref m_nSaveTubeThreadCount) == 0)
            {
                m_EventWaitHandleSaveTubeDone.Set();
            }

        }

        /// <summary>
        /// Undoes a failed save. It deletes whatever partial file sits at the save path and moves
        /// the backup back into place. When there is no backup, the save path ends up empty. Each
        /// step's errors are logged and not thrown.
        /// </summary>
        private static void RecoverBackupTubeFile(string strSaveFile, string strBackupFile, string strTubeFileName)
        {
            if (File.Exists(strSaveFile))
            {
                try
                {
                    FileInfo fi = new FileInfo(strSaveFile);
                    if (fi.IsReadOnly)
                    {
                        fi.IsReadOnly = false;
                    }

                    fi.Delete();
                }
                catch (Exception e)
                {
                    if (m_log.IsFatalEnabled)
                    {
                        m_log.Fatal(e);
                    }
                    CMN_ExceptionMonitor.AddException(e);
                }
            }

            if (File.Exists(strBackupFile))
            {
                try
                {
                    File.Move(strBackupFile, strSaveFile);
                }
                catch (Exception e)
                {
                    if (m_log.IsFatalEnabled)
                    {
                        m_log.Fatal(e);
                    }
                    CMN_ExceptionMonitor.AddException(e);
                }
            }
        }

        /// <summary>
        /// Saves the given tubes in parallel and blocks until all of them finish. Preparation runs
        /// on the calling thread in order: unlock, set DataFile, build the paths, choose text-only
        /// or full save, and back up full saves. Only then are workers queued. It returns false
        /// only for an empty input list.
        /// </summary>
        private bool SaveChangeTubes_MultiThread(IFormatter formatter, List<ITube> listTubeChanged)
        {
            if (listTubeChanged.Count == 0)
            {
                return false;
            }
            // CheckSavePath returns false when the folder was missing, even after it creates it.
            bool bPathExist = CheckSavePath();
            if (!bPathExist)
            {
                listTubeChanged = GetLoadTubes();
				if (m_log.IsErrorEnabled)
                {
					var msg = string.Format("Tube saving path does not exist, create new path: {0}", TubeSavePath);
					m_log.Error(msg);
                }
            }
            // Everything below uses the possibly replaced list from GetLoadTubes.
            int size = listTubeChanged.Count;
            List<SaveTubePara> ListSaveTubePara = new List<SaveTubePara>(size);
            for (int i = 0; i < size; i++)
            {
                ITube tube = listTubeChanged[i];

                UnlockTubeFile(tube);

                string fileName = tube.GetTubeFileName(m_isPanelMode);
                tube.TubeInfo.DataFile = fileName;
                string strSaveFile = m_TubeSavePath + "\\" + fileName;
                string strBackupFile = TubeBackupPath + "\\" + fileName;

                var para = new SaveTubePara();
                para.TubeSave = tube;
                para.ListTubeSaveError = m_listTubeSaveError;
                para.SaveFile = strSaveFile;
                para.BackupFile = strBackupFile;

                // A tube the file manager has no record of always gets a full save. A recorded
                // tube gets a text-only save when only IsTextChanged is set, and a full save
                // otherwise. SetSaveAsFlag clears the records, which forces full saves for every
                // tube.
                if (!m_tubeFileManage.IsContain(tube))
                {
                    para.InvokeSaveTubeText = false;
                }
                //只有文本改变时调用SaveText
                else if (tube.IsTextChanged == true)
                {
                    para.InvokeSaveTubeText = true;
                }
                else
                {
                    para.InvokeSaveTubeText = false;
                }

                // Only full saves move the existing file into Backup, which Work_SaveTube's
                // failure path depends on.
                if (!para.InvokeSaveTubeText)
                {
                    BackupTubeFile(tube);
                }

                ListSaveTubePara.Add(para);
            }

            // The counter is set to the full count before any work item is queued, so an
            // early-finishing worker cannot bring it to zero while others are still unqueued.
            Interlocked.Exchange(ref m_nSaveTubeThreadCount, size);
            for (int i = 0; i < size; i++)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(Work_SaveTube), ListSaveTubePara[i]);
            }
            // The caller, normally Serialize, blocks here until the last worker calls Set; with no
            // tube queued there is nothing to wait for.
            if (size > 0)
            {
                m_EventWaitHandleSaveTubeDone.WaitOne();//直到多线程操作的tube的文件被保存完毕
            }

            // After the folder was recreated, tubes whose text was never loaded could not be
            // written, so each one is reported with the save-failed message.
            if (!bPathExist)
            {
                for (int i = 0; i < DataCount; i++)
                {
                    ITube tube = GetDatabyIndex(i);
                    if (!tube.IsLoadText)
                    {
                        string msg = string.Format(m_MessageSaveFailed, tube.Name);
                        m_listTubeSaveError.Add(msg);
                    }
                }
            }

            return true;
        }
        #endregion

        #region Subject,Observer interface
        /// <summary>
        /// Message IDs that the base class uses for its own current, add, delete and delete-all
        /// notifications.
        /// </summary>
        public override int MsgCurrentChange { get { return 1104; } }
        public override int MsgDataAdd { get { return 1101; } }
        public override int MsgDataDelete { get { return 1102; } }
        public override int MsgDataDeleteAll { get { return 1103; } }

        /// <summary>
        /// Observer callback from a tube. The sending tube is exposed as EditObject while the
        /// message is forwarded to this manager's observers, then cleared.
        /// </summary>
        public override void Update(object subject, int nMsgNotify, object parameter)
        {
            EditObject = (ITube)subject;
            Notify(nMsgNotify, parameter);
            this.EditObject = null;
        }
        #endregion

        #region IDataManage interface
        public override void Deserialize(IFormatter formatter, Stream stream)
        {
            // Both the loaded-path list and the tube list are cleared before reading, so an
            // unreadable version leaves the manager empty.
            m_listLoadTubeTextOKFile.Clear();

            Clear();
            IsCurrentTubeUIDSerializedVersion = true;
            int Version = 0;

            // The layout after the version number differs by version: 1 has a count and separate
            // summaries, 2 has one list, and 3 has one list plus the current tube's UID. Versions
            // 1 and 2 carry no UID, so the flag ends false.
            Version = (int)formatter.Deserialize(stream);
            switch (Version)
            {
                case 1:
                    Deserialize_Version1(formatter, stream);
                    IsCurrentTubeUIDSerializedVersion = false;
                    break;
                case 2:
                    Deserialize_Version2(formatter, stream);
                    IsCurrentTubeUIDSerializedVersion = false;
                    break;
                case 3:
                    Deserialize_Version3(formatter, stream);
                    break;
                default:
                    throw new SerializationException("Unreadable data version.");
            }
        }



        /// <summary>
        /// Layout written by Serialize_Recover. Each tube gets its flags reset, IsHaveFile from
        /// either the save folder or Backup, its re-acquired state and its text, but no event data.
        /// IsHaveFile must be set before LoadTubeText, which returns early for tubes without a
        /// file.
        /// </summary>
        private void Deserialize_Version1(IFormatter formatter, Stream stream)
        {
            int nCount = 0;
            nCount = (int)formatter.Deserialize(stream);
            for (int i = 0; i < nCount; i++)
            {
                ITube aTube = EldaTec_Factory.CreateTube();
                aTube.TubeSummaryInfo = (TubeSummaryInfo)formatter.Deserialize(stream);
                aTube.IsLoadText = false;
                aTube.IsLoadData = false;
                aTube.IsSelected = false;

                string strFile = m_TubeSavePath + "\\" + aTube.GetTubeSummaryFileName();
                if (File.Exists(strFile))
                {
                    aTube.IsHaveFile = true;
                }
                else//如果存盘失败文件留在了备份文件夹，那么查一下备份文件夹是否有此文件
                {
                    // A save that failed halfway can leave the only copy in Backup. LoadTubeText
                    // later reads it from there.
                    string strBackupFile = TubeBackupPath + "\\" + aTube.GetTubeSummaryFileName();
                    if (File.Exists(strBackupFile))
                    {
                        aTube.IsHaveFile = true;
                    }
                    else
                    {
                        aTube.IsHaveFile = false;
                    }
                }
                aTube.IsReacquired = IsExistReacquiredFiles(aTube);

                //载入tube的文本信息，并不载入事件数据
                LoadTubeText(aTube);

                //加入
                Add(aTube);
            }

            // These versions hold no current-tube UID, so Current is cleared.
            base.Current = null;
        }

        private void Deserialize_Version2(IFormatter formatter, Stream stream)
        {
            // Same per-tube handling as version 1, but the summaries come as one
            // List<TubeSummaryInfo>.
            List<TubeSummaryInfo> ListTubeSummary = (List<TubeSummaryInfo>)formatter.Deserialize(stream);
            int nCount = ListTubeSummary.Count;
            for (int i = 0; i < nCount; i++)
            {
                ITube aTube = EldaTec_Factory.CreateTube();
                aTube.TubeSummaryInfo = ListTubeSummary[i];
                aTube.IsLoadText = false;
                aTube.IsLoadData = false;
                aTube.IsSelected = false;

                string strFile = m_TubeSavePath + "\\" + aTube.GetTubeSummaryFileName();
                if (File.Exists(strFile))
                {
                    aTube.IsHaveFile = true;
                }
                else//如果存盘失败文件留在了备份文件夹，那么查一下备份文件夹是否有此文件
                {
                    string strBackupFile = TubeBackupPath + "\\" + aTube.GetTubeSummaryFileName();
                    if (File.Exists(strBackupFile))
                    {
                        aTube.IsHaveFile = true;
                    }
                    else
                    {
                        aTube.IsHaveFile = false;
                    }
                }
                aTube.IsReacquired = IsExistReacquiredFiles(aTube);

                //载入tube的文本信息，并不载入事件数据
                LoadTubeText(aTube);

                //加入
                Add(aTube);
            }

            base.Current = null;
        }

        private void Deserialize_Version3(IFormatter formatter, Stream stream)
        {
            // Same as version 2 plus the current UID at the end. When neither folder has the file,
            // the name is restored from the summary so the tube keeps its name without loaded
            // text.
            List<TubeSummaryInfo> ListTubeSummary = (List<TubeSummaryInfo>)formatter.Deserialize(stream);
            int nCount = ListTubeSummary.Count;
            for (int i = 0; i < nCount; i++)
            {
                ITube aTube = EldaTec_Factory.CreateTube();
                aTube.TubeSummaryInfo = ListTubeSummary[i];
                aTube.IsLoadText = false;
                aTube.IsLoadData = false;
                aTube.IsSelected = false;

                string strFile = m_TubeSavePath + "\\" + aTube.GetTubeSummaryFileName();
                if (File.Exists(strFile))
                {
                    aTube.IsHaveFile = true;
                }
                else//如果存盘失败文件留在了备份文件夹，那么查一下备份文件夹是否有此文件
                {
                    string strBackupFile = TubeBackupPath + "\\" + aTube.GetTubeSummaryFileName();
                    if (File.Exists(strBackupFile))
                    {
                        aTube.IsHaveFile = true;
                    }
                    else
                    {
                        aTube.IsHaveFile = false;
                        aTube.Name = aTube.TubeSummaryInfo.Name;
                    }
                }
                aTube.IsReacquired = IsExistReacquiredFiles(aTube);

                //载入tube的文本信息，并不载入事件数据
                LoadTubeText(aTube);

                //加入
                Add(aTube);
            }

            // Read after the list, so it must stay last in Serialize_Version3.
            string UID = (string)formatter.Deserialize(stream);
            // Assigns the field directly instead of the Current property. Find returns null when
            // no tube has that UID.
            m_Current = Find(UID);
        }

        /// <summary>
        /// 保存需要保存的tube文件，并序列化tube摘要信息
        /// </summary>
        /// <param name="formatter"></param>
        /// <param name="stream"></param>
        public override void Serialize(IFormatter formatter, Stream stream)
        {
            // In normal mode, changed tube files are written first, on worker threads, and the
            // call blocks until they finish. The summary list is then always written in the
            // version 3 layout. In import/export mode no tube file is touched.
            if(m_isExperimentImportExportMode == false)
            {
                List<ITube> listTubeUserCreate = CheckNeedSaveTubes();
                SaveChangeTubes_MultiThread(formatter, listTubeUserCreate);
            }

			Serialize_Version3(formatter, stream);
            this.DataChanged = false;
        }

        /*该方法用于保存tube的摘要信息*/
        private void Serialize_Version2(IFormatter formatter, Stream stream)
        {
            //版本号2，对应于deserialize函数那边相对应的版本号
            int Version = 2;
            // Layout: an int 2, then one List<TubeSummaryInfo>, which Deserialize_Version2 reads
            // back.
            formatter.Serialize(stream, Version);
            int nCount = DataCount;
            List<TubeSummaryInfo> ListSummaryInfo = new List<TubeSummaryInfo>(nCount);
            for (int i = 0; i < nCount; i++)
            {
                ITube tube = GetDatabyIndex(i);
                ListSummaryInfo.Add(tube.TubeSummaryInfo);
            }
            formatter.Serialize(stream, ListSummaryInfo);
        }

        /*该方法用于保存tube的摘要信息和当前tube*/
        private void Serialize_Version3(IFormatter formatter, Stream stream)
        {
            //版本号3，对应于deserialize函数那边相对应的版本号
            int Version = 3;
            // Layout: an int 3, the summary list in list order, then the current tube's UID.
            formatter.Serialize(stream, Version);
            int nCount = DataCount;
            //根据size新建一个tubesummaryInfo的链表
            List<TubeSummaryInfo> ListSummaryInfo = new List<TubeSummaryInfo>(nCount);

            for (int i = 0; i < nCount; i++)
            {
                ITube tube = GetDatabyIndex(i);
                ListSummaryInfo.Add(tube.TubeSummaryInfo);
            }
            formatter.Serialize(stream, ListSummaryInfo);
            //相比较version2,增加了当前tube的UID
            string UID = string.Empty;
            // An empty UID is written when there is no current tube or it has left the list.
            if (Current != null && Contains(Current))
            {
                UID = Current.UID;
            }
            formatter.Serialize(stream, UID);
        }

        /// <summary>
        /// The recovery stream starts with version 1, so this ends in Deserialize_Version1.
        /// </summary>
        public void Deserialize_Recover(IFormatter formatter, Stream stream)
        {
            Deserialize(formatter, stream);
        }

        /// <summary>
        /// 保存需要恢复的TUBE
        /// </summary>
        /// <param name="formatter"></param>
        /// <param name="stream"></param>
        public void Serialize_Recover(IFormatter formatter, Stream stream)
        {
            // Version 1 layout: a count, then each summary written separately. Loaded tubes with
            // unsaved changes get fresh summaries, so the snapshot reflects edits that were not
            // yet written to their files. No tube file is written here.
            int Version = 1;
            formatter.Serialize(stream, Version);
            int nCount = DataCount;
            formatter.Serialize(stream, nCount);
            for (int i = 0; i < nCount; i++)
            {
                ITube tube = GetDatabyIndex(i);
                if (tube.IsLoadText)
                {
                    if (IsNeedSave(tube))
                    {
                        tube.GenerateTubeSummaryInfo();
                    }
                }
                formatter.Serialize(stream, tube.TubeSummaryInfo);
            }
        }

        /// <summary>
        /// 序列化Tube，不保存Event数据
        /// </summary>
        /// <param name="formatter"></param>
        /// <param name="stream"></param>
        public void Serialize_NoEventData(IFormatter formatter, Stream stream)
        {

            // Version 2 layout: a count, each tube's own no-event serialization, then the current
            // UID. Deserialize_NoEventData case 2 reads it.
            int nVersion = 2;
            formatter.Serialize(stream, nVersion);
            int nTubeCount = DataCount;
            formatter.Serialize(stream, nTubeCount);

            for (int i = 0; i < nTubeCount; i++)
            {
                ITube tube = GetDatabyIndex(i);
                // Notifications are turned off around each tube's serialization and turned on
                // again even when it throws.
                Subject.AllowNotify = false;
                try
                {

                    tube.Serialize_NoEventData(formatter, stream);
                }
                catch (Exception e)
                {
                    CMN_ExceptionMonitor.AddException(e);
                    // The stream holds part of this tube, so the caller is told instead of
                    // writing the rest after it.
                    Subject.AllowNotify = true;
                    throw;
                }
                Subject.AllowNotify = true;
            }

            string uid = string.Empty;
            if (Current != null && Contains(Current))
            {
                uid = Current.UID;
            }
            formatter.Serialize(stream, uid);
        }

        /// <summary>
        /// 反序列化Tube，不导入Event数据
        /// </summary>
        /// <param name="formatter"></param>
        /// <param name="stream"></param>
        public void Deserialize_NoEventData(IFormatter formatter, Stream stream)
        {
            // Adds tubes to the existing list without clearing it, unlike Deserialize.
            // Acquisition-specific fields are reset on each tube: not FCS-imported, empty remarks,
            // MinValue times, not recorded, not re-acquired. Version 1 has no current UID; version
            // 2 restores Current at the end.
            int nVersion = (int)formatter.Deserialize(stream);
            IsCurrentTubeUIDSerializedVersion = false;
            switch (nVersion)
            {
                case 1:
                    {
                        int nTubeCount = 0;
                        nTubeCount = (int)formatter.Deserialize(stream);
                        for (int i = 0; i < nTubeCount; i++)
                        {
                            ITube tube = EldaTec_Factory.CreateTube();
                            tube.Deserialize_NoEventData(formatter, stream);

                            tube.IsSelected = false;
                            tube.TubeInfo.IsFCSImport = false;
                            tube.TubeInfo.Remarks = "";
                            tube.TubeInfo.BeginTime = DateTime.MinValue;
                            tube.TubeInfo.EndTime = DateTime.MinValue;
                            tube.TubeInfo.IsRecord = false;

                            tube.IsReacquired = false;

                            // Refreshes the tube's own attributes after the TubeInfo fields above
                            // were reset.
                            tube.GetAttributeFromTubeInfo();

                            Add(tube);
                        }

                        IsCurrentTubeUIDSerializedVersion = false;
                        break;
                    }

                case 2:
                    {
                        int nTubeCount = 0;
                        nTubeCount = (int)formatter.Deserialize(stream);
                        for (int i = 0; i < nTubeCount; i++)
                        {
                            ITube tube = EldaTec_Factory.CreateTube();
                            tube.Deserialize_NoEventData(formatter, stream);

                            tube.IsSelected = false;
                            tube.TubeInfo.IsFCSImport = false;
                            tube.TubeInfo.Remarks = "";
                            tube.TubeInfo.BeginTime = DateTime.MinValue;
                            tube.TubeInfo.EndTime = DateTime.MinValue;
                            tube.TubeInfo.IsRecord = false;

                            tube.IsReacquired = false;

                            tube.GetAttributeFromTubeInfo();
                            //把信息加入到链表中
                            Add(tube);
                        }

                        string uid = (string)formatter.Deserialize(stream);
                        m_Current = Find(uid);

                        break;
                    }

                default:
                    {
                        throw new SerializationException("Unreadable data version.");
                    }
            }
        }

        #endregion
        //通过唯一标识UID查找tube
        public override ITube Find(string objUID)
        {
            // Under the list lock, matches by TubeInfo.UID for tubes with loaded text and by
            // TubeSummaryInfo.UID otherwise, because only the summary is filled before text is
            // read. The comparison is ordinal and case-sensitive; the first match wins, and null
            // means no match.
            lock (ObjSync)
            {
                int nCount = DataCount;
                int i = 0;
                for (i = 0; i < nCount; i++)
                {
                    ITube ctg_tube = GetDatabyIndex(i);
                    if (ctg_tube.IsLoadText)
                    {
                        if (string.Equals(ctg_tube.TubeInfo.UID, objUID, StringComparison.Ordinal))
                        {
                            return ctg_tube;
                        }
                    }
                    else
                    {
                        if (string.Equals(ctg_tube.TubeSummaryInfo.UID, objUID, StringComparison.Ordinal))
                        {
                            return ctg_tube;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 拷贝tube
        /// </summary>
        /// <param name="tube"></param>
        /// <param name="bCopyData"></param>
        /// <returns></returns>
        public ITube CopyTube(ITube tube, bool bCopyData)
        {
            // Returns null for a null source, a source without loaded text, or an FCS-imported
            // source copied without data. The copy joins the source's group, gets a name from
            // GenerateNewTubeName (group 0, with the current tube's name as pattern), gets a file
            // name from that name, and is appended at the end of the list.
            bool bSuccess = false;
            if (tube == null || !tube.IsLoadText || (tube.IsFCSImport && !bCopyData))
            {
                return null;
            }

            ITube tubeNew = EldaTec_Factory.CreateTube();

            if (tubeNew != null)
            {
                bSuccess = tubeNew.Copy(tube, bCopyData);
                if (bSuccess)
                {
                    tubeNew.GroupID = tube.GroupID;
                    tubeNew.Name = GenerateNewTubeName();
                    tubeNew.TubeInfo.DataFile = tubeNew.GetTubeFileName(m_isPanelMode);
                    tubeNew.GenerateTubeSummaryInfo();
                    Add(tubeNew);
                }
            }
            if (bSuccess)
            {
                return tubeNew;
            }
            return null;
        }

        /// <summary>
        /// 拷贝tube
        /// </summary>
        /// <param name="tube"></param>
        /// <param name="bCopyData"></param>
        /// <param name="tubeName"></param>
        /// <returns></returns>
        public ITube CopyTube(ITube tube, bool bCopyData, string tubeName)
        {
            // A name used by any tube, in any group and ignoring case, is refused with null.
            // Unlike the other overload, an FCS-imported source is allowed: the copy drops the
            // import flag and repairs its signals.
            for (int i = 0; i < DataCount; i++)
            {
                ITube tubeTest = GetDatabyIndex(i);
                if (string.Equals(tubeTest.Name, tubeName, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }
            bool bSuccess = false;
            if (tube == null || !tube.IsLoadText)
            {
                return null;
            }

            ITube tubeNew = EldaTec_Factory.CreateTube();

            if (tubeNew != null)
            {
                bSuccess = tubeNew.Copy(tube, bCopyData);
                if (bSuccess)
                {
                    tubeNew.GroupID = tube.GroupID;
                    tubeNew.Name = tubeName;
                    tubeNew.TubeInfo.DataFile = tubeNew.GetTubeFileName(m_isPanelMode);


                    if (tube.IsFCSImport)
                    {
                        tubeNew.TubeInfo.IsFCSImport = false;
                        tubeNew.RepareSignals();
                    }
                    tubeNew.GenerateTubeSummaryInfo();
                    Add(tubeNew);
                }
            }
            if (bSuccess)
            {
                return tubeNew;
            }
            return null;
        }

        /// <summary>
        /// Loads a group of tubes. When the load manager allows the whole group, each tube is read
        /// directly from its file, skipping AllowLoadTubeCallback. Otherwise, and only with
        /// forceLoad, each tube goes through LoadTubeData and that check. Tubes already loaded get
        /// LOAD_COMPLETE instead. When neither applies, nothing happens.
        /// </summary>
        public void LoadListTubeData(List<ITube> listTubeUse,bool forceLoad)
        {
            if (m_tubeLoadManage.AllowLoadListTubeByGroup(listTubeUse))
            {
                // START and END are sent only when at least one tube really needs reading, so
                // observers see no empty load bracket.
                bool hasTubeToLoad = listTubeUse
                                .Where(tube => !tube.IsLoadData && tube.IsHaveFile)
                                .Any();
                if(hasTubeToLoad)
                {
                    Notify((int)MSG_DEFINE.MSG_CTG_TUBE_LOAD_START);
                }

                // The list is exposed to the load manager during the loop and cleared afterwards.
                m_tubeLoadManage.ListTubeLoading = listTubeUse;
                foreach (ITube tube in listTubeUse)
                {
                    if (tube.IsLoadData == false && tube.IsHaveFile == true && tube.TubeSummaryInfo != null)
                    {
                        this.LoadTubeDataFromFile(tube,true, NotifyLoadTubeStart);
                    }
                    else if (tube.IsLoadData == true)
                    {
                        tube.Notify((int)MSG_DEFINE.MSG_CTG_TUBE_LOAD_COMPLETE);
                    }
                }
                m_tubeLoadManage.ListTubeLoading = null;
                if(hasTubeToLoad)
                {
                    Notify((int)MSG_DEFINE.MSG_CTG_TUBE_LOAD_END);
                }
            }
            else if (forceLoad)
            {
                // In the forced path, this result only decides whether START and END are sent;
                // every tube in the list is still attempted.
                bool bHasTubeLoad = m_tubeLoadManage.AllowLoadOneTube(listTubeUse);
                if(bHasTubeLoad)
                {
                    Notify((int)MSG_DEFINE.MSG_CTG_TUBE_LOAD_START);
                }
                
                m_tubeLoadManage.ListTubeLoading = listTubeUse;
                foreach (ITube tube in listTubeUse)
                {
                    if (tube.IsLoadData == false && tube.IsHaveFile == true && tube.TubeSummaryInfo != null)
                    {
                        this.LoadTubeData(tube, true, NotifyLoadTubeStart);
                    }
                    else if (tube.IsLoadData == true)
                    {
                        tube.Notify((int)MSG_DEFINE.MSG_CTG_TUBE_LOAD_COMPLETE);
                    }
                }
                m_tubeLoadManage.ListTubeLoading = null;
                if(bHasTubeLoad)
                {
                    Notify((int)MSG_DEFINE.MSG_CTG_TUBE_LOAD_END);
                }
            }
        }

        /// <summary>
        /// tube加载接口
        /// </summary>
        /// <param name="tube">需要加载数据tube</param>
        /// <returns>是否成功</returns>
        public bool LoadTubeData(ITube tube)
        {
            // Sends the failure notification and takes the start-message setting from
            // NotifyLoadTubeStart.
            return LoadTubeData(tube, true, this.m_NotifyLoadTubeStart);
        }

        public bool LoadTubeData(ITube tube, bool sendLoadFailedMsg)
        {
            return LoadTubeData(tube, sendLoadFailedMsg, this.m_NotifyLoadTubeStart);
        }

        /// <summary>
        /// 加载一个TUBE
        /// </summary>
        /// <param name="tube"></param>
        /// <param name="sendLoadFailedMsg"></param>
        /// <param name="sendLoadStartMsg"></param>
        /// <returns></returns>
        private bool LoadTubeData(ITube tube, bool sendLoadFailedMsg, bool sendLoadStartMsg)
        {
            // Returns true only when this call leaves data loaded. A null tube, an already loaded
            // tube, a tube without a file (its message is set only if it has none), a missing
            // summary, a missing AllowLoadTubeCallback and a refusal from that callback all return
            // false.
            if (tube == null)
            {
                return false;
            }

            if (tube.IsLoadData)
            {
                return false;
            }
            if (tube.IsHaveFile == false)
            {
                if (tube.Message.Length < 1)
                {
                    tube.Message = string.Format(m_MessageOpenNotFound, tube.Name);
                }
                return false;
            }

            if (tube.TubeSummaryInfo != null)
            {
                if (AllowLoadTubeCallback != null)
                {
                    if (AllowLoadTubeCallback(tube) == false)
                    {
                        string msg = string.Format(m_MessageOverMaxEventCount, GetTubeShowName(tube));
                        // The Contains check keeps one entry per tube when many tubes are refused
                        // in the same run. The blank entry is added only together with a new
                        // message.
                        if (!m_listTubeSaveError.Contains(msg))
                        {
                            m_listTubeSaveError.Add(string.Empty);
                            m_listTubeSaveError.Add(msg);
                        }
                        if (sendLoadFailedMsg)
                        {
                            tube.Notify((int)MSG_DEFINE.MSG_CTG_TUBE_LOAD_ERROR);
                        }
                        return false;
                    }
                }
                else
                {
                    return false;
                }

                LoadTubeDataFromFile(tube, sendLoadFailedMsg, sendLoadStartMsg);

                return tube.IsLoadData;
            }
            return false;
        }

        /// <summary>
        /// Reads the file named in the summary. If data did not load, it reads the Backup copy and,
        /// on success, deletes the main file and moves the backup into its place. It then either
        /// registers the tube with the load manager and notifies, or turns the FCS error code into
        /// a message. TubeLoading marks the tube for the load manager during the read.
        /// </summary>
        private void LoadTubeDataFromFile(ITube tube, bool sendLoadFailedMsg, bool sendLoadStartMsg)
        {
            m_tubeLoadManage.TubeLoading = tube;

            //读取数据的错误代码
            int retCode = 0;
            // The summary name, not GetTubeFileName, is used so that a tube renamed since its last
            // save still finds its file.
            string fileName = tube.TubeSummaryInfo.FileName;
            string strFilePath = ComposeTubeFilePath(fileName);

            if (File.Exists(strFilePath))
            {
                try
                {
                    if (sendLoadStartMsg)
                    {
                        tube.Notify((int)MSG_DEFINE.MSG_CTG_TUBE_LOAD_TUBE);
                    }

                    // The file is unlocked before reading and locked again at the end of the
                    // method, whether or not the load succeeded.
                    UnlockTubeFile(tube);

                    // The return code is logged when it is not OK, but success is decided by
                    // tube.IsLoadData.
                    retCode = tube.LoadData(strFilePath);
                    if (retCode != (int)FCSErrorDefine.FCSError_OK)
                    {
                        if (m_log.IsFatalEnabled)
                        {
                            m_log.FatalFormat("LoadTube: Tube data{0}, read error:{1}",
                                tube.Name, ((FCSErrorDefine)retCode).ToString());
                        }
                    }
                }
                catch (Exception e)
                {
                    //file is damaged
                    if (m_log.IsFatalEnabled)
                    {
                        m_log.Fatal(e);
                    }
                    tube.Message = e.Message;
                }
            }

            // A backup exists when an earlier save moved the file aside and did not finish. This
            // fallback recovers that copy.
            if (!tube.IsLoadData)
            {
                string strBackupFilePath = ComposeTubeBackupFilePath(fileName);
                if (File.Exists(strBackupFilePath))
                {
                    try
                    {
                        retCode = tube.LoadData(strBackupFilePath);
                        if (retCode != (int)FCSErrorDefine.FCSError_OK)
                        {
                            if (m_log.IsFatalEnabled)
                            {
                                m_log.FatalFormat("LoadTube: Tube backup data{0}, read error: {1}",
                                    tube.Name, ((FCSErrorDefine)retCode).ToString());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        //file is damaged
                        if (m_log.IsFatalEnabled)
                        {
                            m_log.Fatal(e);
                        }
                        tube.Message = e.Message;
                    }

                    //备份文件读出来了
                    if (tube.IsLoadData)
                    {
                        // Promotion: after the main file is deleted, the backup is moved into the
                        // main path, so later loads and saves use the normal location.
                        if (File.Exists(strFilePath))
                        {
                            try
                            {
                                FileInfo fi = new FileInfo(strFilePath);
                                if (fi.IsReadOnly)
                                {
                                    fi.IsReadOnly = false;
                                }

                                fi.Delete();
                            }
                            catch (Exception e)
                            {
                                if (m_log.IsFatalEnabled)
                                {
                                    m_log.Fatal(e);
                                }
                                CMN_ExceptionMonitor.AddException(e);
                            }
                        }

                        if (File.Exists(strBackupFilePath))
                        {
                            try
                            {
                                File.Move(strBackupFilePath, strFilePath);
                            }
                            catch (Exception e)
                            {
                                if (m_log.IsFatalEnabled)
                                {
                                    m_log.Fatal(e);
                                }
                                CMN_ExceptionMonitor.AddException(e);
                            }
                        }
                    }
                }
            }

            // Cleared before the notifications below, so observers never see this tube still
            // marked as loading.
            m_tubeLoadManage.TubeLoading = null;
            if (tube.IsLoadData)
            {
                m_tubeLoadManage.LoadTube(tube);
                // Exactly one completion message is sent per successful load; which one depends on
                // NotifyLoadTubeForExportFCS.
                if(m_NotifyLoadTubeForExportFCS == false)
                {
					//TUBE--Loaded
					tube.Notify((int)MSG_DEFINE.MSG_CTG_TUBE_LOADED);

				}
                else
                {
					//all events tube--Loaded
					tube.Notify((int)MSG_DEFINE.MSG_CTG_TUBE_LOADALLEVENTS_END);

				}
                m_tubeFileManage.RecordTubeTimeStamp(tube);
            }
            else
            {
                string strErrorMessage = string.Empty;

                // Every code except out-of-memory also clears IsHaveFile, so later load attempts
                // stop early. Out-of-memory keeps the file usable for a retry.
                if (retCode == (int)FCSErrorDefine.FCSError_FileOpenError)
                {
                    strErrorMessage = string.Format(m_MessageOpenError, fileName);
                    tube.IsHaveFile = false;
                }
                else if (retCode == (int)FCSErrorDefine.FCSError_FileDataError)
                {
                    strErrorMessage = string.Format(m_MessageDataError, fileName);
                    tube.IsHaveFile = false;
                }
                else if (retCode == (int)FCSErrorDefine.FCSError_NoValidFile)
                {
                    strErrorMessage = string.Format(m_MessageNoValidFile, fileName);
                    tube.IsHaveFile = false;
                }
                else if (retCode == (int)FCSErrorDefine.FCSError_OutOfMemory)
                {
                    strErrorMessage = string.Format(m_MessageOpenOutOfMemory, fileName);
                }
                else if (retCode == (int)FCSErrorDefine.FCSError_FCSException)
                {
                    strErrorMessage = string.Format(m_MessageOpenFCSException, fileName);
                    tube.IsHaveFile = false;
                }
                else
                {
                    // Any other code clears IsHaveFile without adding a message.
                    tube.IsHaveFile = false;
                }

                if (strErrorMessage.Length > 0)
                {
                    m_listTubeSaveError.Add(strErrorMessage);
                    tube.Message = strErrorMessage;
                }
                if (sendLoadFailedMsg == true)
                {
                    tube.Notify((int)MSG_DEFINE.MSG_CTG_TUBE_LOAD_ERROR);
                }
            }

            // Relocks the main file when one exists, even after a failed load.
            if (File.Exists(strFilePath))
            {
                LockTubeFile(tube, strFilePath);
            }
        }

        /// <summary>
        /// 载入tube的文本数据
        /// </summary>
        /// <param name="tube"></param>
        /// <returns></returns>
        private bool LoadTubeText(ITube tube)
        {
            // Reads only the text part and does not consult AllowLoadTubeCallback. A tube without
            // a file gets the summary UID copied into TubeInfo. Successful paths go into
            // ListLoadTubeTextOKFile. The Backup copy is tried only when the summary name equals
            // the single-tube file name. On failure LOAD_ERROR is always sent, and the file is
            // locked only when the text loaded.
            if (tube == null)
            {
                return false;
            }

            if (tube.IsLoadText)
            {
                return false;
            }

            if (tube.IsHaveFile == false)
            {
                // TubeInfo carries the UID even though its text was never read.
                tube.TubeInfo.UID = tube.TubeSummaryInfo.UID;
                if (tube.Message.Length < 1)
                {
                    tube.Message = string.Format(m_MessageOpenNotFound, tube.Name);
                }
                return false;
            }

            if (tube.TubeSummaryInfo != null)
            {
                //读取数据的错误代码
                int retCode = 0;
                string strSummaryFileName = tube.TubeSummaryInfo.FileName;
                string strFilePath = ComposeTubeFilePath(strSummaryFileName);
                if (File.Exists(strFilePath))
                {
                    try
                    {


                        UnlockTubeFile(tube);

                        retCode = tube.LoadText(strFilePath);
                        if (retCode != (int)FCSErrorDefine.FCSError_OK)
                        {
                            if (m_log.IsFatalEnabled)
                            {
                                m_log.FatalFormat("LoadTube: Tube data{0}, read error:{1}",
                                    tube.Name, ((FCSErrorDefine)retCode).ToString());
                            }
                        }
                        //记录成功载入文本的文件
                        if (tube.IsLoadText && !m_listLoadTubeTextOKFile.Contains(strFilePath))
                        {
                            // Stored in lower case, so later comparisons against this list must
                            // lower-case their own path too.
                            m_listLoadTubeTextOKFile.Add(strFilePath.ToLower());
                        }
                    }
                    catch (Exception e)
                    {
                        //file is damaged
                        if (m_log.IsFatalEnabled)
                        {
                            m_log.Fatal(e);
                        }
                        tube.Message = e.Message;
                    }
                }

                if (!tube.IsLoadText)
                {
                    //文件名与管道文件名一致时才读备份文件
                    bool bOriginalFile = string.Equals(strSummaryFileName, tube.GetTubeFileName(false), StringComparison.OrdinalIgnoreCase);

                    // bOriginalFile uses single-tube naming (false) whatever the panel mode, so in
                    // panel mode a backup is read only when the two namings give the same name.
                    string strBackupFilePath = ComposeTubeBackupFilePath(strSummaryFileName);
                    if (File.Exists(strBackupFilePath))
                    {
                        if (bOriginalFile)
                        {
                            try
                            {
                                retCode = tube.LoadText(strBackupFilePath);
                                if (retCode != (int)FCSErrorDefine.FCSError_OK)
                                {
                                    if (m_log.IsFatalEnabled)
                                    {
                                        m_log.FatalFormat("LoadTube: Tube backup data{0}, read error: {1}",
                                            tube.Name, ((FCSErrorDefine)retCode).ToString());
                                    }
                                }
                                if (tube.IsLoadText && !m_listLoadTubeTextOKFile.Contains(strFilePath))
                                {
                                    m_listLoadTubeTextOKFile.Add(strFilePath.ToLower());
                                }
                            }
                            catch (Exception e)
                            {
                                //file is damaged
                                if (m_log.IsFatalEnabled)
                                {
                                    m_log.Fatal(e);
                                }
                                tube.Message = e.Message;
                            }

                            //备份文件读出来了
                            if (tube.IsLoadText)
                            {
                                // Same promotion as in LoadTubeDataFromFile: the main file is
                                // deleted, then the backup is moved into its place.
                                if (File.Exists(strFilePath))
                                {
                                    try
                                    {
                                        FileInfo fi = new FileInfo(strFilePath);
                                        if (fi.IsReadOnly)
                                        {
                                            fi.IsReadOnly = false;
                                        }

                                        fi.Delete();
                                    }
                                    catch (Exception e)
                                    {
                                        if (m_log.IsFatalEnabled)
                                        {
                                            m_log.Fatal(e);
                                            tube.Message = e.Message;
                                        }
                                    }
                                }

                                if (File.Exists(strBackupFilePath))
                                {
                                    try
                                    {
                                        File.Move(strBackupFilePath, strFilePath);
                                    }
                                    catch (Exception e)
                                    {
                                        if (m_log.IsFatalEnabled)
                                        {
                                            m_log.Fatal(e);
                                            tube.Message = e.Message;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The time stamp is recorded after the text load, so IsNeedSave can later compare
                // against it.
                if (tube.IsLoadText)
                {
                    m_tubeFileManage.RecordTubeTimeStamp(tube);
                }
                else
                {
                    // As at the early no-file exit, TubeInfo receives the summary UID so the
                    // unreadable tube still has an identity.
                    tube.TubeInfo.UID = tube.TubeSummaryInfo.UID;

                    string strErrorMessage = string.Empty;

                    if (retCode == (int)FCSErrorDefine.FCSError_FileOpenError)
                    {
                        strErrorMessage = string.Format(m_MessageOpenError, strSummaryFileName);
                        tube.IsHaveFile = false;
                    }
                    else if (retCode == (int)FCSErrorDefine.FCSError_FileDataError)
                    {
                        strErrorMessage = string.Format(m_MessageDataError, strSummaryFileName);
                        tube.IsHaveFile = false;
                    }
                    else if (retCode == (int)FCSErrorDefine.FCSError_NoValidFile)
                    {
                        strErrorMessage = string.Format(m_MessageNoValidFile, strSummaryFileName);
                        tube.IsHaveFile = false;
                    }
                    else if (retCode == (int)FCSErrorDefine.FCSError_OutOfMemory)
                    {
                        strErrorMessage = string.Format(m_MessageOpenOutOfMemory, strSummaryFileName);
                    }
                    else if (retCode == (int)FCSErrorDefine.FCSError_FCSException)
                    {
                        strErrorMessage = string.Format(m_MessageOpenFCSException, strSummaryFileName);
                        tube.IsHaveFile = false;
                    }
                    else
                    {
                        tube.IsHaveFile = false;
                    }

                    if (strErrorMessage.Length > 0)
                    {
                        m_listTubeSaveError.Add(strErrorMessage);
                        tube.Message = strErrorMessage;
                    }
                    tube.Notify((int)MSG_DEFINE.MSG_CTG_TUBE_LOAD_ERROR);

                }

                // Unlike the data load, the file is locked only on success.
                if (File.Exists(strFilePath) && tube.IsLoadText)
                {

                    LockTubeFile(tube, strFilePath);
                }

                return tube.IsLoadText;
            }
            return false;
        }

        /// <summary>
        /// tube释放接口
        /// </summary>
        /// <param name="tube">需要释放的tube</param>
        /// <returns>是否释放</returns>
        public bool UnloadTubeData(ITube tube)
        {
            // Tubes with IsEmptyEvent true stay loaded and the method returns false. Otherwise the
            // data is freed, the tube is removed from the load manager and UNLOAD is sent.
            if (tube.IsLoadData == true && tube.IsEmptyEvent == false)
            {
                tube.UnloadData();
                m_tubeLoadManage.UnloadTube(tube);
                tube.Notify((int)MSG_DEFINE.MSG_CTG_TUBE_UNLOAD);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 保存单独的一个TUBE，由子函数SaveSingleTube()实现
        /// </summary>
        /// <param name="tube"></param>
        /// <returns></returns>
		public bool SaveTube(ITube tube)
        {
				// CheckSavePath creates missing folders but returns false when the save folder was
				// missing; then nothing is written and false is returned.
				if (CheckSavePath() == false)
				{
					return false;
				}

				return SaveSingleTube(tube);
		}

		/// <summary>
		/// 保存某一个TUBE,此函数在SaveTube中被调用
		/// </summary>
		/// <param name="tube"></param>
		/// <returns></returns>
		private bool SaveSingleTube(ITube tube)
        {
            // Always a full save: unlock, move the existing file into Backup, write, delete the
            // backup, lock and record the time stamp. On any exception the backup is moved back
            // and one classified message is added to the shared list.
            string fileName = tube.GetTubeFileName(m_isPanelMode);
            string strSaveFile = m_TubeSavePath + "\\" + fileName;
            string strBackupFile = TubeBackupPath + "\\" + fileName;

            bool bSuccess = false;
            try
            {
                UnlockTubeFile(tube);

                BackupTubeFile(tube);

                tube.Save(strSaveFile);
                tube.IsSaved = true;
                tube.IsTextChanged = false;

                DeleteBackupTubeFile(fileName, strBackupFile);
                LockTubeFile(tube, strSaveFile);
                bSuccess = true;

                m_tubeFileManage.RecordTubeTimeStamp(tube);
            }
            catch (Exception e)
            {
                // Restores the file that BackupTubeFile moved into Backup before the failed write.
                RecoverBackupTubeFile(strSaveFile, strBackupFile, fileName);

                // common part
                string strMessage = string.Empty;
                System.IO.PathTooLongException pe = e as System.IO.PathTooLongException;
                System.OutOfMemoryException ome = e as System.OutOfMemoryException;
                System.IO.DirectoryNotFoundException de = e as System.IO.DirectoryNotFoundException;
                System.IO.IOException ioe = e as System.IO.IOException;
                if (ome != null)
                {
                    strMessage = string.Format(m_MessageSaveOutOfMemory, fileName);
                }
                else if (pe != null)
                {
                    strMessage = string.Format(m_MessageSavePathTooLong, fileName);
                }
                else if (de != null)
                {
                    strMessage = string.Format(m_MessageSaveFileNotFound, tube.Name);
                }
                else if (ioe != null)
                {
                    strMessage = string.Format(m_MessageSaveNoDiskSpace, fileName);
                }
                else
                {
                    strMessage = string.Format(m_MessageSaveFailed, fileName);
                }

                lock (m_listTubeSaveError)
                {
                    m_listTubeSaveError.Add(strMessage);
                }

                if (m_log.IsFatalEnabled)
                {
                    m_log.Fatal(e);
                }
                bSuccess = false;
            }
            return bSuccess;
        }

        /// <summary>
        /// 文件名改变过的tube文件重命名为UID文件名
        /// </summary>
        /// <returns></returns>
        public List<ITube> RenameToTubeUIDFile()
        {
            // First half of a two-step rename. Each tube whose data file name differs from its
            // current naming has its stored file moved to a UID-based name. The returned list is
            // what RenameToTubeFile expects. Because RenameFile overwrites an existing target,
            // swapping names A and B in one step would delete one of the files; going through UID
            // names avoids that.
            List<ITube> listTubeChangeName = new List<ITube>();
            List<ITube> listTubeUse = this.CopyDataList();
            foreach (ITube tube in listTubeUse)
            {
                if (tube.IsHaveFile == true)
                {
                    if (tube.IsDataFileChanged(m_isPanelMode))
                    {
                        string strNewFile = m_TubeSavePath + "\\" + tube.GetUIDFileName();
                        string strOldFileUID = m_TubeSavePath + "\\" + tube.GetTubeSummaryFileName();
                        RenameFile(strOldFileUID, strNewFile);
                        listTubeChangeName.Add(tube);
                    }
                }
            }

            return listTubeChangeName;
        }
        /// <summary>
        /// Second half: moves each file from its UID-based name to the name from current naming,
        /// which now collides with nothing.
        /// </summary>
        public void RenameToTubeFile(List<ITube> listTubeChangeName)
        {
            foreach (ITube tube in listTubeChangeName)
            {
                string strNewFile = m_TubeSavePath + "\\" + tube.GetTubeFileName(m_isPanelMode);
                string strOldFile = m_TubeSavePath + "\\" + tube.GetUIDFileName();
                RenameFile(strOldFile, strNewFile);
            }
        }

        /// <summary>
        /// 保存所有需要保存的tube
        /// </summary>
        /// <returns></returns>
        public bool SaveTubes()
        {
            // Same missing-folder rule as SaveTube, then one synchronous save per tube that
            // IsNeedSave approves, over a copy of the list.
            if (CheckSavePath() == false)
            {
                return false;
            }

            List<ITube> listNeedSaveTube = new List<ITube>();
            List<ITube> listTubeUse = CopyDataList();
            foreach (ITube tube in listTubeUse)
            {
                if (IsNeedSave(tube))
                {
                    listNeedSaveTube.Add(tube);
                }
            }

            return SaveNeedTubes(listNeedSaveTube);
        }

        /// <summary>
        /// 逐个调用SaveSingleTube保存
        /// </summary>
        /// <param name="listNeedSaveTube"></param>
        /// <returns></returns>
        private bool SaveNeedTubes(List<ITube> listNeedSaveTube)
        {
            // Continues after failures and returns false if any tube failed. The compound &=
            // always calls SaveSingleTube, so no tube is skipped after a failure.
            bool ret = true;
            for (int i = 0, size = listNeedSaveTube.Count; i < size; i++)
            {
                ITube tube = listNeedSaveTube[i];
                ret &= SaveSingleTube(tube);
            }
            return ret;
        }

        /// <summary>
        /// Does nothing when the source is missing. Otherwise it clears read-only on both files,
        /// deletes any existing target and moves the file. Exceptions go to the caller.
        /// </summary>
        private void RenameFile(string oldName, string newName)
        {
            if (File.Exists(oldName))
            {
                FileInfo fi = new FileInfo(oldName);
                if (fi.IsReadOnly)
                {
                    fi.IsReadOnly = false;
                }

                if (File.Exists(newName))
                {
                    FileInfo fi2 = new FileInfo(newName);
                    if (fi2.IsReadOnly)
                    {
                        fi2.IsReadOnly = false;
                    }
                    fi2.Delete();
                }
                File.Move(oldName, newName);
            }
        }

        /// <summary>
        /// Quiet cleanup: if the FileInfo delete fails, a plain File.Delete is tried once, and its
        /// failure is only logged.
        /// </summary>
        private static void DeleteBackupTubeFile(string strTubeFileName, string strBackupFile)
        {
            if (strBackupFile != string.Empty)
            {
                if (File.Exists(strBackupFile))
                {
                    try
                    {
                        FileInfo fileInfo = new FileInfo(strBackupFile);
                        if (fileInfo.IsReadOnly)
                        {
                            fileInfo.IsReadOnly = false;
                        }
                        fileInfo.Delete();

                    }
                    catch (Exception e)
                    {
                        if (m_log.IsFatalEnabled)
                        {
                            m_log.Fatal(e);
                        }
                        TryDeleteFile(strBackupFile);
                    }
                }
            }
        }

        private static void TryDeleteFile(string filePath)
        {
            try
            {
                File.Delete(filePath);
            }
            catch (Exception e)
            {
                if (m_log.IsFatalEnabled)
                {
                    m_log.Fatal(e);
                }
            }
        }

        /// <summary>
        /// 把现有的tube文件移到备份文件夹，返回备份文件路径
        /// </summary>
        /// <param name="tube"></param>
        /// <returns></returns>
        private string BackupTubeFile(ITube tube)
        {
            // Moves the file stored under the summary name into Backup under the new file name,
            // replacing an older backup. With summary "Tube1.fcs" and new name "Tube2.fcs",
            // save\Tube1.fcs becomes save\Backup\Tube2.fcs, which RecoverBackupTubeFile can later
            // move to save\Tube2.fcs. With no summary name, any file at the new name is deleted
            // instead.
            string fileName = tube.GetTubeFileName(m_isPanelMode);
            string summaryFileName = tube.GetTubeSummaryFileName();
            string strSaveFile = m_TubeSavePath + "\\" + fileName;
            string strBackupFile = TubeBackupPath + "\\" + fileName;
            string strSaveUIDFile = m_TubeSavePath + "\\" + summaryFileName;

            if (summaryFileName != string.Empty)
            {
                try
                {
                    if (File.Exists(strSaveUIDFile))
                    {
                        DeleteFile(strBackupFile);
                        File.Move(strSaveUIDFile, strBackupFile);
                    }
                }
                catch (Exception e)
                {
                    if (m_log.IsFatalEnabled)
                    {
                        m_log.Fatal(e);
                        return string.Empty;
                    }
                   CMN_ExceptionMonitor.AddException(e);
                }
            }
            else
            {
                DeleteFile(strSaveFile);
            }


            return strBackupFile;
        }

        /// <summary>
        /// Clears read-only first because FileInfo.Delete fails on read-only files. A missing file
        /// is ignored.
        /// </summary>
        private static void DeleteFile(string strTubeFilePath)
        {
            if (File.Exists(strTubeFilePath))
            {
                FileInfo fileInfo = new FileInfo(strTubeFilePath);
                if (fileInfo.IsReadOnly)
                {
                    fileInfo.IsReadOnly = false;
                }
                fileInfo.Delete();
            }
        }

        /// <summary>
        /// 接口:开始写存盘文本
        /// </summary>
        public void BeginSaveTubeText()
        {
            // Call before a series of text saves. EndSaveTubeText reports what gathered in
            // between.
            ListTubeSaveError.Clear();
        }

        /// <summary>
        /// The handler gets a copy, then the list is cleared, so each reported failure appears only
        /// once.
        /// </summary>
        public void EndSaveTubeText()
        {
            if (ListTubeSaveError.Count > 0)
            {
                SaveTubeTextFailed();
                ListTubeSaveError.Clear();
            }
        }

        /// <summary>
        /// 改变Tube名字时调用，仅存文本
        /// </summary>
        /// <param name="tube"></param>
        /// <returns></returns>
        public bool SaveTubeNameChangedToFile(ITube tube)
        {
            // Rewrites the text of the file under its old (summary) name, then moves it to the new
            // name, deleting a different file already there. When the tube cannot save text yet,
            // or the old file does not exist, nothing is written and true is returned. Failures
            // become one classified message in the shared list.
            bool bSuccess = false;
            string fileName = tube.GetTubeFileName(m_isPanelMode);
            string summaryFileName = tube.GetTubeSummaryFileName();
            string strSaveFile = m_TubeSavePath + "\\" + fileName;
            string strSaveUIDFile = m_TubeSavePath + "\\" + summaryFileName;

            //写磁盘之前务必先解除文件锁定
            UnlockTubeFile(tube);
            try
            {
                //有可能Tube的修改发生在初始化之前
                if (tube.IsCanSaveText && File.Exists(strSaveUIDFile))
                {
                    //写入同名的文件
                    if (string.Equals(strSaveUIDFile, strSaveFile, StringComparison.OrdinalIgnoreCase))
                    {
                        // For a same-name save the attributes are reset to Normal, so a read-only
                        // flag does not block the write.
                        File.SetAttributes(strSaveUIDFile, FileAttributes.Normal);
                    }

                    tube.SaveText(strSaveUIDFile);

                    // Removes a different file that already holds the new name, because File.Move
                    // does not overwrite.
                    if (File.Exists(strSaveFile) && !string.Equals(strSaveFile, strSaveUIDFile, StringComparison.OrdinalIgnoreCase))
                    {
                        FileInfo fileInfo = new FileInfo(strSaveFile);
                        if (fileInfo.IsReadOnly)
                        {
                            fileInfo.IsReadOnly = false;
                        }
                        fileInfo.Delete();
                    }
                    File.Move(strSaveUIDFile, strSaveFile);
                    tube.IsTextChanged = false;
                    m_tubeFileManage.RecordTubeTimeStamp(tube);
                }
                // Reached both after writing and when the write was skipped.
                bSuccess = true;
            }
            catch (Exception e)
            {
                string strMessage = string.Empty;
                System.IO.PathTooLongException pe = e as System.IO.PathTooLongException;
                System.OutOfMemoryException ome = e as System.OutOfMemoryException;
                System.IO.DirectoryNotFoundException de = e as System.IO.DirectoryNotFoundException;
                System.IO.IOException ioe = e as System.IO.IOException;
                if (ome != null)
                {
                    strMessage = string.Format(m_MessageSaveOutOfMemory, fileName);
                }
                else if (pe != null)
                {
                    strMessage = string.Format(m_MessageSavePathTooLong, fileName);
                }
                else if (de != null)
                {
                    strMessage = string.Format(m_MessageSaveFileNotFound, tube.Name);
                }
                else if (ioe != null)
                {
                    strMessage = string.Format(m_MessageSaveNoDiskSpace, fileName);
                }
                else
                {
                    strMessage = string.Format(m_MessageSaveFailed, fileName);
                }
                lock (m_listTubeSaveError)
                {
                    m_listTubeSaveError.Add(strMessage);
                }

                if (m_log.IsFatalEnabled)
                {
                    m_log.Fatal(e);
                }
                bSuccess = false;
            }

            // Relocks under the summary path when a file is still there after the attempt, else
            // under the new name the file was moved to.
            if (File.Exists(strSaveUIDFile))
            {
                LockTubeFile(tube, strSaveUIDFile);
            }
            else if (File.Exists(strSaveFile))
            {
                LockTubeFile(tube, strSaveFile);
            }

            return bSuccess;
        }

        /// <summary>
        /// 标记tube，下次会存盘
        /// </summary>
        /// <param name="tube"></param>

        public void SetTubeTextChangedFlag(ITube tube)
        {
            // IsNeedSave returns true for a tube with a file and changed text, so the next
            // Serialize or SaveTubes writes it.
            tube.IsTextChanged = true;
        }

        /// <summary>
        /// tube文件保存路径
        /// </summary>
        public string TubeSavePath
        {
            get { return m_TubeSavePath; }
            // A non-empty value makes sure the folder and its hidden Backup subfolder exist.
            // Because the field is static, every instance moves with it.
            set
            {
                m_TubeSavePath = value;
                if (m_TubeSavePath.Length > 0)
                {
                    this.CheckSavePath();
                }
            }
        }

        /// <summary>
        /// Returns true only when the save folder already existed. Creation errors are logged and
        /// not thrown.
        /// </summary>
        private bool CheckSavePath()
        {
            bool bRet = true;
            if (!Directory.Exists(m_TubeSavePath))//如果该路径不存在
            {
                bRet = false;
                try
                {
                    Directory.CreateDirectory(m_TubeSavePath);//创建一个
                }
                catch (Exception e)
                {
                    if (m_log.IsFatalEnabled)
                    {
                        m_log.Fatal(e);
                    }
                    CMN_ExceptionMonitor.AddException(e);
                }
            }

            //Backup folder保持存在
            if (!Directory.Exists(TubeBackupPath))
            {
                // The Backup folder is created hidden whenever it is missing, even when the save
                // folder already existed.
                try
                {
                    DirectoryInfo di = Directory.CreateDirectory(TubeBackupPath);
                    di.Attributes = FileAttributes.Hidden;
                }
                catch (Exception e)
                {
                    if (m_log.IsFatalEnabled)
                    {
                        m_log.Fatal(e);
                    }
                    CMN_ExceptionMonitor.AddException(e);
                }
            }
            return bRet;
        }

        /// <summary>
        /// 获取TUBE备份路径
        /// </summary>
        public string TubeBackupPath
        {
            get
            {
                // Derived each time from the current save path, so it follows every change of
                // TubeSavePath.
                return m_TubeSavePath + "\\Backup";
            }
        }

        public bool IsMultiTubeMode
        {
            get { return m_bMultiTubeMode; }
            set { m_bMultiTubeMode = value; }
        }

        /// <summary>
        /// 生成一个新的tube name，m_TubeID控制tube的编号
        /// </summary>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public string GenerateNewTubeName(uint groupID = 0)
        {

            // Upper-cased names of the given group only, so a name used in another group can be
            // generated again.
            int count = DataCount;
            //定义字符串链表
            List<string> listTubeUserCreated = new List<string>();
            int i;
            for (i = 0; i < count; i++)
            {
                //同一组的tube名字加入已经存在的tube链表
                if (GetDatabyIndex(i).GroupID == groupID)
                {
                    //必须是大写
                    listTubeUserCreated.Add(GetDatabyIndex(i).Name.ToUpperInvariant());
                }
            }

            string strExistTubeName = string.Empty;
            //如果有当前tube，那么以当前tube名字为格式，否则使用默认格式
            if (Current != null)
            {
                // Pattern and starting number come from the current tube's name. With current
                // "Tube7" and "Tube8" already in the group, the prefix is "Tube" and the counter
                // 8; "Tube8" is taken, so "Tube9" is returned.
                strExistTubeName = Current.Name;
                TubeNameFormat = strExistTubeName;
            }
            else
            {
                // The resource default passes through the same setter, but the counter is forced
                // back to 1 afterwards, even if the default ends in digits.
                TubeNameFormat = Properties.Resources.STRING_TUBENAME_FORMATE;
                m_TubeID = 1;
            }

            // Starts from 1 when the counter has reached Int64.MaxValue.
            long ID = 1;
            if (m_TubeID < MAXVALUE)
            {
                ID = m_TubeID;
            }

            string newTubeName = string.Empty;
            while (true)
            {
                // The prefix is empty only when the pattern name was all digits. "12" gives prefix
                // "" and counter 13, so the candidate is "13".
                if (m_TubeNameFormat.Length > 0)
                {
                    newTubeName = m_TubeNameFormat + ID.ToString();
                }
                else if (strExistTubeName.Length > ID.ToString().Length)
                {
                    // Keeps leading zeros of an all-digit pattern: "0012" gives counter 13, and
                    // "00" plus "13" makes "0013".
                    newTubeName = strExistTubeName.Substring(0, strExistTubeName.Length - ID.ToString().Length) + ID.ToString();
                }
                else
                {
                    newTubeName = ID.ToString();
                }

                // The counter moves on before the candidate is tested, and wraps to 1 at the
                // maximum.
                if (ID < MAXVALUE)
                {
                    ID = ID + 1;
                }
                else
                {
                    ID = 1;
                }

                //检查新名字是否已经存在，如果否，跳出循环，如果是，那么继续搜索。
                if ((!listTubeUserCreated.Contains(newTubeName.ToUpperInvariant())) && (RegexTubeName.IsMatch(newTubeName.ToUpperInvariant()) == false))
                {
                    // The first candidate that is unused in the group and does not match
                    // RegexTubeName ends the loop.
                    break;
                }
            }

            return newTubeName;

        }

        /// <summary>
        /// 生成一个新的tube name(导入FCS文件时使用)
        /// </summary>
        /// <param name="strTubeName"></param>
        /// <returns></returns>
        public string GenerateNewFCSTubeName(string strTubeName)
        {
            // Checks names in every group. The file's base name is returned as is when it is free
            // and valid. Otherwise the resource format is filled with the base name and a counter
            // 1, 2, 3, and so on until one candidate is free and valid.
            int count = this.DataCount;
            List<string> listTubeUserCreated = new List<string>();
            int i;
            for (i = 0; i < count; i++)
            {
                listTubeUserCreated.Add(GetDatabyIndex(i).Name.ToUpperInvariant());
            }

            string newTubeName = strTubeName;
            // A double counter; ToString gives plain "1", "2" for these whole values.
            double ID = 1;
            while (true)
            {
                if (!listTubeUserCreated.Contains(strTubeName.ToUpperInvariant()) && RegexTubeName.IsMatch(strTubeName.ToUpperInvariant()) == false)
                {
                    break;
                }
                else
                {
                    newTubeName = string.Format(EldaTec.Properties.Resources.STRING_FCSTUBENAME_FORMATE,
                    strTubeName, ID.ToString());
                    ID = ID + 1;
                    if ((!listTubeUserCreated.Contains(newTubeName.ToUpperInvariant())) && RegexTubeName.IsMatch(newTubeName.ToUpperInvariant()) == false)
                    {
                        break;
                    }

                }
            }
            return newTubeName;
        }

        /// <summary>
        ///  根据当前管道的名称（可能更改了名称）生成管道名称
        ///  自动编号功能
        /// </summary>
        /// <param name="currentTubeName"></param>
        /// <param name="listNotModifyTubes"></param>
        /// <returns></returns>
        string GenerateNewTubeNameByAutoNumbering(string currentTubeName, List<string> listNotModifyTubes)
        {
            // Continues the numbering of currentTubeName, keeping the width of its number. "A009"
            // gives id 9 and width 3; if "A010" is already used, "A011" is returned. "Tube" has no
            // number, so it starts at id 0, width 1, and gives "Tube1". An empty name uses the
            // resource default as prefix.
            string v_name = string.Empty;

            // Width for zero padding; it stays 1 unless a number is parsed.
            int numberWidth = 1;

            //初始化v_id
            long v_id = 0;

            //判断管道名称是否非空
            if (string.IsNullOrEmpty(currentTubeName))
            {
                // The default prefix from resources is used when the name is null or empty.
                v_name = EldaTec.Properties.Resources.STRING_TUBENAME_FORMATE;
            }
            else
            {
                int tubenameFormatEndLocation = 0;
                int i = 0;
                //遍历从后往前的第一个非数字字符,tubenameFormatEndLocation为该字符的索引+1
                for (i = currentTubeName.Length - 1; i >= 0; i--)
                {
                    if (char.IsNumber(currentTubeName, i) == false)
                    {
                        tubenameFormatEndLocation = i + 1;
                        break;
                    }
                }
                // Same split as SetTubeNameFormat: prefix up to the last non-digit, digits after
                // it.
                v_name = currentTubeName.Substring(0, tubenameFormatEndLocation);//取名称的非数字部分
                string v_idStr = currentTubeName.Substring(tubenameFormatEndLocation);//取出末尾的数字部分

                // TryParse fails on empty or over-long digit strings, such as more than 19 digits.
                // Then id stays 0 and width 1 while the prefix still excludes those digits, so "T"
                // followed by 20 digits yields "T1".
                try
                {
                    long v_longID = 0;

                    //不是数字的字符串不能转化为long型
                    if (long.TryParse(v_idStr, out v_longID))
                    {
                        v_id = v_longID;
                        numberWidth = v_idStr.Length;
                    }

                }
                catch (Exception)
                {
                }


            }

            string v_tubeNewName = string.Empty;//新的管道名称

            while (true)
            {
                v_id++;
                // The modulo keeps the counter below Int64.MaxValue.
                v_id = v_id % MAXVALUE;
                // The numeric part is padded with zeros on the left to the width of the original
                // number.
                v_tubeNewName = v_name + v_id.ToString().PadLeft(numberWidth, '0');//高位补0
                if ((true != listNotModifyTubes.Contains(v_tubeNewName, StringComparer.OrdinalIgnoreCase)) &&
                    (RegexTubeName.IsMatch(v_tubeNewName.ToUpperInvariant()) == false))//名称不重复且合法
                {
                    break;
                }
            }

            return v_tubeNewName;
        }
		/// <summary>
		/// 把所有tube的观察者改为指定的tubeManage
		/// </summary>
		/// <param name="attachTubeManage"></param>
		public void SetTubesObserver(ITubeManage attachTubeManage)

        {
            // Goes over a copy, so changing observers cannot disturb the enumeration of the list.
            foreach (ITube aTube in this.CopyDataList())
            {
                aTube.Detach(this);
                aTube.Attach(attachTubeManage);
            }
        }

        /// <summary>
        /// 与源tubeManage同步tube列表
        /// </summary>
        /// <param name="tubeManageSrc"></param>
        /// <param name="bCalcData"></param>
        public bool TubeSynchronization(ITubeManage tubeManageSrc, bool bCalcData = true)
        {
            // Compares both lists position by position, by reference. When they match, it sends
            // SYNCHRONIZATION_FALSE and returns false. Otherwise this list is replaced by the
            // source's tube objects, which both managers then share, a Current that left the list
            // is cleared, the naming pattern is copied, and true is returned.
            bool ret = true;
            int nSrcCount = tubeManageSrc.DataCount;
            if (nSrcCount == this.DataCount)
            {
                for (int i = 0; i < nSrcCount; i++)
                {
                    ITube aTube = GetDatabyIndex(i);
                    ITube bTube = tubeManageSrc.GetDatabyIndex(i);
                    if (aTube != bTube)
                    {
                        ret = false;
                        break;
                    }
                }
            }
            else
            {
                ret = false;
            }

            if (!ret)
            {
                Clear();
                AddList(tubeManageSrc.CopyDataList());

                if (m_Current != null)
                {
                    if (!Contains(m_Current))
                    {
                        m_Current = null;
                    }
                }

                // Passing the source's pattern through the setter parses it again, so a prefix
                // without trailing digits sets the next number back to 1.
                TubeNameFormat = tubeManageSrc.TubeNameFormat;

                // DELETEALL when observers must recalculate, SYNCHRONIZATION when only the list
                // changed.
                if (bCalcData)
                {
                    Notify((int)MSG_DEFINE.MSG_CTG_TUBE_DATA_DELETEALL);
                }
                else
                {
                    Notify((int)MSG_DEFINE.MSG_CTG_TUBE_TUBEMANAGE_SYNCHRONIZATION);
                }

                return true;
            }
            else
            {
                //已经同步，无需修改
                Notify((int)MSG_DEFINE.MSG_CTG_TUBE_TUBEMANAGE_SYNCHRONIZATION_FALSE);
                return false;
            }
        }
        public void SetSelectTube(List<ITube> listTube)
        {
            // Selection follows membership in listTube exactly. The current tube is then forced to
            // selected, and the first tube becomes current when none was set.
            List<ITube> listTubeUse = CopyDataList();

            foreach (ITube tube in listTubeUse)
            {
                if (listTube.Contains(tube))
                {
                    tube.IsSelected = true;
                }
                else
                {
                    tube.IsSelected = false;
                }
            }
            if (m_Current == null && DataCount > 0)
            {
                m_Current = GetDatabyIndex(0);
            }
            if (m_Current != null)
            {
                m_Current.IsSelected = true;
            }
            Notify((int)MSG_DEFINE.MSG_CTG_TUBE_ISSELECTED);
        }

        /// <summary>
        /// Drops every record in the file manager. In the multithreaded save, tubes without a
        /// record get full saves instead of text-only saves.
        /// </summary>
        public void SetSaveAsFlag()
        {
            //用另存为的方式存盘，清除已存盘的标记
            m_tubeFileManage.Clear();
        }


        /// <summary>
        /// 设置荧光通道名称
        /// </summary>
        /// <param name="dicFluorescent"> 荧光通道与荧光名称的对应词典</param>
        /// <param name="bApplySameType">是否应用全部同类型管道</param>
        public void SetFluorescentChannelName(Dictionary<EnumChannelDefine, string> dicFluorescent, bool bApplySameType)
        {
            // Without apply-all, only the current tube changes, so Current must be set. With
            // apply-all, every tube in the list changes and is marked for saving.
            if (bApplySameType == false)
            {
                ITube tube = base.Current;
                tube.SetFluorescentChannel(dicFluorescent);
                SetTubeTextChangedFlag(tube);
            }
            else
            {
                for (int i = 0; i < DataCount; i++)
                {
                    ITube tube = GetDatabyIndex(i);
                    tube.SetFluorescentChannel(dicFluorescent);
                    SetTubeTextChangedFlag(tube);
                }
            }
        }

        /// <summary>
        /// Apply-all changes only tubes with IsEmptyEvent true and skips FCS-imported tubes other
        /// than the current one. Current is assigned again at the end through the property.
        /// </summary>
        public void SetFluorescentChannel(Dictionary<EnumChannelDefine, List<object>> dicFluorescent, bool bApplySameType)
        {
            if (bApplySameType == false)
            {
                ITube tube = base.Current;
                tube.SetFluorescentChannel(dicFluorescent);
                SetTubeTextChangedFlag(tube);
            }
            else
            {
                ITube tube;
                ITube tubeCurrent = base.Current;
                for (int i = 0; i < DataCount; i++)
                {
                    tube = GetDatabyIndex(i);
                    if (tube != tubeCurrent && tube.IsFCSImport)
                    {
                        continue;
                    }
                    if (tube.IsEmptyEvent)
                    {
                        tube.SetFluorescentChannel(dicFluorescent);
                        SetTubeTextChangedFlag(tube);
                    }
                }
                // Restores the tube that was current before the loop.
                base.Current = tubeCurrent;
            }
        }

        /// <summary>
        /// Apply-all changes every tube. UnloadUsedTube stays true during the loop and false after
        /// it, and Current is restored as in SetFluorescentChannel.
        /// </summary>
        public void SetChannelLabel(Dictionary<EnumChannelDefine, List<object>> dicFluorescent, bool bApplySameType)
        {
            if (bApplySameType == false)
            {
                ITube tube = base.Current;
                tube.SetChannelLabel(dicFluorescent);
                SetTubeTextChangedFlag(tube);
            }
            else
            {
                //遍历所有管道时释放使用过的管道，并保留当前管道
                UnloadUsedTube = true;
                ITube tubeCurrent = base.Current;
                for (int i = 0; i < DataCount; i++)
                {
                    ITube tube = GetDatabyIndex(i);
                    tube.SetChannelLabel(dicFluorescent);
                    SetTubeTextChangedFlag(tube);
                }
                base.Current = tubeCurrent;
                UnloadUsedTube = false;
            }
        }
        /// <summary>
        /// Supplies the tubes the analysis is using. RecordNeedLoadedTubes and ReloadUsedTube
        /// combine it with the worksheet set tubes.
        /// </summary>
        public GetUsedTubesFun GetUsedTubes { get; set; }
        public GetUsedTubesWithCountFun GetUseTubesWithCount { get; set; }

        /// <summary>
        /// 获得工作列表中一个工作项关联的管道列表
        /// </summary>
        /// <returns></returns>
        public List<ITube> GetWorksheetItemSetTubes()
        {
            // Turns the worksheet item's object IDs into tubes. For SpecifyTubes each ID maps to
            // its own tube, and an ID that is not found adds a null entry. For AllPrepareTubes and
            // AllFollowTubes each ID maps to the tube before or after it, wrapping around the list
            // ends.
            List<ITube> ListTube = new List<ITube>();
            if (WorksheetItemSetTubes.Type == SetTubeType.SpecifyTubes)
            {
                //当前工作项指定关联的管道列表
                for (int i = 0; i < WorksheetItemSetTubes.SetTubeObjectID.Count; i++)
                {
                    ITube tube = FindByObjectID(WorksheetItemSetTubes.SetTubeObjectID[i]);
                    ListTube.Add(tube);
                }
            }
            else if (WorksheetItemSetTubes.Type == SetTubeType.AllPrepareTubes)
            {
                //当前工作项之前的管道列表
                if (WorksheetItemSetTubes.SetTubeObjectID != null && WorksheetItemSetTubes.SetTubeObjectID.Count > 0)
                {
                    foreach (UInt32 id in WorksheetItemSetTubes.SetTubeObjectID)
                    {
                        // The tube before the first tube is the last tube; see FindPreviousTube.
                        ITube tube = FindPreviousTube(id);
                        ListTube.Add(tube);
                    }
                }

            }
            else if (WorksheetItemSetTubes.Type == SetTubeType.AllFollowTubes)
            {
                //当前工作项之后的管道列表
                if (WorksheetItemSetTubes.SetTubeObjectID != null && WorksheetItemSetTubes.SetTubeObjectID.Count > 0)
                {
                    foreach (UInt32 id in WorksheetItemSetTubes.SetTubeObjectID)
                    {
                        ITube tube = FindNextTube(id);
                        ListTube.Add(tube);
                    }
                }
            }

            return ListTube;
        }

        /// <summary>
        /// 设置当前管道，不需要载入当前管道相关数据
        /// 用于在工作列表打开工作表时需要定位在特定管道位置，但是不需要知道管道数据
        /// </summary>
        /// <param name="tube"></param>
        /// <param name="parameter"></param>
        public void SetCurrentTubeWithoutLoad(ITube tube, object parameter = null)
        {
            // Only the field changes; no data is loaded. Observers get CURRENT_CHANGE, with the
            // parameter when one is given.
            m_Current = tube;
            if (parameter != null)
            {
                this.Notify((int)MSG_DEFINE.MSG_CTG_TUBE_CURRENT_CHANGE, parameter);
            }
            else
            {
                this.Notify((int)MSG_DEFINE.MSG_CTG_TUBE_CURRENT_CHANGE);
            }
        }
        public void SetCurrentTubeToNull(bool bNeedSynchronization = true)
        {
            // DELETEALL when observers must re-synchronize, CURRENT_DELETEALL when only the
            // current tube was dropped.
            m_Current = null;

            if(bNeedSynchronization)
            {
                Notify((int)MSG_DEFINE.MSG_CTG_TUBE_DATA_DELETEALL, null);
            }
            else
            {
                Notify((int)MSG_DEFINE.MSG_CTG_TUBE_CURRENT_DELETEALL, null);
            }
        }
		/// <summary>
		/// 设置当前管道，不发送通知信息
		/// </summary>
		/// <param name="tube"></param>
		public void SetCurrentTubeNoNotifyMessage(ITube tube)
        {
            // Neither the Current property nor any notification is involved.
            m_Current = tube;
        }

        /// <summary>
        /// 显示载入管道的错误
        /// </summary>
        public void CheckShowLoadTubeError()
        {
            // The handler receives the live shared list, which is cleared right after it returns.
            if (m_listTubeSaveError.Count > 0 && ShowLoadTubeError != null)
            {
                this.ShowLoadTubeError(m_listTubeSaveError);
                m_listTubeSaveError.Clear();
            }
        }
        public List<ITube> RecordNeedLoadedTubes()
        {
            // Snapshot taken before a bulk operation: loaded tubes that are also used by the
            // analysis or the worksheet item. When none qualify, it falls back to the current
            // tube. ReloadUsedTube later restores this set.
            List<ITube> listLoadedTubes = new List<ITube>();
            List<ITube> listTubeLoaded = new List<ITube>(TubeLoadManage.GetLoadedTube());
            List<ITube> listTubeUsed = new List<ITube>();
            if (GetUsedTubes != null)
            {
                listTubeUsed.AddRange(GetUsedTubes());
            }
            List<ITube> listTubeWorksheetItemSet = GetWorksheetItemSetTubes();
            listTubeUsed.AddRange(listTubeWorksheetItemSet);
            for (int i = 0; i < listTubeLoaded.Count; i++)
            {
                ITube tube = listTubeLoaded[i];
                if (listTubeUsed.Contains(tube))
                {
                    listLoadedTubes.Add(tube);
                }
            }
            // Keeps at least the current tube, so a reload after the bulk operation has something
            // to load.
            if (listLoadedTubes.Count == 0 && Current != null)
            {
                listLoadedTubes.Add(Current);
            }
            return listLoadedTubes;
        }

        public List<ITube> RecordLoadedTubes()
        {
            // A copy of every tube the load manager now holds, with no filtering.
            return new List<ITube>(TubeLoadManage.GetLoadedTube());
        }

        /// <summary>
        /// 重新加载被释放的管道
        /// </summary>
        /// <param name="preLoadedTubes"></param>
        /// <returns></returns>
        public bool ReloadUsedTube(List<ITube> preLoadedTubes)
        {
            // Works out the set to keep loaded: tubes loaded earlier that are still used, else
            // every used tube, else the current tube if it is still in the list. Tubes outside the
            // set are unloaded first, then tubes in the set are loaded. Collected errors are shown
            // and cleared. Returns false if any load failed.
            bool ret = true;

            List<ITube> listTubeUsed = new List<ITube>();
            if (GetUsedTubes != null)
            {
                listTubeUsed.AddRange(GetUsedTubes());
            }
            List<ITube> listTubeWorksheetItemSet = GetWorksheetItemSetTubes();
            listTubeUsed.AddRange(listTubeWorksheetItemSet);
            List<ITube> listTubeReload = new List<ITube>();
            foreach (ITube tube in preLoadedTubes)
            {
                if (listTubeUsed.Contains(tube))
                {
                    listTubeReload.Add(tube);
                }
            }


            if (listTubeReload.Count == 0)
            {
                listTubeReload.AddRange(listTubeUsed);
            }

            if (listTubeReload.Count == 0)
            {
                if (Current != null && Contains(Current))
                {
                    listTubeReload.Add(Current);
                }
            }

            // Loaded tubes are copied into a new list before the loop, because UnloadTubeData
            // removes tubes from the load manager.
            List<ITube> listTubeLoaded = new List<ITube>(TubeLoadManage.GetLoadedTube());
            foreach (ITube tube in listTubeLoaded)
            {
                if (!listTubeReload.Contains(tube))
                {
                    //不需要预加载的TUBE必须先释放掉
                    this.UnloadTubeData(tube);
                }
            }

            // LoadTubeData returns false for already loaded tubes, so they are handled in the else
            // branch with LOAD_COMPLETE and do not count as failures.
            foreach (ITube tube in listTubeReload)
            {
                if (!tube.IsLoadData)
                {
                    bool bSuccess = LoadTubeData(tube);
                    ret = bSuccess ? ret : false;
                }
                else
                {
                    tube.Notify((int)MSG_DEFINE.MSG_CTG_TUBE_LOAD_COMPLETE);
                }
            }

            if (ListTubeSaveError.Count > 0 && ShowLoadTubeError != null)
            {
                ShowLoadTubeError(ListTubeSaveError);
                ListTubeSaveError.Clear();
            }

            return ret;
        }



        /// <summary>
        /// 非管道模式重新加载被释放的管道
        /// </summary>
        /// <param name="preLoadedTubes"></param>
        /// <returns></returns>
        public bool ReloadTube(List<ITube> preLoadedTubes)
        {
            // Restores exactly the given list: unloads every other loaded tube, then loads the
            // missing ones. Already loaded tubes get no LOAD_COMPLETE here, unlike ReloadUsedTube.
            bool ret = true;
            //不需要预加载的TUBE必须先释放掉

            List<ITube> listTubeLoaded = m_tubeLoadManage.GetLoadedTube();
            foreach (ITube tube in listTubeLoaded)
            {
                if (!preLoadedTubes.Contains(tube))
                {
                    this.UnloadTubeData(tube);
                }
            }

            foreach (ITube tube in preLoadedTubes)
            {
                if (!tube.IsLoadData)
                {
                    bool bSuccess = LoadTubeData(tube);
                    ret = bSuccess ? ret : false;
                }
            }

            if (ListTubeSaveError.Count > 0 && ShowLoadTubeError != null)
            {
                ShowLoadTubeError(ListTubeSaveError);
                ListTubeSaveError.Clear();
            }

            return ret;
        }

        public int LoadTubeCount
        {
            get { return m_LoadTubeCount; }
            set
            {
                m_LoadTubeCount = value;

                // Zero or negative counts become 1.
                if (m_LoadTubeCount < 1)
                {
                    m_LoadTubeCount = 1;
                }
            }
        }

        /// <summary>
        /// 判断样本编号在实验中是否存在， sample id不作判重处理
        /// </summary>
        /// <param name="strSampleID"></param>
        /// <returns></returns>
        public bool IsHaveSampleID(string strSampleID)
        {
            return true;
        }

        public bool IsHaveTubeName(string strTubeName)
        {
            // Returns false when a tube other than Current, in any group, already has the name
            // ignoring case. True means the name can be used.
            lock (ObjSync)
            {
                foreach (ITube tube in CopyDataList())
                {
                    if (tube != Current)
                    {
                        if (string.Equals(strTubeName, tube.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 管道名在指定组内判重
        /// </summary>
        /// <param name="strTubeName"></param>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public bool IsExistTube(string strTubeName, UInt32 groupID)
        {
            // True when the name is used in that group, including by the current tube.
            lock (ObjSync)
            {
                List<ITube> tubes = FindByGroupID(groupID);
                foreach (ITube tube in tubes)
                {
                    if (string.Equals(strTubeName, tube.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 根据名称查找管道
        /// </summary>
        /// <param name="strTubeName"></param>
        /// <returns></returns>
        public ITube FindTube(string strTubeName)
        {
            // The first tube with that name ignoring case, in any group, or null.
            lock (ObjSync)
            {
                foreach (ITube tube in CopyDataList())
                {
                    if (string.Equals(strTubeName, tube.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        return tube;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 判断是否存在这个管道
        /// </summary>
        /// <param name="objectID"></param>
        /// <returns></returns>
        public bool IsExistTube(UInt32 objectID)
        {
            ITube tube = FindByObjectID(objectID);
            if (tube == null)
            {
                return false;
            }

            return true;
        }

        public bool IsHaveTubeName(UInt32 objectID, string tubeName)
        {
            // The object ID must belong to a tube here, because its GroupID is read without a null
            // check. True when another tube of the same group has the name ignoring case.
            ITube aTube = FindByObjectID(objectID);

            UInt32 groupID = aTube.GroupID;

            lock (ObjSync)
            {
                return Find(item => item.ObjectID != objectID && item.GroupID == groupID && string.Equals(tubeName, item.Name, StringComparison.OrdinalIgnoreCase)) != null;
            }
        }

        /// <summary>
        /// 根据ObjectID查找管道
        /// </summary>
        /// <param name="objectID"></param>
        /// <returns></returns>
        public override ITube FindByObjectID(UInt32 objectID)
        {
            // Under the list lock, the base predicate search returns the first match or null.
            ITube found = null;

            lock (ObjSync)
            {
                found = Find(item => item.ObjectID == objectID);
            }
            return found;
        }

        /// <summary>
        /// 获取之前的管道
        /// </summary>
        /// <param name="objectID"></param>
        /// <returns></returns>
        public ITube FindPreviousTube(UInt32 objectID)
        {
            ITube found = null;

            lock (ObjSync)
            {
                int index = FindIndex(item => item.ObjectID == objectID);
                if (index != -1)
                {
                    // Wraps around: with 5 tubes, index 0 gives (0 - 1 + 5) % 5 = 4, the last
                    // tube. A single tube is its own previous tube.
                    found = GetDatabyIndex((index - 1 + DataCount) % DataCount);
                }
            }
            return found;
        }
        /// <summary>
        /// 获取后一个管道
        /// </summary>
        /// <param name="objectID"></param>
        /// <returns></returns>
        public ITube FindNextTube(UInt32 objectID)
        {
            ITube found = null;

            lock (ObjSync)
            {
                int index = FindIndex(item => item.ObjectID == objectID);
                if (index != -1)
                {
                    // Wraps around: with 5 tubes, index 4 gives (4 + 1 + 5) % 5 = 0, the first
                    // tube.
                    found = GetDatabyIndex((index + 1 + DataCount) % DataCount);
                }
            }
            return found;
        }

        /// <summary>
        /// 删除所有 tube
        /// </summary>
        public override void DeleteAll()
        {
            // Unloads loaded tubes and unlocks every file before the base removes them from the
            // list. Files on disk are not deleted here.
            for (int i = 0; i < DataCount; i++)
            {
                ITube tube = GetDatabyIndex(i);
                if (tube.IsLoadData)
                {
                    this.UnloadTubeData(tube);
                }

                UnlockTubeFile(tube);
            }

            // CurrentObject is cleared along with the list.
            CurrentObject = null;

            base.DeleteAll();
        }

        /// <summary>
        /// 删除列表
        /// </summary>
        /// <param name="listTubeDelete"></param>
        public void DeleteList(List<ITube> listTubeDelete)
        {
            for (int i = 0; i < listTubeDelete.Count; i++)
            {
                ITube tube = listTubeDelete[i];


                // The file manager is told first. Each tube is then unloaded if needed and
                // unlocked before the base removes the list.
                m_tubeFileManage.DeleteTube(tube);

                if (tube.IsLoadData)
                {
                    this.UnloadTubeData(tube);
                }

                UnlockTubeFile(tube);
            }

            base.DeleteList(listTubeDelete);
        }

        /// <summary>
        /// 删除单个管道
        /// </summary>
        /// <param name="tube"></param>
        public override void Delete(ITube tube)
        {

            // Unloads directly, without the IsEmptyEvent check and without the UNLOAD message that
            // UnloadTubeData sends.
            m_tubeFileManage.DeleteTube(tube);

            if (tube.IsLoadData)
            {
                tube.UnloadData();
                m_tubeLoadManage.UnloadTube(tube);
            }

            UnlockTubeFile(tube);

            base.Delete(tube);
        }

        /// <summary>
        /// 判断tube文件是否存在重名
        /// </summary>
        /// <param name="strTubeFilePath"></param>
        /// <returns></returns>
        public bool IsHaveTubeFilePath(string strTubeFilePath)
        {
            // True when any tube's current-naming path equals the given full path ignoring case.
            string fileName = string.Empty;
            string filePath = string.Empty;

            for (int index = 0; index < DataCount; ++index)
            {
                fileName = GetDatabyIndex(index).GetTubeFileName(m_isPanelMode);
                filePath = m_TubeSavePath + "\\" + fileName;
                if (string.Equals(filePath, strTubeFilePath, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        //获取已保存的tube文件路径列表
        public List<string> LoadSavedTubePath()
        {
            //新建一个字符串链表
            List<string> listSavedTubePath = new List<string>();
            // Lists existing file paths, preferring current naming and falling back to old naming.
            // Tubes with neither file are skipped, so the result can be shorter than the tube
            // count.
            string fileName = string.Empty;
            string filePath = string.Empty;
            string oldFileName = string.Empty;
            string oldFilePath = string.Empty;

            for (int order = 0; order < DataCount; order++)
            {
                ITube tube = GetDatabyIndex(order);
                fileName = tube.GetTubeFileName(m_isPanelMode);
                filePath = m_TubeSavePath + "\\" + fileName;
                if (!File.Exists(filePath))
                {
                    //旧的.t文件的文件路径加入判断
                    oldFileName = tube.GetTubeOldFileName();
                    oldFilePath = m_TubeSavePath + "\\" + oldFileName;
                    if (!File.Exists(oldFilePath))
                    {
                        continue;
                    }
                    filePath = oldFilePath;
                }
                listSavedTubePath.Add(filePath);
            }

            return listSavedTubePath;
        }

        public ITube NextTube()
        {
            //没有当前管道时，获取第一个管道
            if (Current == null && DataCount > 0)
            {
                // With no current tube, the first tube is next.
                return GetDatabyIndex(0);
            }
            for (int i = 0; i < DataCount; i++)
            {
                if (GetDatabyIndex(i) == Current)
                {
                    // Returns null after the last tube, and also when Current is not in the list;
                    // there is no wrap here.
                    if (i >= DataCount - 1)
                    {
                        return null;
                    }
                    return GetDatabyIndex(i + 1);
                }
            }
            return null;
        }

        /// <summary>
        /// 根据输入的管道名字列表给实验的所有管道排序
        /// </summary>
        /// <param name="listTubeSort"></param>
        public void SortTube(List<string> listTubeSort)
        {
            // Does nothing unless the name list has exactly one entry per tube. Tubes are ordered
            // by their position in the list, ignoring case, and SORT is sent.
            if (listTubeSort.Count != DataCount)
            {
                return;
            }
            TubeComparer tubeComparer = new TubeComparer();
			tubeComparer.ListTubeSort = listTubeSort;
			Sort(tubeComparer);
            Notify((int)MSG_DEFINE.MSG_CTG_TUBE_TUBEMANAGE_SORT);

        }

        /// <summary>
        /// 导出管道为FCS文件
        /// </summary>
        /// <param name="strFilePath"></param>
        /// <param name="tubeInfo"></param>
        /// <param name="fCSConvertConfig"></param>
        public void ExportTubeToFile(string strFilePath, TubeInfo tubeInfo, FCSConvertConfig fCSConvertConfig)
        {
            // The tube is found by the UID in tubeInfo. A loaded tube is converted from the
            // tubeInfo passed in and written straight to strFilePath. An unloaded tube is loaded
            // with notifications off, exported from its own TubeInfo, unloaded again when it has
            // events, and then the tubes loaded before are reloaded.
            ITube tube = Find(tubeInfo.UID);
            if (tube != null)
            {
                if (tube.IsLoadData == false)
                {
                    List<string> UIDTubeLoaded = new List<string>();
                    List<ITube> listTube = CopyDataList();
                    foreach (ITube tube2 in listTube)
                    {
                        if (tube2.IsLoadData == true)
                        {
                            UIDTubeLoaded.Add(tube2.UID);
                        }
                    }

                    // The shared error list is cleared before and after, so load errors from this
                    // export never reach the user.
                    m_listTubeSaveError.Clear();
                    UnloadUsedTube = true;
                    Subject.AllowNotify = false;

                    // Notifications come back on even when the file cannot be written.
                    try
                    {
                        if (LoadTubeData(tube))
                        {
                            tubeInfo = tube.TubeInfo;
                            CMN_FCS.FCS fcs = new CMN_FCS.FCS();
                            IFCSConvert cvt = CTG_FCSConvert_Factory.CreateFCSConvert();
                            tubeInfo.DataFile = Path.GetFileName(strFilePath);
                            cvt.ConvertTubeToFcsByConfig(fcs, tubeInfo, fCSConvertConfig);
                            fcs.WriteFcs(strFilePath);

                            if (tube.TubeInfo.EventCount > 0)
                            {
                                UnloadTubeData(tube);
                            }
                        }
                    }
                    finally
                    {
                        Subject.AllowNotify = true;
                        UnloadUsedTube = false;
                    }
                    // The handler is detached while the earlier tubes reload and restored
                    // afterwards.
                    ShowLoadTubeErrorHandle loadTubeErrorHandle = this.ShowLoadTubeError;
                    ShowLoadTubeError = null;

                    foreach (string UID in UIDTubeLoaded)
                    {
                        ITube tube2 = Find(UID);
                        if (tube2 != null)
                        {
                            LoadTubeData(tube2);
                        }
                    }

                    m_listTubeSaveError.Clear();
                    ShowLoadTubeError = loadTubeErrorHandle;
                }
                else
                {
                    CMN_FCS.FCS fcs = new CMN_FCS.FCS();
                    IFCSConvert cvt = CTG_FCSConvert_Factory.CreateFCSConvert();
                    tubeInfo.DataFile = Path.GetFileName(strFilePath);
                    cvt.ConvertTubeToFcsByConfig(fcs, tubeInfo, fCSConvertConfig);
                    fcs.WriteFcs(strFilePath);
                }
            }
        }

        /// <summary>
        /// 将全部管道导出至ＦＣＳ文件（已加载管道使用已加载的数据，未加载管道的数据会加载之）
        /// </summary>
        /// <param name="strFilePath"></param>
        /// <param name="fCSConvertConfig"></param>
        public void ExportAllTubeFCSFile(string strFilePath, FCSConvertConfig fCSConvertConfig)
        {
            // One FCS object is reused for every tube. Tubes marked false in HTTubeExportDuplicate
            // are not written but still get EXPORTED. At the end the table is cleared and
            // ReloadUsedTube restores the working set and shows collected errors.
            m_listTubeSaveError.Clear();
            UnloadUsedTube = true;
            // Taken before anything is loaded for export, so the working set can be rebuilt
            // afterwards.
            List<ITube> preLoadedTubes = RecordNeedLoadedTubes();
            Subject.AllowNotify = false;
            CMN_FCS.FCS fcs = new CMN_FCS.FCS();
            for (int order = 0; order < DataCount; order++)
            {
                ITube tube = GetDatabyIndex(order);
                // Tubes without an entry, or with a true entry, are exported.
                if (m_htTubeExportDuplicate.ContainsKey(tube.Name))
                {
                    bool bExport = (bool)m_htTubeExportDuplicate[tube.Name];
                    if (bExport == false)
                    {
                        Subject.AllowNotify = true;
                        tube.Notify((int)MSG_DEFINE.MSG_CTG_TUBE_EXPORTED);
                        Subject.AllowNotify = false;
                        continue;
                    }
                }
                ExportTubeToFCS(tube, strFilePath, fcs, fCSConvertConfig);
            }
            m_htTubeExportDuplicate.Clear();
            Subject.AllowNotify = true;
            UnloadUsedTube = false;

            ReloadUsedTube(preLoadedTubes);
        }


        /// <summary>
        /// 导出管道为FCS文件
        /// </summary>
        /// <param name="tube"></param>
        /// <param name="strFilePath"></param>
        /// <param name="fcs"></param>
        /// <param name="fCSConvertConfig"></param>
        private void ExportTubeToFCS(ITube tube, string strFilePath, CMN_FCS.FCS fcs, FCSConvertConfig fCSConvertConfig)
        {
            // Writes to a .tmp file, then replaces the target: an existing "Tube1.fcs" becomes
            // "Tube1.fcs.bak", "Tube1.fcs.tmp" becomes "Tube1.fcs", and the .bak is deleted. Tubes
            // without a file get the damaged message. A tube loaded only for this export is
            // unloaded again when it has events. Any exception becomes the save-error message.
            string fileName = tube.GetTubeFileName(m_isPanelMode);
            try
            {
                bool bTubeLoadData = false;
                if (!tube.IsHaveFile)
                {
                    ListTubeSaveError.Add(string.Format(m_MessageDamaged, tube.Name));
                    return;
                }
                // A tube that fails to load stops here only when the load left a message in the
                // error list.
                if (tube.IsLoadData == false)
                {
                    bTubeLoadData = LoadTubeData(tube);
                    if (!bTubeLoadData && ListTubeSaveError.Count > 0)
                    {
                        return;
                    }
                }

                string strExportFilePath = strFilePath + "\\" + fileName;
                string strSaveFile = strExportFilePath + ".tmp";
                string strBackupFile = strExportFilePath + ".bak";

                tube.TubeInfo.DataFile = fileName;
                // Marks the tube as exporting for the load manager during the write only.
                m_tubeLoadManage.TubeExporting = tube;
                tube.ExportTubeToFCSFile(strSaveFile, fcs, fCSConvertConfig);
                m_tubeLoadManage.TubeExporting = null;

                if (File.Exists(strExportFilePath))
                {
                    File.Move(strExportFilePath, strBackupFile);
                }
                File.Move(strSaveFile, strExportFilePath);

                DeleteFCSFile(tube.Name, strBackupFile);

                Subject.AllowNotify = true;
                tube.Notify((int)MSG_DEFINE.MSG_CTG_TUBE_EXPORTED);
                Subject.AllowNotify = false;

                // bTubeLoadData is true only when this method did the loading, so tubes that were
                // already loaded stay loaded.
                if (bTubeLoadData)
                {
                    bool bOK = true;
                    if (tube.TubeInfo.EventCount > 0)
                    {
                        bOK = UnloadTubeData(tube);
                    }

                    if (!bOK && ListTubeSaveError.Count > 0)
                    {
                        return;
                    }
                }

            }
            catch (Exception e)
            {
                m_tubeLoadManage.TubeExporting = null;
                m_listTubeSaveError.Add(string.Format(m_MessageSaveError, tube.Name));
                if (m_log.IsFatalEnabled)
                {
                    m_log.Fatal(e);
                }
            }

        }

        /// <summary>
        /// Deletes a leftover .bak or .tmp. Errors are logged and sent to the exception monitor,
        /// never thrown, so an export counts as done even if the file remains.
        /// </summary>
        private void DeleteFCSFile(string strTubeName, string strFilePath)
        {
            try
            {
                if (File.Exists(strFilePath))
                {
                    FileInfo fi = new FileInfo(strFilePath);
                    if (fi.IsReadOnly)
                    {
                        fi.IsReadOnly = false;
                    }

                    fi.Delete();
                }
            }
            catch (Exception e)
            {
                if (m_log.IsFatalEnabled)
                {
                    m_log.Fatal(e);
                }
                CMN_ExceptionMonitor.AddException(e);
            }
        }


        /// <summary>
        /// Creates one tube per file: a unique name from the file name, an import into the tube, a
        /// new GUID as UID, then it is added with DATA_IMPORTED, saved into the save folder and
        /// registered as loaded. It returns tube name to source path for each success. Failures go
        /// to ListTubeImportError. The working set is reloaded only in Summit mode, or for reports
        /// in panel mode.
        /// </summary>
        public Dictionary<string, string> ImportFCSFile(string[] strFilePaths, string sampleID, UInt32 groupID, bool isReport)
        {
            m_listTubeImportError.Clear();
            Dictionary<string, string> dicTubNames = new Dictionary<string, string>();
            // All tube files are unlocked for the whole import and are not locked again within
            // this method.
            UnlockAllTubeFiles();
            CMN_FCS.FCS fcs = new CMN_FCS.FCS();
            UnloadUsedTube = true;
            List<ITube> preLoadedTubes = RecordNeedLoadedTubes();

            for (int i = 0; i < strFilePaths.Length; i++)
            {
                // The base name without extension is the name candidate; the file name with
                // extension is used in error messages.
                string strTubeFileName = Path.GetFileNameWithoutExtension(strFilePaths[i]);
                string fileName = System.IO.Path.GetFileName(strFilePaths[i]);
                ITube tube = EldaTec_Factory.CreateTube();
                // Starts in the manager's GroupID and is moved to the groupID argument after a
                // successful import.
                tube.GroupID = this.GroupID;
                //从文件名解析管道名称
                string strTubeName = GenerateNewFCSTubeName(strTubeFileName);
                // GenerateNewFCSTubeName sees tubes added earlier in this loop, so two files with
                // the same base name get different tube names.
                tube.Name = strTubeName;
                if (m_isPanelMode)
                {
                    tube.SampleNO = sampleID;
                }
                string strFileName = tube.GetTubeFileName(m_isPanelMode);
                string strSaveFile = m_TubeSavePath + "\\" + strFileName;
                // The destination path is checked before reading; see PATHMAXLENGTH.
                if (strSaveFile.Length >= PATHMAXLENGTH)
                {
                    string strMessage = string.Format(m_MessageSavePathTooLong, strFileName);
                    m_listTubeImportError.Add(strMessage);
                }
                else
                {
                    m_tubeLoadManage.TubeLoading = tube;
                    // TubeLoading marks the tube for the load manager while the file is read.
                    int nErr = tube.ImportFCSFile(strFilePaths[i], fcs);
                    if (nErr == (int)FCSErrorDefine.FCSError_OK)
                    {
                        tube.TubeInfo.IsFCSImport = true;
                        tube.TubeInfo.UID = System.Guid.NewGuid().ToString();
                        // The name is assigned again after the import, so the tube carries the
                        // unique generated name whatever the import set.
                        tube.Name = strTubeName;
                        tube.GenerateTubeSummaryInfo();
                        tube.GroupID = groupID;
                        if (m_isPanelMode)
                        {
                            tube.SampleNO = sampleID;
                        }
                        tube.Location = string.Empty;
                        Add(tube, (int)MSG_DEFINE.MSG_CTG_TUBE_DATA_IMPORTED);
                        // Names are unique among the tubes added above, so Dictionary.Add meets no
                        // duplicate key.
                        dicTubNames.Add(tube.Name, strFilePaths[i]);
                        // Its result is ignored; a save failure ends up in the shared save-error
                        // list, not in the import list.
                        SaveTube(tube);
                        m_tubeLoadManage.LoadTube(tube);
                        m_tubeLoadManage.TubeLoading = null;
                    }
                    else
                    {
                        m_tubeLoadManage.TubeLoading = null;
                        // FCS file format does not accept
                        string strMessage = string.Empty;
                        if (nErr == (int)FCSErrorDefine.FCSError_FileOpenError)
                        {
                            strMessage = string.Format(m_MessageOpenError, fileName);
                        }
                        else if (nErr == (int)FCSErrorDefine.FCSError_FileDataError)
                        {
                            strMessage = string.Format(m_MessageDataError, fileName);
                        }
                        else if (nErr == (int)FCSErrorDefine.FCSError_NoValidFile)
                        {
                            strMessage = string.Format(m_MessageNoValidFile, fileName);
                        }
                        else if (nErr == (int)FCSErrorDefine.FCSError_OutOfMemory)
                        {
                            strMessage = string.Format(m_MessageImportOutOfMemory, fileName);
                        }
                        else if (nErr == (int)FCSErrorDefine.FCSError_FCSException)
                        {
                            strMessage = string.Format(m_MessageOpenFCSException, fileName);
                        }

                        m_listTubeImportError.Add(strMessage);
                    }
                }
            }

            UnloadUsedTube = false;

            if (OperateMode == OperateMode.Summit)
            {
                ReloadUsedTube(preLoadedTubes);
            }
            else if (isReport && IsPanelMode == true)
            {
                ReloadUsedTube(preLoadedTubes);
            }


            return dicTubNames;
        }

        /// <summary>
        /// 导入FCS文件并修改tube
        /// </summary>
        /// <param name="strFilePath"></param>
        /// <param name="tube"></param>
        public void ImportFCSFileToTube(string strFilePath, ITube tube)
        {
            // Replaces the data of an existing tube from an FCS file and keeps its Location. On
            // success the tube is re-registered, its sample source is coerced, and it is saved and
            // relocked with TUBE_REPLACED sent. On failure the message is shown and cleared, and
            // the tube reloads its earlier data from its own file.
            m_tubeLoadManage.TubeLoading = tube;
            string strTubeLocation = tube.Location;
            // Existing data is released before the import reads into the same tube.
            if (tube.IsLoadData)
            {
                tube.UnloadData();
                m_tubeLoadManage.UnloadTube(tube);
            }
            // The import uses the tube's own cytometer information.
            int nErr = tube.ImportFCSFile(strFilePath, tube.TubeInfo.CytometerInfo);
            if (nErr == (int)FCSErrorDefine.FCSError_OK)
            {
                m_tubeLoadManage.LoadTube(tube);
                tube.Location = strTubeLocation;
                tube.TubeInfo.IsFCSImport = true;
                // Any sample source other than cell or bead, compared ignoring case, becomes bead.
                if (!string.Equals(tube.TubeInfo.SampleSource, CTG_Const_TubeName_Define.TubeType_Cell, StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(tube.TubeInfo.SampleSource, CTG_Const_TubeName_Define.TubeType_Bead, StringComparison.OrdinalIgnoreCase))
                {
                    tube.TubeInfo.SampleSource = CTG_Const_TubeName_Define.TubeType_Bead;
                }
                tube.GenerateTubeSummaryInfo();
                // Writes the replaced data into the save folder at once, so the file and the
                // memory copy agree.
                SaveTube(tube);
                m_tubeLoadManage.TubeLoading = null;
                // Relocks every tube file, not just this one, whatever their earlier state.
                LockAllTubeFiles();
                tube.Notify((int)MSG_DEFINE.MSG_CTG_TUBE_TUBE_REPLACED);
            }
            else
            {
                m_tubeLoadManage.TubeLoading = null;
                // FCS file format does not accept
                string strFileName = System.IO.Path.GetFileName(strFilePath);
                string strMessage = "";
                if (nErr == (int)FCSErrorDefine.FCSError_FileOpenError)
                {
                    strMessage = string.Format(m_MessageOpenError, strFileName);
                }
                else if (nErr == (int)FCSErrorDefine.FCSError_FileDataError)
                {
                    strMessage = string.Format(m_MessageDataError, strFileName);
                }
                else if (nErr == (int)FCSErrorDefine.FCSError_NoValidFile)
                {
                    strMessage = string.Format(m_MessageNoValidFile, strFileName);
                }
                else if (nErr == (int)FCSErrorDefine.FCSError_OutOfMemory)
                {
                    strMessage = string.Format(m_MessageImportOutOfMemory, strFileName);
                }
                else if (nErr == (int)FCSErrorDefine.FCSError_FCSException)
                {
                    strMessage = string.Format(m_MessageOpenFCSException, strFileName);
                }

                m_listTubeImportError.Add(strMessage);

                if (ShowLoadTubeError != null)
                {
                    this.ShowLoadTubeError(m_listTubeImportError);
                    m_listTubeImportError.Clear();
                }

                // Brings back the data the tube had before, from its unchanged file.
                LoadTubeData(tube);
                LockAllTubeFiles();
            }
        }

        /// <summary>
        /// 保存工作表项目对应的管道
        /// </summary>
        public SetTubeInfo WorksheetItemSetTubes
        {
            get { return m_WorksheetItemSetTubes; }

            // Observers read the value during the notification; the field is then replaced by a
            // new SetTubeInfo, so later reads no longer see the caller's value.
            set
            {
                m_WorksheetItemSetTubes = value;
                Notify((int)MSG_DEFINE.MSG_CTG_TUBE_SET_WORKSHEET_ITEM_TUBES);
                m_WorksheetItemSetTubes = new CTG_Tube_RDC.SetTubeInfo();
            }
        }

        /// <summary>
        /// 检验加载的tube文件是否完整,如果不完整，那么返回false
        /// </summary>
        /// <returns></returns>
        public bool CheckTubeIntegrity()
        {
            // Reuses the shared error list: clears it, then adds the name of every tube without a
            // file. Returns false if any was added.
            m_listTubeSaveError.Clear();
            for (int i = 0; i < DataCount; i++)
            {
                ITube tube = GetDatabyIndex(i);
                if (tube.IsHaveFile == false)
                {
                    m_listTubeSaveError.Add(tube.Name);
                }
            }
            if (m_listTubeSaveError.Count > 0)
            {
                return false;
            }
            return true;
        }
        #region "根据名称查找上一个下一个管道"

        public ITube FindPreviousTube(string tubeName)
        {
            ITube found = null;

            lock (ObjSync)
            {
                // Name lookup ignores case; wrapping works as in the object-ID version.
                int index = FindIndex(i => string.Equals(tubeName, i.Name, StringComparison.OrdinalIgnoreCase));
                if (index != -1)
                {
                    found = GetDatabyIndex((index - 1 + DataCount) % DataCount);
                }
            }
            return found;
        }

        public ITube FindNextTube(string tubeName)
        {
            ITube found = null;

            lock (ObjSync)
            {
                int index = FindIndex(i => string.Equals(tubeName, i.Name, StringComparison.OrdinalIgnoreCase));
                if (index != -1)
                {
                    found = GetDatabyIndex((index + 1 + DataCount) % DataCount);
                }
            }
            return found;
        }

        #endregion


        /// <summary>
        /// 锁定tube文件，实验导入导出模式下直接返回
        /// </summary>
        /// <param name="tube"></param>
        /// <param name="FileName"></param>
        static private void LockTubeFile(ITube tube, string FileName)
        {
            // Does nothing for a null tube or in import/export mode. Every lock in this class goes
            // through here.
            if (tube != null && m_isExperimentImportExportMode == false)
            {
                CTG_LockTube.LockTubeFile(tube, FileName);
            }
        }
        /// <summary>
        /// 解锁锁定的tube文件，实验导入导出模式下直接返回
        /// </summary>
        /// <param name="tube"></param>
        static private void UnlockTubeFile(ITube tube)
        {
            // Same guards as LockTubeFile. Callers unlock before every read, write, move or delete
            // of a tube file.
            if (tube != null && m_isExperimentImportExportMode == false)
            {
                CTG_LockTube.UnlockTubeFile(tube);
            }
        }

        /// <summary>
        /// 锁定当前所有已经存在的Tube文件
        /// </summary>
        public void LockAllTubeFiles()
        {
            // Locks only files under current naming, so a tube whose file still has the old name
            // stays unlocked.
            List<ITube> listTubeUse = this.CopyDataList();
            string fileName;
            string strFilePath;
            foreach (ITube tube in listTubeUse)
            {
                fileName = tube.GetTubeFileName(m_isPanelMode);
                strFilePath = m_TubeSavePath + "\\" + fileName;
                if (File.Exists(strFilePath))
                {
                    LockTubeFile(tube, strFilePath);
                }
            }
        }

        /// <summary>
        /// 解锁当前所有的Tube文件
        /// </summary>
        public void UnlockAllTubeFiles()
        {
            List<ITube> listTubeUse = this.CopyDataList();
            foreach (ITube tube in listTubeUse)
            {
                UnlockTubeFile(tube);
            }
        }

        /// <summary>
        /// 是否存在相同名字的文件
        /// </summary>
        /// <param name="tubeName"></param>
        public bool IsHaveSameNameFile(string tubeName)
        {
            // Checks only "<name>.fcs" in the save folder and ignores panel naming.
            string fileName = tubeName + ".fcs";
            string strFilePath = m_TubeSavePath + "\\" + fileName;
            if (File.Exists(strFilePath))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// 可用于载入管道的最大内存
        /// </summary>
        public long TubeMemoryUpperLimit
        {
            get { return m_TubeMemoryUpperLimit; }
            set { m_TubeMemoryUpperLimit = value; }
        }

        /// <summary>
        /// 导出管道为FCS文件
        /// </summary>
        /// <param name="tube"></param>
        /// <param name="strFilePath"></param>
        /// <param name="fcs"></param>
        /// <param name="listGateFilterSection"></param>
        /// <param name="fCSConvertConfig"></param>
        public void ExportTubeToFCSFile(ITube tube, string strFilePath, FCS fcs, VListFilterSection listGateFilterSection, FCSConvertConfig fCSConvertConfig)
        {
            // Exports a tube whose data is already loaded; nothing here loads it. A read-only
            // existing target gets the denied message and no write. The write goes to .tmp and is
            // swapped in as in ExportTubeToFCS. On failure the .tmp is removed and one classified
            // message is added.
            string fileName = tube.GetTubeFileName(m_isPanelMode);
            string strExportFilePath = strFilePath + "\\" + fileName;
            string strSaveFile = strExportFilePath + ".tmp";
            string strBackupFile = strExportFilePath + ".bak";
            // Read before writing: when the target already existed, an IOException is reported
            // with the "opened" message instead of "no disk space".
            bool bExportFileExisted = File.Exists(strExportFilePath);

            if (bExportFileExisted)
            {
                FileInfo fi = new FileInfo(strExportFilePath);
                if (fi.IsReadOnly)
                {
                    m_listTubeSaveError.Add(string.Format(m_MessageExportDenied, tube.Name));
                    return;
                }
            }

            try
            {
                tube.TubeInfo.DataFile = fileName;
                m_tubeLoadManage.TubeExporting = tube;
                tube.ExportTubeToFCSFile(strSaveFile, fcs, listGateFilterSection, fCSConvertConfig);
                m_tubeLoadManage.TubeExporting = null;

                // The old file becomes .bak only after the new data is fully written, so a failed
                // write leaves the old export intact.
                if (bExportFileExisted)
                {
                    File.Move(strExportFilePath, strBackupFile);
                }
                File.Move(strSaveFile, strExportFilePath);

                DeleteFCSFile(tube.Name, strBackupFile);

                Subject.AllowNotify = true;
                tube.Notify((int)MSG_DEFINE.MSG_CTG_TUBE_EXPORTED);
                Subject.AllowNotify = false;
            }
            catch (Exception e)
            {
                m_tubeLoadManage.TubeExporting = null;
                DeleteFCSFile(tube.Name, strSaveFile);

                string strMessage = string.Format(m_MessageSaveError, tube.Name);
                System.IO.PathTooLongException pe = e as System.IO.PathTooLongException;
                System.OutOfMemoryException ome = e as System.OutOfMemoryException;
                System.IO.IOException ioe = e as System.IO.IOException;
                System.UnauthorizedAccessException uae = e as System.UnauthorizedAccessException;
                System.IndexOutOfRangeException iore = e as System.IndexOutOfRangeException;
                System.DataMisalignedException dme = e as System.DataMisalignedException;
                System.IO.DirectoryNotFoundException de = e as DirectoryNotFoundException;

                // PathTooLong and DirectoryNotFound are tested before the general IOException
                // branch because they derive from it.
                if (pe != null)
                {
                    strMessage = string.Format(m_MessageExportPathTooLong, tube.Name);
                }
                else if (ome != null)
                {
                    strMessage = string.Format(m_MessageExportOutOfMemory, tube.Name);
                }
                else if (uae != null)
                {
                    strMessage = string.Format(m_MessageExportDenied, tube.Name);
                }
                else if (dme != null)
                {
                    strMessage = string.Format(m_MessageExportNoData, tube.Name);
                }
                else if (de != null)
                {
                    strMessage = string.Format(m_MessageExportNotFound, tube.Name);
                }
                else if (iore != null)
                {
                    strMessage = string.Format(m_MessageExportOutOfRange, tube.Name);
                }
                else if (ioe != null)
                {
                    if (bExportFileExisted)
                    {
                        strMessage = string.Format(m_MessageExportOpened, tube.Name);
                    }
                    else
                    {
                        strMessage = string.Format(m_MessageExportNoDiskSpace, tube.Name);
                    }
                }

                m_listTubeSaveError.Add(strMessage);
                // Data-misaligned and index-out-of-range failures are reported to the user but not
                // logged.
                if (dme == null && iore == null)
                {
                    if (m_log.IsFatalEnabled)
                    {
                        m_log.Fatal(e);
                    }
                }
            }
        }

        public void ExportTubeToFCSFile(ITube tube, string strFilePath, FCS fcs, List<SignalInfo> ListExportSignal, VListInt ListExportSignalIndex, VListFilterSection listGateFilterSection, FCSConvertConfig fCSConvertConfig, bool isAllEventsGate)
        {
            // Same flow as the gate-filter overload, but it exports selected signals and names the
            // tube with GetTubeName, which gives the composite name in panel mode.
            string fileName = tube.GetTubeFileName(m_isPanelMode);
            string strExportFilePath = strFilePath + "\\" + fileName;
            string strSaveFile = strExportFilePath + ".tmp";
            string strBackupFile = strExportFilePath + ".bak";
            bool bExportFileExisted = File.Exists(strExportFilePath);
            // Set once the .tmp is written. With an existing target, an IOException after that
            // point gets the "opened" message and one before it gets "no disk space".
            bool bExportFileCreated = false;

            if (bExportFileExisted)
            {
                FileInfo fi = new FileInfo(strExportFilePath);
                if (fi.IsReadOnly)
                {
                    m_listTubeSaveError.Add(string.Format(m_MessageExportDenied, GetTubeName(tube)));
                    return;
                }
            }

            try
            {
                tube.TubeInfo.DataFile = fileName;
                m_tubeLoadManage.TubeExporting = tube;
                tube.ExportTubeToFCSFile(strSaveFile, fcs, ListExportSignal, ListExportSignalIndex, listGateFilterSection, fCSConvertConfig, isAllEventsGate);
                m_tubeLoadManage.TubeExporting = null;
                bExportFileCreated = true;

                if (bExportFileExisted)
                {
                    File.Move(strExportFilePath, strBackupFile);
                }
                File.Move(strSaveFile, strExportFilePath);

                DeleteFCSFile(GetTubeName(tube), strBackupFile);

                Subject.AllowNotify = true;
                tube.Notify((int)MSG_DEFINE.MSG_CTG_TUBE_EXPORTED);
                Subject.AllowNotify = false;
            }
            catch (Exception e)
            {
                m_tubeLoadManage.TubeExporting = null;
                DeleteFCSFile(GetTubeName(tube), strSaveFile);

                string strMessage = string.Format(m_MessageSaveError, GetTubeName(tube));
                System.IO.PathTooLongException pe = e as System.IO.PathTooLongException;
                System.OutOfMemoryException ome = e as System.OutOfMemoryException;
                System.IO.IOException ioe = e as System.IO.IOException;
                System.UnauthorizedAccessException uae = e as System.UnauthorizedAccessException;
                System.IndexOutOfRangeException iore = e as System.IndexOutOfRangeException;
                System.DataMisalignedException dme = e as System.DataMisalignedException;
                System.IO.DirectoryNotFoundException de = e as DirectoryNotFoundException;
                if (pe != null)
                {
                    strMessage = string.Format(m_MessageExportPathTooLong, GetTubeName(tube));
                }
                else if (ome != null)
                {
                    strMessage = string.Format(m_MessageExportOutOfMemory, GetTubeName(tube));
                }
                else if (uae != null)
                {
                    strMessage = string.Format(m_MessageExportDenied, GetTubeName(tube));
                }
                else if (dme != null)
                {
                    strMessage = string.Format(m_MessageExportNoData, GetTubeName(tube));
                }
                else if (de != null)
                {
                    strMessage = string.Format(m_MessageExportNotFound, GetTubeName(tube));
                }
                else if (iore != null)
                {
                    strMessage = string.Format(m_MessageExportOutOfRange, GetTubeName(tube));
                }
                else if (ioe != null)
                {
                    if (bExportFileExisted)
                    {
                        if (bExportFileCreated)
                        {
                            strMessage = string.Format(m_MessageExportOpened, GetTubeName(tube));
                        }
                        else
                        {
                            strMessage = string.Format(m_MessageExportNoDiskSpace, GetTubeName(tube));
                        }
                    }
                    else
                    {
                        strMessage = string.Format(m_MessageExportNoDiskSpace, GetTubeName(tube));
                    }
                }

                m_listTubeSaveError.Add(strMessage);


                if (dme == null && iore == null)
                {
                    if (m_log.IsFatalEnabled)
                    {
                        m_log.Fatal(e);
                    }
                }
            }
        }

        /// <summary>
        /// 设置管道自定义列，applyAll为true时设置所有的合法管道，返回应用失败的管道列表
        /// </summary>
        /// <param name="listCustomSignal"></param>
        /// <param name="applyAll"></param>
        /// <returns></returns>
        public Dictionary<ITube, List<string>> SetTubeCustomSignal(List<CustomSignalInfo> listCustomSignal, bool applyAll)
        {
            // Applies the custom signals to the current tube, then, with applyAll, to every other
            // tube that has a file. Successful tubes are marked for saving. Tubes that fail map to
            // the signals they lack, and that dictionary is returned.
            Dictionary<ITube, List<string>> dic = new Dictionary<ITube, List<string>>();
            ITube selectTube = base.Current;
            if (selectTube != null)
            {
                bool res = selectTube.SetCustomSignal(listCustomSignal);
                if (res == true)
                {
                    SetTubeTextChangedFlag(selectTube);
                }
                else
                {
                    dic.Add(selectTube, selectTube.GetLackSignal(listCustomSignal));
                }
            }

            if (applyAll)
            {
                List<ITube> listTube = CopyDataList();
                foreach (ITube tube in listTube)
                {
                    if (tube != selectTube && tube.IsHaveFile)
                    {
                        bool res = tube.SetCustomSignal(listCustomSignal);
                        if (res == true)
                        {
                            SetTubeTextChangedFlag(tube);
                        }
                        else
                        {
                            dic.Add(tube, tube.GetLackSignal(listCustomSignal));
                        }
                    }
                }
            }
            return dic;
        }

        /// <summary>
        /// Template保存传入的TUBE列表
        /// </summary>
        /// <param name="listTube"></param>
        /// <param name="formatter"></param>
        /// <param name="stream"></param>
        /// <returns></returns>
        public void Serialize_TemplateTubeNoEventData(List<ITube> listTube, IFormatter formatter, Stream stream)
        {

            // Template layout version 1: a count, then each tube's no-event serialization, with no
            // current UID at the end.
            int nVersion = 1;
            formatter.Serialize(stream, nVersion);
            int nTubeCount = listTube.Count;
            formatter.Serialize(stream, nTubeCount);

            for (int i = 0; i < nTubeCount; i++)
            {
                ITube tube = listTube[i];
                // Notifications are off around each tube, as in Serialize_NoEventData.
                Subject.AllowNotify = false;
                try
                {
                    tube.Serialize_NoEventData(formatter, stream);
                }
                catch (Exception e)
                {
                    CMN_ExceptionMonitor.AddException(e);
                    // The stream holds part of this tube, so the caller is told instead of
                    // writing the rest after it.
                    Subject.AllowNotify = true;
                    throw;
                }
                Subject.AllowNotify = true;
            }
        }

        /// <summary>
        /// 反序列化Template中的Tube列表
        /// </summary>
        /// <param name="listTube"></param>
        /// <param name="formatter"></param>
        /// <param name="stream"></param>
        public void Deserialize_TemplateTubeNoEventData(List<ITube> listTube, IFormatter formatter, Stream stream)
        {
            // Fills the caller's list and does not touch this manager's tubes. Each tube gets the
            // same acquisition fields reset as in Deserialize_NoEventData, but not IsReacquired or
            // GetAttributeFromTubeInfo.
            int nVersion = (int)formatter.Deserialize(stream);
            IsCurrentTubeUIDSerializedVersion = false;
            switch (nVersion)
            {
                case 1:
                    {
                        int nTubeCount = 0;
                        nTubeCount = (int)formatter.Deserialize(stream);
                        for (int i = 0; i < nTubeCount; i++)
                        {
                            ITube tube = EldaTec_Factory.CreateTube();
                            tube.Deserialize_NoEventData(formatter, stream);

                            tube.IsSelected = false;
                            tube.TubeInfo.IsFCSImport = false;
                            tube.TubeInfo.Remarks = String.Empty;
                            tube.TubeInfo.BeginTime = DateTime.MinValue;
                            tube.TubeInfo.EndTime = DateTime.MinValue;
                            tube.TubeInfo.IsRecord = false;

                            listTube.Add(tube);
                        }

                        break;
                    }
                default:
                    {
                        throw new SerializationException("Unreadable data version.");
                    }
            }
        }
        /// <summary>
        /// 删除管道后是否需要设置当前管道
        /// </summary>
        public bool IsNeedSetCurrentTubeAfterDeleteTube
        {
            get;
            set;
        }
        public bool IsCurrentTubeUIDSerializedVersion
        {
            get;
            set;
        }
        public void SetCurrentWithPara(ITube tube, Object parameter)
        {
            // Forces NotifyLoadTubeStart on during the current-change notification, so a load
            // started by an observer sends its start message. The earlier value is restored
            // afterwards.
            bool bOldNotifyLoadTubeStart = NotifyLoadTubeStart;

            NotifyLoadTubeStart = true;
            m_Current = tube;
            this.Notify((int)MSG_DEFINE.MSG_CTG_TUBE_CURRENT_CHANGE, parameter);
            NotifyLoadTubeStart = bOldNotifyLoadTubeStart;
        }

        /// <summary>
        /// 切换当前tube时载入数据
        /// </summary>
        /// <param name="tube"></param>
        /// <returns></returns>
        public bool SetCurrentTubeWithLoad(ITube tube)
        {
            // Notifies with a parameter holding the tube, then loads its data if an observer has
            // not already done so. Returns true when the data was already loaded, otherwise the
            // result of LoadTubeData.
            Msg_Current_Tube_Parameter messageCurrentTubeParameter = new Msg_Current_Tube_Parameter();
            messageCurrentTubeParameter.Tube = tube;
            SetCurrentWithPara(tube, messageCurrentTubeParameter);

            if (tube.IsLoadData == false)
            {
                return LoadTubeData(tube);
            }

            return true;
        }
        public ITube CollectTube
        {
            get { return m_CollectTube; }
            set
            {
                // Detaches from the old tube and attaches to the new one, so Update forwards only
                // the collect tube's messages. The new tube is registered with the load manager,
                // and SPECIAL_TUBE is sent with the new value, which may be null.
                if (m_CollectTube != null)
                {
                    m_CollectTube.Detach(this);
                }

                m_CollectTube = value;

                if (m_CollectTube != null)
                {
                    m_CollectTube.Attach(this);
                    m_tubeLoadManage.UseTube(m_CollectTube);
                }

                this.Notify((int)MSG_DEFINE.MSG_CTG_TUBE_SPECIAL_TUBE, m_CollectTube);
            }
        }

        /// <summary>
        /// 判断是否需要计算：采集管道为非当前管道时不计算
        /// </summary>
        /// <param name="tube"></param>
        /// <returns></returns>
        public bool IsNeededCalc(ITube tube)
        {
            //采集管道为非当前管道
            if (m_CollectTube == tube && base.Current != tube)
            {
                // False only when the tube is the collect tube and not the current tube.
                return false;
            }

            return true;
        }

        public GetGroupIDByTube GetGroupIDByTube { get; set; }

        /// <summary>
        /// Returns 0 when no delegate is set.
        /// </summary>
        public UInt32 GetGroupID(ITube tube)
        {
            if (this.GetGroupIDByTube != null)
            {
                return this.GetGroupIDByTube(tube);
            }

            return 0;
        }

        /// <summary>
        /// 根据工作表ID找到管道
        /// </summary>
        /// <param name="worksheetID"></param>
        /// <returns></returns>
        public List<ITube> GetTubeByWorksheetID(UInt32 worksheetID)
        {
            List<ITube> listTube = new List<ITube>();
            if (this.GetGroupIDByTube != null)
            {
                // Returns an empty list when no delegate is set; otherwise it returns the tubes
                // the delegate maps to worksheetID.
                listTube = this.FindAll(item => worksheetID == this.GetGroupIDByTube(item));
            }

            return listTube;
        }
        public ITubeLoadManage TubeLoadManage
        {
            get { return m_tubeLoadManage; }
            set { m_tubeLoadManage = value; }
        }

        public AllowLoadTubeFun AllowLoadTubeCallback { get; set; }

        public ITubeFileManage TubeFileManage
        {
            get { return m_tubeFileManage; }
            set { m_tubeFileManage = value; }
        }

        public bool IsExperimentImportExportMode
        {
            get { return m_isExperimentImportExportMode; }
            // Swaps the two file managers only when the value actually changes. Entering the mode
            // clears the manager that becomes active; leaving it brings back the normal manager
            // with its records intact. For example, false to true activates the reserve and clears
            // it, and true to false restores the original.
            set
            {
                //如果模式改变 swap type
                if (m_isExperimentImportExportMode != value)
                {
                    ITubeFileManage tubeFileManage = m_tubeFileManage;
                    m_tubeFileManage = m_tubeFileManageImportExportMode;
                    m_tubeFileManageImportExportMode = tubeFileManage;

                    if (value == true)
                    {
                        //进入导入导出模式就清除
                        m_tubeFileManage.Clear();
                    }
                }

                m_isExperimentImportExportMode = value;
            }
        }

        public OperateMode OperateMode { get; set; }

        public string GetTubeName(ITube tube)
        {
            // Panel mode shows the composite name; otherwise the plain tube name is used.
            if (IsPanelMode)
            {
                return tube.CompositeName;
            }

            return tube.Name;
        }

		public string GetTubeShowName(ITube tube)
		{
            // The composite name is used only in panel mode together with Summit operation.
            if (IsPanelMode && OperateMode == OperateMode.Summit)
            {
                return tube.CompositeName;
            }
            return tube.Name;
        }

		public override void Copy(IDataManage<ITube> dataManageRef)
		{
			// dataManageRef must also be an ITubeManage, because the cast result is used without a
			// null check.
			base.Copy(dataManageRef);
			ITubeManage dataManage = dataManageRef as ITubeManage;
            IsCurrentTubeUIDSerializedVersion = dataManage.IsCurrentTubeUIDSerializedVersion;
        }

        public object CurrentObject { get; set; }

        public List<CTG_Property> TubeProperties
        {
            get
            {
                // Each read builds new property objects bound to this manager.
                return new List<CTG_Property>() 
                {
                    new CTG_TubeName(){TubeManage = this},
                    new CTG_TubeSampleID(){TubeManage = this},
                    new CTG_TubeTestBy(){TubeManage = this},
                    new CTG_TubeTestTime(){TubeManage = this},
                    new CTG_TubeReviewedBy(){TubeManage = this},
                    new CTG_TubeReviewedDate(){TubeManage = this},
                    new CTG_TubeReviewedComment(){TubeManage = this},
                    new CTG_TubeAnalyzedBy(){TubeManage = this},
                    new CTG_TubeAnalyzedDateTime(){TubeManage = this}
                };
            }
        }

        /// <summary>
        /// Moves the tube's current data file into the hidden re-acquire folder as
        /// "&lt;UID&gt;_&lt;n&gt;.fcs", writes the tube's data back to the original path, marks the
        /// tube re-acquired and locks the file. The data is unloaded before the move and the tube
        /// is registered as unloaded.
        /// </summary>
        public void BackupFCSFile(ITube tube)
        {
            //1 创建一个文件夹，如果没有
            String backupPath = TubeSavePath + "\\" + ReacquireFilePath;
            if(!Directory.Exists(backupPath))
            {
                DirectoryInfo di = Directory.CreateDirectory(backupPath);
                di.Attributes = FileAttributes.Hidden;
            }
            //2 查找已经备份的文件，以备份文件个数+1 的规则生成备份文件名字
            string searchPattern = String.Format(SearchPattern, tube.UID);
            // n is the count of matching entries plus one. If that name is already taken, the
            // first free number from 1 is used, so "u_3.fcs" being taken leads to trying u_1, u_2
            // and so on.
            String[] backupedFiles = Directory.GetFiles(backupPath,
                searchPattern, SearchOption.TopDirectoryOnly);
            int backupNumber = backupedFiles.Length + 1;
            string newFile = String.Format(@"{0}\{1}_{2}.fcs", backupPath, tube.UID, backupNumber);
            if(File.Exists(newFile))
            {
                //从1开始查找未被使用的文件名
                backupNumber = 1;
                while (true)
                {
                    newFile = String.Format(@"{0}\{1}_{2}.fcs", 
                        backupPath, tube.UID, backupNumber++);
                    if (!File.Exists(newFile))
                    {
                        break;
                    }
                }
            }

            //3  把数据文件加以备份同时释放
            string fileName = tube.GetTubeFileName(m_isPanelMode);
            // Uses the current naming, not the summary name, for the file moved aside and
            // rewritten.
            string srcFile = m_TubeSavePath + "\\" + fileName;
            
            // Unlocked before the file is moved and rewritten; locked again at the end.
            UnlockTubeFile(tube);
            //数据加载过进行释放
            bool needUnload = tube.IsLoadData;
            if (needUnload)
            {
                tube.UnloadData();
                m_tubeLoadManage.UnloadTube(tube);
            }

            //备份文件
            File.Move(srcFile, newFile);

            tube.IsLoadData = true;

            //4 重写当前文件
            
            tube.Save(srcFile);

            //规则：IsReacquire属性为true时，文件不能删除但可以重写
            tube.IsReacquired = true;
            // A re-acquired tube's file may be overwritten but not deleted.
            LockTubeFile(tube, srcFile);

        }

        public void SwitchFCSFile(ITube tube, TubeInfo tubeInfo, string strFCSFile)
        {
            
            // Swaps a re-acquired file with the tube's current file. The current T.fcs goes to
            // "<chosen>.Backup", the chosen file becomes T.fcs, and the .Backup takes the chosen
            // file's name. The tube's name, sample number and location are written into the
            // swapped-in file when they differ, the tube is reloaded or its info refreshed, and
            // the save flag and re-acquired flag are recomputed.
            string fileName = tube.GetTubeFileName(m_isPanelMode);
            string srcFile = m_TubeSavePath + "\\" + fileName;
            
            UnlockTubeFile(tube);

            // Kept so a change in sample number made by the swap can be detected below.
            string sampleNo = tube.SampleNO;

            //如果载入过释放
            bool needUnload = tube.IsLoadData;
            if (needUnload)
            {
                tube.UnloadData();
                m_tubeLoadManage.UnloadTube(tube);
            }


            //如果已有文件，暂时移走
            bool hasFile = File.Exists(srcFile);
            // The temporary ".Backup" name lets both files trade places without overwriting
            // either.
            if (hasFile)
            {
                File.Move(srcFile, strFCSFile + ".Backup");
            }

            //备份文件移动
            File.Move(strFCSFile, srcFile);

            // The earlier current file now takes the chosen file's name in the re-acquire folder.
            if (hasFile)
            {
                File.Move(strFCSFile + ".Backup", strFCSFile);
            }

            //修改数据文件中的Name，并存盘
            if (
                !string.Equals(tube.TubeSummaryInfo.Name, tubeInfo.Name, StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(tube.TubeSummaryInfo.SampleNO, tubeInfo.SampleNo, StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(tube.Location, tubeInfo.Location, StringComparison.OrdinalIgnoreCase)
            )
            {
                // The swapped-in file takes the tube's identity, so its text is rewritten with the
                // tube's name, sample number, file name and location.
                tubeInfo.Name = tube.TubeSummaryInfo.Name;
                tubeInfo.SampleNo = tube.TubeSummaryInfo.SampleNO;
                tubeInfo.DataFile = tube.GetTubeFileName(IsPanelMode);
                tubeInfo.Location = tube.Location;
                SaveTubeInfo(tubeInfo, srcFile);
            }

            //释放了文件一定要根据新文件重新加载
            if(needUnload || !tube.IsHaveFile)
            {
                // A tube that was loaded, or had no file, gets the new TubeInfo and is reloaded
                // from the new file when AllowLoadTubeCallback permits.
                tube.IsHaveFile = true;
                tube.TubeInfo = tubeInfo;
                if (AllowLoadTubeCallback != null)
                {

                    if (AllowLoadTubeCallback(tube) == true)
                    {
                        Notify((int)MSG_DEFINE.MSG_CTG_TUBE_LOAD_START);
                        tube.Load(srcFile);
                        m_tubeLoadManage.LoadTube(tube);
                        Notify((int)MSG_DEFINE.MSG_CTG_TUBE_LOAD_END);
                    }
                    else
                    {
                        // When the callback refuses, only the text info is read and the signal
                        // list rebuilt; the data stays unloaded.
                        tube.TubeInfo = tube.LoadTubeInfo(srcFile);
                        tube.ComposeListSignal();
                    }
                }
            } else
            {
                //不释放直接把信息替换过去
                tube.TubeInfo = tube.LoadTubeInfo(srcFile);
                // For a tube that was not loaded, only the text info and signals are refreshed
                // from the new file.
                tube.ComposeListSignal();
            }

            // The summary's event count follows the swapped-in data.
            tube.TubeSummaryInfo.EventCount = tube.TubeInfo.Total;
            
            //样本号有变化则存盘
            if(! string.Equals(sampleNo, tube.TubeInfo.SampleNo, StringComparison.OrdinalIgnoreCase))
            {
                // A different sample number in the new file means the tube's own value is put back
                // and the text is marked for saving.
                tube.SampleNO = sampleNo;
                //触发存盘
                tube.IsTextChanged = true;
            }else
            {
                tube.IsTextChanged = false;
            }

            //IsReacquire属性和文件存不存在有关系
            tube.IsReacquired = IsExistReacquiredFiles(tube);

            // The swapped-in file is locked, and observers get SWITCH_FCSFILE.
            LockTubeFile(tube, srcFile);
            tube.Notify((int)MSG_DEFINE.MSG_CTG_TUBE_SWITCH_FCSFILE);
        }

        private int SaveTubeInfo(TubeInfo tubeInfo, string strTubePath)
        {
            // Writes only the text part of the FCS file from tubeInfo; the return code from
            // WriteFcsText is passed back.
            CMN_FCS.FCS fcs = new CMN_FCS.FCS();
            IFCSConvert cvt = CTG_FCSConvert_Factory.CreateFCSConvert();
            cvt.ConvertTubeToFcs(fcs, tubeInfo);
            return fcs.WriteFcsText(strTubePath);
        }

        public Dictionary<string, TubeInfo> SearchFCSFile(ITube tube)
        {
            // Maps each re-acquired file of the tube, by full path, to its TubeInfo. Files whose
            // stored UID differs ordinally from the tube's UID are left out, because the pattern
            // match on the file name alone is not trusted.
            Dictionary<string, TubeInfo> infos = new Dictionary<string, TubeInfo>();

            string backupPath = TubeSavePath + "\\" + ReacquireFilePath;
            if (Directory.Exists(backupPath))
            {
                string searchPattern = String.Format(SearchPattern, tube.UID);
                string[] backupFiles = Directory.GetFiles(backupPath,
                    searchPattern, SearchOption.TopDirectoryOnly);
                // A throwaway tube carrying only the name and UID is used to read each file, so
                // the real tube's state is not touched.
                ITube temp = new CTG_Tube();
                temp.TubeSummaryInfo.Name = tube.Name;
                temp.TubeSummaryInfo.UID = tube.UID;
                TubeInfo info;
                foreach (string backupFilePath in backupFiles)
                {
                    info = temp.LoadTubeInfo(backupFilePath);
                    if(String.Equals(info.UID, tube.UID, StringComparison.Ordinal))
                    {
                        infos.Add(backupFilePath, info);
                    }
                }
            }

            return infos;
        }

        /// <summary>
        /// 拷贝重采集文件到实验路径
        /// </summary>
        /// <param name="experimentPath"></param>
        public void CopyReacquiredFiles(string experimentPath)
        {
            // Copies every FCS file of the re-acquire folder into a same-named hidden subfolder of
            // experimentPath, overwriting existing copies. Each destination path is made by
            // replacing the folder prefix in the source path.
            string backupPath = TubeSavePath + "\\" + ReacquireFilePath;
            
            if (Directory.Exists(backupPath))
            {
                string destBackupPath = experimentPath + "\\" + ReacquireFilePath;
                if (!Directory.Exists(destBackupPath))
                {
                    DirectoryInfo di = Directory.CreateDirectory(destBackupPath);
                    di.Attributes = FileAttributes.Hidden;
                }

                string[] backupFiles = Directory.GetFiles(backupPath,
                    CopyPattern, SearchOption.TopDirectoryOnly);
                string dest;
                foreach (string backupFile in backupFiles)
                {
                    dest = backupFile.Replace(backupPath, destBackupPath);
                    File.Copy(backupFile, dest, true);
                }
            }
        }
        public bool IsExistReacquiredFiles(ITube tube)
        {
            // True when the re-acquire folder holds at least one file matching this tube's UID
            // pattern.
            string backupPath = TubeSavePath + "\\" + ReacquireFilePath;
            if (Directory.Exists(backupPath))
            {
                string searchPattern = String.Format(SearchPattern, tube.UID);
                string[] backupFiles = Directory.GetFiles(backupPath,
                    searchPattern, SearchOption.TopDirectoryOnly);
                return backupFiles.Length > 0;
            }

            return false;
        }

        /// <summary>
        /// 删除Tube的重采集文件
        /// </summary>
        /// <param name="tube"></param>
        public void DeleteReacquiredFiles(ITube tube)
        {
            // Deletes every file matching the tube's UID pattern. Exceptions go to the caller.
            string backupPath = TubeSavePath + "\\" + ReacquireFilePath;
            if (Directory.Exists(backupPath))
            {
                string searchPattern = String.Format(SearchPattern, tube.UID);
                string[] backupFiles = Directory.GetFiles(backupPath,
                    searchPattern, SearchOption.TopDirectoryOnly);

                foreach(string backupFile in backupFiles)
                {
                    if (File.Exists(backupFile))
                    {
                        File.Delete(backupFile);
                    }
                }
            }
        }

        public List<ITube> SearchTube(string sampleID, string tubeName, DateTime fromDate, DateTime endDate)
        {
            // Search terms are looked for inside upper-cased sample numbers and names, so callers
            // pass upper-case text. Null or whitespace means no filter.
            List<ITube> listTube = new List<ITube>();

            foreach(ITube tube in CopyDataList())
            {
                if (string.IsNullOrWhiteSpace(sampleID) || tube.SampleNO.ToUpperInvariant().IndexOf(sampleID) >= 0)
                {
                    if (string.IsNullOrWhiteSpace(tubeName) || tube.Name.ToUpperInvariant().IndexOf(tubeName) >= 0)
                    {
                        //开始结束日期都存在
                        if (fromDate > DateTime.MinValue && endDate > DateTime.MinValue)
                        {
                            // DateTime.MinValue means no bound. Both bounds are inclusive on the
                            // date part, so a tube taken late on endDate's day still matches.
                            if (tube.DateTime.Date < fromDate)
                            {
                                continue;
                            }
                            if (tube.DateTime.Date > endDate)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            //开始日期存在
                            if (fromDate > DateTime.MinValue && tube.DateTime.Date < fromDate)
                            {
                                continue;
                            }

                            //结束日期存在
                            if (endDate > DateTime.MinValue && tube.DateTime.Date > endDate)
                            {
                                continue;
                            }
                        }

                        listTube.Add(tube);
                    }
                }
            }

            return listTube;
        }

        /// <summary>
        /// 在列表中替换管道Tube
        /// </summary>
        /// <param name="listTubeSrc"></param>
        /// <param name="listTubeDest"></param>
        /// <returns></returns>
        public bool ReplaceTube(List<ITube> listTubeSrc, List<ITube> listTubeDest)
        {
            // Replaces tubes pairwise by position, without notifications. The current tube follows
            // its replacement. Lists of different lengths change nothing and return false.
            int nSrc = listTubeSrc.Count;
            int nDest = listTubeDest.Count;
            if (nSrc == nDest)
            {
                if (m_Current != null)
                {
                    int nIndex = listTubeSrc.IndexOf(m_Current);
                    if (nIndex >= 0)
                    {
                        m_Current = listTubeDest[nIndex];
                    }
                }
                for (int i = 0; i < nSrc; i++)
                {
                    ITube prevTube = listTubeSrc[i];
                    ITube tube = listTubeDest[i];
                    // The index is read before the old tube is removed, so the new tube takes
                    // exactly the old tube's slot.
                    int index = IndexOf(prevTube);
                    DeleteWithoutNotify(prevTube);
                    InsertWithoutNotify(index, tube);
                }

                return true;
            }

            return false;
        }

        private int GetTubeIndex(ITube tube)
        {
            return IndexOf(tube);
        }

        /// <summary>
        /// 手动修改管道名称后通过自动编号功能修改其后所有管道名称
        /// </summary>
        /// <param name="tube"></param>
        public void ModifyTubeNameByAutoNumbering(ITube tube)
        {
            // Keeps the names of the edited tube and every tube before it. Each later tube gets
            // the next free auto-number from the edited name. For [A1, B5, C, D] with index 1
            // renamed to "X07": C becomes "X08", and D, starting again from "X07" with X08 taken,
            // becomes "X09".
            List<string> modifyedTubes = new List<string>();
            List<ITube> changedTubes = new List<ITube>();
            //取该管道及之前的所有管道名称
            int tubeIndex = GetTubeIndex(tube);
            for (int i = 0; i < tubeIndex + 1; ++i)
            {
                modifyedTubes.Add(GetDatabyIndex(i).Name);
            }

            //自动修改后面的管道名称
            for (int i = tubeIndex + 1; i < DataCount; ++i)
            {
                string name = GenerateNewTubeNameByAutoNumbering(tube.Name, modifyedTubes);
                ITube tubeTmp = GetDatabyIndex(i);
                // Only tubes whose name actually changes are marked for saving and reported.
                if (!string.Equals(tubeTmp.Name, name, StringComparison.Ordinal))
                {
                    tubeTmp.Name = name;
                    SetTubeTextChangedFlag(tubeTmp);
                    changedTubes.Add(tubeTmp);
                }
                // Each assigned name joins the used list, so the next tube skips it.
                modifyedTubes.Add(name);
            }
            // TUBENAME_CHANGE is sent once, with every changed tube, and only when something
            // changed.
            if (changedTubes.Count > 0)
            {
                Notify((int)MSG_DEFINE.MSG_CTG_TUBE_TUBENAME_CHANGE, changedTubes);
            }
        }

        /// <summary>
        /// 是否删除样本中的管道
        /// </summary>
        public bool DeleteTubeInSample { get; set; }

        /// <summary>
        /// Orders tubes by the position of their name in ListTubeSort, ignoring case. Names not in
        /// the list sort after names that are.
        /// </summary>
        class TubeComparer : IComparer<ITube>
        {
            public List<String> ListTubeSort;
            /// <summary>
            /// Linear search ignoring case; -1 means the name is absent.
            /// </summary>
            private int FindIndex(List<string> ListTubeSort, string tubeName)
            {
                for (int i = 0; i < ListTubeSort.Count; i++)
                {
                    string str = ListTubeSort[i];
                    if (string.Equals(str, tubeName, StringComparison.OrdinalIgnoreCase))
                        return i;
                }
                return -1;
            }

            /// <summary>
            /// With list ["B", "A"], B has index 0 and A index 1, so B sorts first.
            /// </summary>
            public int Compare(ITube tube1, ITube tube2)
            {
                int index1 = FindIndex(ListTubeSort, tube1.Name);
                int index2 = FindIndex(ListTubeSort, tube2.Name);

                if (index1 != -1 && index2 != -1)
                {
                    if (index1 < index2)
                    {
                        return -1;
                    }
                    else if (index1 > index2)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    // When only one name is in the list, the listed tube comes first.
                    if (index1 == -1)
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
        }
    }
}
