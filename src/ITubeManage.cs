/*
 * Manages the whole set of tubes. It stores them as an IDataManage<ITube>, keeps a current tube,
 * and creates, copies, loads, saves, finds and orders tubes. It also runs FCS import and export
 * and custom-channel setup across many tubes at once. Because it is both ISubject and IObserver,
 * it can receive notifications and send them, and SetTubesObserver takes a second ITubeManage for
 * that wiring. Memory-aware loading goes to the ITubeLoadManage in TubeLoadManage, and file
 * bookkeeping to the ITubeFileManage in TubeFileManage. Progress, error lists and hints go out
 * through delegate properties.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CMN_DataManage;
using CMN_FCS;
using CommonDefinition;
using CTG_FCSConvert;
using CTG_ReportElement_RDC;
using CTG_Signal_RDC;
using CTG_Tube_RDC;

namespace EldaTec
{
    /// <summary>
    /// 显示进度
    /// </summary>
    /// <param name="strTitle"></param>
    /// <param name="nCount"></param>
    public delegate void ShowProcess(string strTitle, int nCount);
    /// <summary>
    /// 显示设置自定义hint
    /// </summary>
    /// <param name="dictionaryTubeFailed"></param>
    public delegate void ShowSetCustomSignal(
        Dictionary<ITube, List<string>> dictionaryTubeFailed, bool noFail);
    /// <summary>
    /// 显示载入Tube错误
    /// </summary>
    /// <param name="ListTubeLoadErrorMessage"></param>
    public delegate void ShowLoadTubeErrorHandle(List<string> ListTubeLoadErrorMessage);
    #region
    /// <summary>
    /// ShowReleaseTubeErrorHandle has the same shape as ShowLoadTubeErrorHandle: it receives a list
    /// of message strings.
    /// </summary>
    public delegate void ShowReleaseTubeErrorHandle(List<string> ListTubeReleaseErrorMessage);
    #endregion
    #region
    /// <summary>
    /// IDataManage&lt;ITube&gt; supplies the generic storage members. The pattern interfaces make
    /// the manager observable, an observer and time-stamped, all in one object.
    /// </summary>
    public interface ITubeManage : CMN_DataManage.IDataManage<ITube>, CMN_Patterns.Observer.ISubject, CMN_Patterns.Observer.IObserver, CMN_Patterns.TimeStamp.ITimeStamp
    {
        #region 与实验交互数据
        /// <summary>
        /// 创建一个tube
        /// </summary>
        /// <param name="tube"></param>
        /// <returns></returns>
        ITube CopyTube(ITube tube, bool bCopyData);
        /// <summary>
        /// This overload also takes the name the copy is to get.
        /// </summary>
        ITube CopyTube(ITube tube, bool bCopyData, string tubeName);
        /// <summary>
        /// 加载Tube数据
        /// 装载，反序列化数据，状态设置，消息
        /// </summary>
        /// <param name="tube">需要载入的Tube</param>
        /// <param name="sendLoadFailedMsg">是否发送本函数中的提示消息（主要用于外面可以发送某些更友好的消息时）</param>
        /// <returns>数据是否成功载入</returns>
        bool LoadTubeData(ITube tube, bool sendLoadFailedMsg);
        /// <summary>
        /// 加载Tube数据
        /// </summary>
        /// <param name="tube">需要载入的Tube</param>
        /// <returns>数据是否成功载入</returns>
        /// 要求装载失败，还应留在Tube列表中
        bool LoadTubeData(ITube tube);
        bool IsCurrentTubeUIDSerializedVersion { get; set; }
        /// <summary>
        /// UnloadTubeData returns a bool, unlike ITubeLoadManage.UnloadTube, which returns nothing.
        /// </summary>
        bool UnloadTubeData(ITube tube);//采集或者报表打印界面清空Tube
        #endregion
        /// <summary>
        /// IsNeedSave is declared both here and on ITubeFileManage, each taking the tube to ask
        /// about.
        /// </summary>
        bool IsNeedSave(ITube tube);
        /// <summary>
        /// 将当前Tube保存至文件
        /// </summary>
        /// <returns>是否存储成功</returns>
        bool SaveTube(ITube tube);
        bool SaveTubeNameChangedToFile(ITube tube);
        /// <summary>
        /// 保存Tube的文本属性
        /// 括号 blue Tube属性内容更改(未知信息)【*】（例：***）
        /// </summary>
        /// <param name="tube"></param>
        void SetTubeTextChangedFlag(ITube tube);
        string TubeSavePath
        {
            get;
            set;
        }//用户设置文件保存路径
        /// <summary>
        /// 产生新Tube名称
        /// </summary>
        /// <returns></returns>
        string GenerateNewTubeName(uint groupID = 0);

        /// <summary>
        /// GenerateNewFCSTubeName starts from a given name. GenerateNewTubeName above takes a group
        /// ID instead and uses group 0 when called with no argument.
        /// </summary>
        string GenerateNewFCSTubeName(string strTubeName);
        /// <summary>
        /// bCalcData defaults to true, so a plain TubeSynchronization(src) call includes
        /// calculation unless false is passed.
        /// </summary>
        bool TubeSynchronization(ITubeManage tubeManageSrc, bool bCalcData = true);
        void SetSelectTube(List<ITube> listTube);
        void SetSaveAsFlag();
        /// <summary>
        /// The Recover pair uses a standard IFormatter over a Stream. Deserialize_Recover therefore
        /// needs a compatible formatter reading data written by Serialize_Recover, in the same
        /// order.
        /// </summary>
        void Deserialize_Recover(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream);
        void Serialize_Recover(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream);
        #region 荧光通道和染料对应关系
        /// <summary>
        /// 设置荧光通道和染料对应关系
        /// </summary>
        /// <param name="dicFluorescent"></param>
        void SetFluorescentChannelName(Dictionary<EnumChannelDefine, string> dicFluorescent, bool bApplySameType); //原来string不够灵活导致命令名强制写入name设置。可以正确运行
		/// <summary>
		/// 设置荧光通道和设置项
		/// </summary>
		/// <param name="dicFluorescent"></param>
        void SetFluorescentChannel(Dictionary<EnumChannelDefine, List<object>> dicFluorescent, bool bApplySameType);
        /// <summary>
        /// These three methods mirror the ITube methods of the same shape and add bApplySameType.
        /// The one taking string values is named SetFluorescentChannelName here.
        /// </summary>
        void SetChannelLabel(Dictionary<EnumChannelDefine, List<object>> dicFluorescent, bool bApplySameType);
        #endregion
        /// <summary>
        /// 多Tube模式
        /// </summary>
        bool IsMultiTubeMode { get; set; }
        /// <summary>
        /// 当前仅为一个Tube
        /// </summary>
        bool IsSingleTube { get; set; }
        /// <summary>
        /// 合并标本图
        /// </summary>
        int RangeSystemMax { get; set; }
        /// <summary>
        /// 通用格式限制
        ///Tube编号格式非法，请输入：*
        /// </summary>
        string TubeNameFormat { get; set; }
        /// <summary>
        /// 保存导入的FCS文件后，将UID备份的Tube文件再存储，增加复采次数
        /// </summary>
        /// <returns>变更名称的Tube列表</returns>
        List<ITube> RenameToTubeUIDFile();
        /// <summary>
        /// RenameToTubeFile takes a List&lt;ITube&gt;, the same type RenameToTubeUIDFile returns,
        /// so the result of one can be passed to the other.
        /// </summary>
        void RenameToTubeFile(List<ITube> listTubeChangeName);
        #region 省内存
        /// <summary>
        /// 序列化Tube信息和计算信息
        /// </summary>
        /// <param name="formatter"></param>
        /// <param name="stream"></param>
        /// 考虑四道兼容性,必须把Command和Computed写进文件
        void Serialize_NoEventData(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream);
        /// <summary>
        /// 反序列化Tube信息和计算信息
        /// </summary>
        /// <param name="formatter"></param>
        /// <param name="stream"></param>
        /// 考虑4道兼容
        void Deserialize_NoEventData(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream);

        /// <summary>
        /// These settings sit beside ITubeLoadManage, which has its own UnloadUsedTube and a long
        /// LimitMemorySize.
        /// </summary>
        int LoadTubeCount { get; set; }          // 设定装载Tube个数 
        bool UnloadUsedTube { get; set; }       // 卸载已使用Tube
        long TubeMemoryUpperLimit { get; set; }  // 设置小于${TmpDir}分区最大空闲内存的20%
        GetUsedTubesFun GetUsedTubes { get; set; }
        /// <summary>
        /// 保存加载成功的Tube列表
        /// </summary>
        bool ReloadUsedTube(List<ITube> loadedTubes);
        bool ReloadTube(List<ITube> loadedTubes);
        /// <summary>
        /// 需要加载文本Tube必须加载数据
        /// </summary>
        List<ITube> RecordNeedLoadedTubes();
        /// <summary>
        /// Both Record methods return List&lt;ITube&gt;, the type that ReloadUsedTube and
        /// ReloadTube take as loadedTubes.
        /// </summary>
        List<ITube> RecordLoadedTubes();
        GetUsedTubesWithCountFun GetUseTubesWithCount { get; set; }
        #endregion

        #region 管理测试
        /// <summary>
        /// 获得保存列表
        /// 保存路径 / 样本编号 / 管编号
        /// </summary>
        List<string> ListTubeSaveError { get; }
        /// <summary>
        /// 判断是否含有Tube名称
        /// </summary>
        /// <param name="strTubeName"></param>
        /// <returns></returns>
        bool IsHaveTubeName(string strTubeName);
        /// <summary>
        /// 判断是否含有样本号
        /// </summary>
        /// <param name="strSampleID"></param>
        /// <returns></returns>
        bool IsHaveSampleID(string strSampleID);
        /// <summary>
        /// 判断是否含有Tube文件路径
        /// </summary>
        /// <param name="strTubeFilePath"></param>
        /// <returns></returns>
        bool IsHaveTubeFilePath(string strTubeFilePath);

        /// <summary>
        /// 获得含有路径的Tube列表
        /// </summary>
        /// <returns></returns>
        List<string> LoadSavedTubePath();

        /// <summary>
        /// 判断Tube是否存在
        /// </summary>
        /// <param name="strTubeName"></param>
        /// <param name="groupID"></param>
        /// <returns></returns>
        bool IsExistTube(string strTubeName, uint groupID);
        /// <summary>
        /// 寻找Tube
        /// </summary>
        /// <param name="strTubeName"></param>
        /// <returns></returns>
        /// 注意：目前不能很好的移Worksheet跳转
        ITube FindTube(string strTubeName);
        /// 注意效率
        bool IsHaveTubeName(uint objectID, string tubeName);
        /// <summary>
        /// 查看Tube是否存在
        /// </summary>
        /// <param name="strTubeName">管名</param>
        /// <returns>bool结果信息</returns>
        bool IsExistTube(uint objectID);
        /// <summary>
        /// 找到上一个管
        /// </summary>
        /// <param name="objectID">管名</param>
        /// <returns>管的对象</returns>
        ITube FindPreviousTube(uint objectID);
        /// <summary>
        /// 找到下一个管
        /// </summary>
        /// <param name="objectID">管名</param>
        /// <returns>管的对象</returns>
        ITube FindNextTube(uint objectID);
        /// <summary>
        ///  校验当前坏的Tube
        /// </summary>    
        ITube NextTube();
        /// <summary>
        /// 按照指定tube名称表排序
        /// </summary>
        /// <param name="listTubeSort">tube名称表</param>
        void SortTube(List<string> listTubeSort);
        #endregion

        #region FCS导出导入
        /// <summary>
        /// 批量导出tube文件为FCS文件到指定目录
        /// </summary>
        /// <param name="strFilePath">指定目录</param>
        void ExportAllTubeFCSFile(string strFilePath, FCSConvertConfig fCSConvertConfig);
        /// <summary>
        /// 导出tube文件为FCS文件到指定目录下的指定文件
        /// </summary>
        /// <param name="strFilePath">指定目录下的指定文件</param>
        /// <param name="info"></param>
        void ExportTubeToFile(string strFilePath, TubeInfo tubeInfo, FCSConvertConfig fCSConvertConfig);

        /// <summary>
        /// 导入FCS文件创建Tube文件
        /// </summary>
        /// <param name="strFilePaths">导入的FCS文件地址</param>
        /// <param name="sampleID">是否使用当前样本编号</param>
        /// <param name="isGrouping">是否独立标本</param>
        /// <param name="isReport">待追加的报告</param>
        Dictionary<string, string> ImportFCSFile(string[] strFilePaths, string sampleID,uint groupID, bool isReport);

        /// <summary>
        /// 导入FCS文件到指定的Tube中
        /// </summary>
        /// <param name="strFilePath">导入的FSC文件</param>
        /// <param name="tube">导入文件的Tube</param>
        void ImportFCSFileToTube(string strFilePath, ITube tube);

        /// <summary>
        /// 重复要导出的Tube集合
        /// </summary>
        System.Collections.Hashtable HTTubeExportDuplicate { get; }
        SetTubeInfo WorksheetItemSetTubes { get; set; }
        /// <summary>
        /// 返回上一个管
        /// </summary>
        /// <param name="tubeName"></param>
        /// <returns></returns>
        ITube FindPreviousTube(string tubeName);
        /// <summary>
        /// 返回下一个管
        /// </summary>
        /// <param name="tubeName"></param>
        /// <returns></returns>
        ITube FindNextTube(string tubeName);
        /// <summary>
        /// 完整性检查
        /// </summary>
        bool CheckTubeIntegrity();

        void SetTubesObserver(ITubeManage attachTubeManage);
        #endregion
        #region 失败批处理
        /// <summary>
        /// Both error callbacks are settable and receive message lists. CheckShowLoadTubeError
        /// takes no arguments, so the messages it handles must already be held by the manager.
        /// </summary>
        ShowLoadTubeErrorHandle ShowLoadTubeError
        {
            get; set;
        }
        ShowReleaseTubeErrorHandle ShowReleaseTubeError
        {
            get; set;
        }
        #endregion
        #region 信息不一致批处理
        void CheckShowLoadTubeError();
        #endregion
        /// <summary>
        /// RegexTubeName sits beside the TubeNameFormat string. A Regex cannot change its pattern
        /// after construction, so a new pattern means assigning a new object.
        /// </summary>
        System.Text.RegularExpressions.Regex RegexTubeName { get; set; }
        /// <summary>
        /// 获得导入失败的Tube列表
        /// </summary>
        List<string> ListTubeImportError { get; }

        /// <summary>
        /// LockAllTubeFiles and UnlockAllTubeFiles are a pair that takes no arguments and acts on
        /// all tube files at once.
        /// </summary>
        void LockAllTubeFiles();
        void UnlockAllTubeFiles();
        /// <summary>
        /// 判断文件夹是否存在与Tube同名的文件
        /// </summary>
        /// <param name="tubeName"></param>
        /// <returns></returns>
        bool IsHaveSameNameFile(string tubeName);
        bool NotifyLoadTubeStart { get; set; }
        bool NotifyLoadTubeForExportFCS { get; set; }

        /// <summary>
        /// parameter defaults to null. SetCurrentWithPara takes the same tube-and-object pair with
        /// no default, and SetCurrentTubeWithLoad returns a bool.
        /// </summary>
        void SetCurrentTubeWithoutLoad(ITube tube, object parameter = null);

        #region 增加Gate、导出Gate事件
        /// <summary>
        /// These overloads mirror the gate export overloads on ITube, with the tube added as the
        /// first argument.
        /// </summary>
        void ExportTubeToFCSFile(ITube tube, string strFilePath, CMN_FCS.FCS fcs,
            Compute.VListFilterSection listGateFilterSection,
            CTG_FCSConvert.FCSConvertConfig fCSConvertConfig);
        void ExportTubeToFCSFile(ITube tube, string strFilePath, CMN_FCS.FCS fcs, 
            List<SignalInfo> ListExportSignal, Compute.VListInt ListExportSignalIndex,
            Compute.VListFilterSection listGateFilterSection,
            CTG_FCSConvert.FCSConvertConfig fCSConvertConfig, bool isAllEventsGate);
        #endregion
        /// <summary>
        /// bNeedSynchronization defaults to true, so calling SetCurrentTubeToNull() with no
        /// argument requests synchronization.
        /// </summary>
        void SetCurrentTubeToNull(bool bNeedSynchronization = true);
        void SetCurrentTubeNoNotifyMessage(ITube tube);

        /// <summary>
        /// The returned Dictionary&lt;ITube, List&lt;string&gt;&gt; matches the first parameter of
        /// ShowSetCustomSignal, so the result can be passed straight to that callback.
        /// </summary>
        Dictionary<ITube, List<string>> SetTubeCustomSignal(
            List<CustomSignalInfo> listCustomSignal, bool applyAll);

        //增加收集报表模板中Tube序列化与反序列化的方法
        void Serialize_TemplateTubeNoEventData(List<ITube> listTube, System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream);
        /// <summary>
        /// Unlike the NoEventData pair above, the template pair takes the tube list explicitly.
        /// </summary>
        void Deserialize_TemplateTubeNoEventData(List<ITube> listTube, System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream);

        /// <summary>
        /// 通道设置变更 提示文本
        /// </summary>
        Func<string, ITube, bool> ChangeChannelSettingHint { set; get; }
        /// <summary>
        /// 通道设置变更 提示文本
        /// </summary>
        Func<string, ITube, bool> ChangeCustomSignalSettingHint { set; get; }

        bool IsNeedSetCurrentTubeAfterDeleteTube { get; set; }

        void SetCurrentWithPara(ITube tube, object parameter);
        bool SetCurrentTubeWithLoad(ITube tube);


        #region Tube保存失败错误处理相关方法
        /// <summary>
        /// 保存Tube文本属性失败后的异常处理函数
        /// </summary>
        Action<List<string>> SaveTubeTextFailedHandler { get; set; }
        /// <summary>
        /// 保存Tube文本属性失败后的异常处理函数
        /// </summary>
        void SaveTubeTextFailed();

        #endregion
        #region 批量对tube执行计算
        /// <summary>
        /// 开始批量对tube执行计算
        /// </summary>
        void BeginSaveTubeText();
        /// <summary>
        /// 结束批量对tube执行计算
        /// </summary>
        void EndSaveTubeText();
        #endregion

        /// <summary>
        /// The IsPanelMode flag has the same kind as the panelMode argument of
        /// ITube.GetTubeFileName and IsDataFileChanged.
        /// </summary>
        bool IsPanelMode { get; set; }
        /// <summary>
        /// CollectTube is a settable ITube separate from ITubeLoadManage.TubeCollecting.
        /// </summary>
        ITube CollectTube { get; set; }
        bool IsNeededCalc(ITube tube);

        #region
        /// <summary>
        /// GetGroupID returns a uint group ID, the same type that UseGroup and GetLoadedTube on
        /// ITubeLoadManage take.
        /// </summary>
        GetGroupIDByTube GetGroupIDByTube { get; set; }     // 委托函数 通过Tube得到GroupID
        uint GetGroupID(ITube tube);                        // 通过TubeID得到GroupID
        #endregion

        #region 扫描计算
        /// <summary>
        /// 获得同一工作单的标本
        /// </summary>
        /// <param name="tube"></param>
        /// <param name="worksheetID"></param>
        /// <returns></returns>
        List<ITube> GetTubeByWorksheetID(uint worksheetID);
        /// <summary>
        /// 获得待加载的标本
        /// </summary>
        /// <returns></returns>
        List<ITube> GetWorksheetItemSetTubes();
        #endregion

        /// <summary>
        /// All three are settable, so the manager works with whatever loader, load check and file
        /// manager are assigned to it.
        /// </summary>
        ITubeLoadManage TubeLoadManage { get; set; }
        AllowLoadTubeFun AllowLoadTubeCallback { get; set; }
        ITubeFileManage TubeFileManage { get; set; }   
        /// <summary>
        /// IsExperimentImportExportMode 是否参与实验导入导出
        /// 场景：仅有导入导出实验进行操作
        /// 流式图用公共的（左ctrl+F1）
        /// 流式图将Tube分为6代
        /// Save(false) by the system             上次的样本图
        /// Save(false) by the IExperimentManage  本次的样本图
        /// Save(false) by the SaveAsExperiment   3代Tube重复,用于另存实验为 0k
        /// Save(true) by the LoadExperiment      样本图中用到的5代Tube 1k
        /// Save(true) by the ImportExperiment    样本图中用到的5代Tube 1k
        /// Save(true) by the ExportExperiment    样本图中用到的5代Tube
        /// </summary>
        bool IsExperimentImportExportMode { get; set; }
        /// <summary>
        /// 当前运行的工作模式
        /// </summary>
        CommonDefinition.OperateMode OperateMode { get; set; }
        string GetTubeShowName(ITube tube);
        string GetTubeName(ITube tube);
        /// <summary>
        /// CurrentObject is typed as object, so callers must cast it to use it.
        /// </summary>
        object CurrentObject { get; set; }
        List<String> ListLoadTubeTextOKFile { get; set; }
        /// <summary>
        /// forceLoad has no default, so every caller must say whether loading is forced.
        /// </summary>
        void LoadListTubeData(List<ITube> listTubeUse, bool forceLoad);
        /// <summary>
        /// 获得需要打印的Tube属性
        /// </summary>
        List<CTG_Property> TubeProperties { get; }
        #region 占坑：重要Tube和ReAcquireInfo


        /// <summary>
        /// SearchFCSFile returns TubeInfo records keyed by string. SwitchFCSFile takes one such
        /// TubeInfo together with an FCS file string.
        /// </summary>
        void BackupFCSFile(ITube tube);
        void SwitchFCSFile(ITube tube, TubeInfo tubeInfo, string strFCSFile);
        Dictionary<string, TubeInfo> SearchFCSFile(ITube tube);
        /// <summary>
        /// CopyReacquiredFiles works from an experiment path rather than a tube.
        /// DeleteReacquiredFiles takes the tube.
        /// </summary>
        void CopyReacquiredFiles(string experimentPath);

        void DeleteReacquiredFiles(ITube tube);
        #endregion
        #region 占坑：查找Tube
        /// <summary>
        /// SearchTube filters by sampleID and tubeName and by a fromDate to endDate range.
        /// </summary>
        List<ITube> SearchTube(string sampleID, string tubeName, DateTime fromDate, DateTime endDate);
        #endregion
        #region 占坑：替换Tube
        /// <summary>
        /// ReplaceTube takes a source list and a destination list and returns a single bool for the
        /// whole call.
        /// </summary>
        bool ReplaceTube(List<ITube> listTubeSrc, List<ITube> listTubeDest);

        #endregion
        #region 占坑：单独调整管名
        /// <summary>
        /// 单独调整管名时，自动编号的问题
        /// </summary>
        /// <param name="tube"></param>
        void ModifyTubeNameByAutoNumbering(ITube tube);
        #endregion
        /// <summary>
        /// 是否允许删除实验中Tube
        /// </summary>
        bool DeleteTubeInSample { get; set; }
    }
    #endregion
}
