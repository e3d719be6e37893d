/*
 * Defines what every sample tube object must provide: identity and status flags, stopping-rule
 * settings, H and A compensation parameters, per-signal event storage, custom channels, file and
 * FCS persistence, and audit-trail logging. Event data comes in through BeginAddSignalValue, one
 * or more AddSignalValue calls and EndAddSignalValue. It is read back per signal as a
 * Compute.VListSignalSection, chosen either by a SignalInfo or by the int index that
 * FindSignalIndex returns. Text properties and event data each have their own load and save calls
 * (LoadText/LoadData, SaveText/SaveData) and their own IsLoadText and IsLoadData flags. The
 * audit-trail methods are passed only the value from before a change, never the new one.
 */
using System.Collections.Generic;
using CommonDefinition;
using CTG_ReportElement_RDC;
using CTG_Signal_RDC;
using CTG_Tube_RDC;
using Microsoft.Win32.SafeHandles;

namespace EldaTec
{
    /// <summary>
    /// Because ITube inherits CMN_Patterns.TimeStamp.ITimeStamp and CMN_Patterns.Observer.ISubject,
    /// any tube can be handed to code that compares time stamps or attaches observers without a
    /// cast.
    /// </summary>
    public interface ITube : CMN_Patterns.TimeStamp.ITimeStamp, CMN_Patterns.Observer.ISubject
    {
        /// <summary>
        /// Both records can be replaced as whole objects through their setters. They are what the
        /// NoEventData serialization pair moves, without the event data.
        /// </summary>
        TubeInfo TubeInfo { get; set; }
        TubeSummaryInfo TubeSummaryInfo { get; set; }
        /// <summary>
        /// IsCollecting, IsLoadText and IsLoadData have public setters, so code outside the tube
        /// can write these state flags as well as read them.
        /// </summary>
        bool IsCollecting { get; set; }
        bool IsLoadText { get; set; }
        bool IsLoadData { get; set; }
        bool IsSaved { get; set; }    // Tube已经保存
        bool IsCanSaveText { get; set; }    // Tube属性可以保存
        bool IsSelected { get; set; }   // Tube已经选择
        bool IsTextChanged { get; set; }    // Tube属性已经修改
        /// <summary>
        /// IsEmptyEvent and IsFCSImport have no setter, so their values come from the
        /// implementation and never from callers.
        /// </summary>
        bool IsEmptyEvent { get; }  // Tube事件是否为空
        bool IsFCSImport { get; }   // Tube是否为FCS导入数据
        bool UseCompensation { get; set; }   // 设置是否应用命令补偿
        bool AHCompSync { get; set; }
        bool IsRecord { get; set; }     // Tube样本是否已采集
        string PlateID { get; set; }         // 96-well 板条码
        //Survey参数
        bool IsOnCommandCalc { get; set; }//Survey分析参数标记，用来显示Survey代表和Tube的动画标识
        #region 补偿参数

        /// <summary>
        /// H 通道方向的补偿参数
        /// </summary>
        CompensationInfo CompensationInfoHeight { get; set; }
        /// <summary>
        /// A 通道方向的补偿参数
        /// </summary>
        CompensationInfo CompensationInfoArea { get; set; }
        #endregion
        /// <summary>
        /// Unlike Name, CompositeName and UID have no setter, so callers cannot assign them
        /// directly.
        /// </summary>
        string CompositeName { get; }// 修改patient Tube重名
        string Name { get; set; }
        string UID { get; }             // 唯一编号
        System.DateTime DateTime { get; }
        string SampleNO { get; set; }        // 样本编号
        string Location { get; set; }        // 存放位置
        /// <summary>
        /// These three counts are long and can go past the int limit of 2,147,483,647 events.
        /// RecordCriteriaEventCount below is only an int, so an event-count stopping rule cannot
        /// ask for more than that.
        /// </summary>
        long DealEventCount { get; }          // Compute已经处理的事件实测数量
        long EventCount { get; }          // 当前实际存储的事件数量
        long Capacity { get; }            // 总事件数量
        float Volume { get; }             // 样本体积
        /// <summary>
        /// AbortRate is read-only and is given as a ratio. For example, 5,000 critical events
        /// against a configured 10,000 reads as 0.5.
        /// </summary>
        float CollectingAbortScale { get; set; }  // 设置采集时可放弃工作量上限
        float AbortRate { get; }              // 当前时间点临界事件数 / 用户设置的临界数
        /// <summary>
        /// Callers can set DurationTimeS, but DurationTimeS_Total has no setter, so the total is
        /// kept by the tube itself.
        /// </summary>
        float DurationTimeS { get; set; }           // 工作时刻（用于后续计算额外增加的事件数）
        float DurationTimeS_Total { get; }           // 总的工作时刻（所有目标事件数获取完毕后是否能够继续采集计算"剩余时间"时采用)
        AuditInfo AuditInfo { get; }           // 电子签名日志记录

        #region 修改StoppingRule
        /// <summary>
        /// 记录标本采集的临界条件(事件数)
        /// </summary>
        int RecordCriteriaEventCount { get; set; }
        /// <summary>
        /// RecordCriteriaEventCount属性是否生效
        /// </summary>
        bool UseRecordCriteriaEventCount { get; set; }
        /// <summary>
        /// 所用gate的Name
        /// </summary>
        string CriteriaGateName { get; set; }
        /// <summary>
        /// 所用gate的UID
        /// </summary>
        string CriteriaGateNameUID { get; set; }
        /// <summary>
        /// 记录标本采集的临界条件（采集时间）
        /// </summary>
        int RecordCriteriaTime_Second { get; set; }
        /// <summary>
        /// RecordCriteriaTime_Second属性是否生效
        /// </summary>
        bool UseRecordCriteriaTime { get; set; }
        /// <summary>
        /// UseIncrementSave works with SetSaveCount, IsNeedSave and CopySaveData. CopySaveData
        /// takes one Compute.EventSection and returns an int.
        /// </summary>
        bool UseIncrementSave { get; set; }
        #endregion
        void SetSaveCount(int saveCount);
        bool IsNeedSave();
        /// <summary>
        /// 增量保存数据
        /// </summary>
        /// <param name="eventSection"></param>
        /// <returns></returns>
        int CopySaveData(Compute.EventSection eventSection);
        string Message { get; set; }
        /// <summary>
        /// Copy returns a bool. Its bCopyData flag is the same event-data choice that CopyTube and
        /// CloneTubeInfo expose.
        /// </summary>
        bool Copy(ITube tube, bool bCopyData);
        /// <summary>
        /// The four overloads all return the int index that GetListSignalValue(int) takes. The
        /// lookup is by SignalInfo, by bare name, by channel name plus EnumChannelSignalType, or by
        /// name with containLabel saying whether the string already carries the label.
        /// </summary>
        int FindSignalIndex(SignalInfo signal);
        int FindSignalIndex(string signalNameNoLabel); //对自定义通道，signalNameNoLabel需带标识符
        int FindSignalIndex(string strChannelName, EnumChannelSignalType signalType);
        int FindSignalIndex(string signalName, bool containLabel);
        /// <summary>
        /// 根据signal获取数据队列
        /// </summary>
        /// <param name="ChannelName">通道名称</param>
        /// <param name="signalType">信号类型</param>
        /// <returns></returns>
        Compute.VListSignalSection GetListSignalValue(SignalInfo signal);
        /// <summary>
        /// 根据通道下标获取数据队列
        /// </summary>
        /// <param name="idxCannel"></param>
        /// <returns></returns>
        Compute.VListSignalSection GetListSignalValue(int idxSignal);
        /// <summary>
        /// RecordTempIndex is read-only to callers. SetRecordTempIndex_EventCount takes no
        /// argument, so whatever it sets must come from the tube's own state.
        /// </summary>
        long RecordTempIndex { get; }		// 触发计段
        void SetRecordTempIndex_EventCount();
        /// <summary>
        /// 清除临时信号数据
        /// </summary>
        void ClearTempSignalValue();
        /// <summary>
        /// 清除数据
        /// </summary>
        void ClearSignalValue();
        /// <summary>
        /// 清除补偿值数据
        /// </summary>
        void ClearCompensationValue();
        /// <summary>
        /// 开始加入数据
        /// </summary>
        void BeginAddSignalValue();
        /// <summary>
        /// 结束加入数据
        /// </summary>
        void EndAddSignalValue();
        /// <summary>
        /// 给Tube记录数据信号赋值
        /// </summary>
        /// <param name="listEventSectionAdd"></param>
        /// <returns></returns>
        bool AddSignalValue(Compute.VListEventSection listEventSectionAdd, Compute.VListEventSection listEventSectionCompensation, Compute.VListBool listRefs);
        /// <summary>
        /// 给Tube记录数据信号赋值(非应用补偿调用接口)
        /// </summary>
        /// <param name="listEventSectionAdd"></param>
        /// <param name="listEventSectionCompensation"></param>
        /// <returns></returns>
        bool AddSignalValue(Compute.VListEventSection listEventSectionAdd, Compute.VListEventSection listEventSectionCompensation);
        /// <summary>
        /// 计算补偿通道的值
        /// </summary>
        /// <param name="listEventSectionAdd"></param>
        /// <param name="listEventSectionCompensation"></param>
        bool CalculateCompensationValue(Compute.VListEventSection listEventSectionAdd, Compute.VListEventSection listEventSectionCompensation, ref Compute.VListBool listRefs);
        void CalcCustomSignalValue_AddSignalValue(Compute.VListEventSection listEventSection);
        /// <summary>
        /// 计算段
        /// </summary>
        /// <param name="nCount"></param>
        void DealSignalValue(long nCount);
        /// <summary>
        /// SetDealSignalValue takes an event list, while DealSignalValue takes a long count.
        /// ReleaseDealSignal takes nothing.
        /// </summary>
        void ReleaseDealSignal();
        void SetDealSignalValue(Compute.VListEventSection listEventSection);
        /// <summary>
        /// ListEventSectionCompensation is read-only. It has the same VListEventSection type that
        /// AddSignalValue and CalculateCompensationValue take as their second argument.
        /// </summary>
        Compute.VListEventSection ListEventSectionCompensation { get; }

        /// <summary>
        /// 补偿信息 检查
        /// 外部使用 必须手动调用
        /// 
        /// 注意：Tube变更通道之后 就会调用
        /// </summary>
        void CheckCompensationInfo();
        /// <summary>
        /// 补偿函数
        /// </summary>
        /// <param name="compInfoHeight">针对 H 参数的补偿信息</param>
        /// <param name="compInfoArea">针对 A 参数的补偿信息</param>
        /// <returns>补偿执行结果</returns>
        bool CompensationSignalValue(CompensationInfo compInfoHeight = null, CompensationInfo compInfoArea = null);

        #region 染料通道和荧光通道映射
        /// <summary>
        /// 获取荧光通道和染料名对应关系
        /// </summary>
        /// <returns></returns>
        Dictionary<EnumChannelDefine, string> GetFluorescentChannel();
        /// <summary>
        /// 设置荧光通道和染料名对应关系
        /// </summary>
        /// <param name="dicFluorescent"></param>
        void SetFluorescentChannel(Dictionary<EnumChannelDefine, string> dicFluorescent);
		/// <summary>
		/// 设置荧光通道和设置项
		/// </summary>
		/// <param name="dicFluorescent"></param>
		void SetFluorescentChannel(Dictionary<EnumChannelDefine, List<object>> dicFluorescent);//原用string，当name为null：commandname也置空混淆设置。
        /// <summary>
        /// SetChannelLabel takes the same Dictionary&lt;EnumChannelDefine, List&lt;object&gt;&gt;
        /// as the List&lt;object&gt; overload of SetFluorescentChannel, so one dictionary can be
        /// built once and passed to both.
        /// </summary>
        void SetChannelLabel(Dictionary<EnumChannelDefine, List<object>> dicFluorescent);
		void SetFCSTubeSignal(List<SignalInfo> ListSignal);
        #endregion 

        /// <summary>
        /// 生成TubeSummaryInfo
        /// </summary>
        void GenerateTubeSummaryInfo();
        /// <summary>
        /// 获得UID
        /// </summary>
        /// <returns></returns>
        string GetUIDFileName();
        /// <summary>
        /// 获得Tube文件名称
        /// </summary>
        /// <param name="panelMode">面板模式</param>
        /// <returns></returns>
        string GetTubeFileName(bool panelMode);
        /// <summary>
        /// Unlike GetTubeFileName, GetTubeSummaryFileName takes no panelMode flag.
        /// </summary>
        string GetTubeSummaryFileName();

        /// <summary>
        /// 反序列化TubeInfo和TubeSummaryInfo
        /// </summary>
        /// <param name="formatter"></param>
        /// <param name="stream"></param>
        void Deserialize_NoEventData(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream);

        /// <summary>
        /// 序列化TubeInfo和TubeSummaryInfo
        /// </summary>
        /// <param name="formatter"></param>
        /// <param name="stream"></param>
        void Serialize_NoEventData(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream);

        void GetAttributeFromTubeInfo();    // 从TubeInfo中获取属性值
        bool IsDataFileChanged(bool panelMode); // 数据文件是否变化

        bool IsHaveFile { get; set; }      // 判断Tube是否有事件文件
        #region 文件读写
        /// <summary>
        /// Save, SaveText, SaveName, Load, LoadText and LoadData each take a tube path and return
        /// an int rather than a bool.
        /// </summary>
        int Save(string strTubePath);
        bool GetFCSPara(ref Compute.FCSPara fcsPara);
        /// <summary>
        /// FCSPara is passed by ref here and to GetFCSPara, so one variable can be filled by
        /// GetFCSPara and then handed to SaveData, which may write back into it. The two SaveData
        /// overloads differ only in taking one EventSection or a VListEventSection.
        /// </summary>
        int SaveData(string strTubePath, Compute.EventSection eventSection, ref Compute.FCSPara fcsPara);
        int SaveData(string strTubePath, Compute.VListEventSection listEventSection, ref Compute.FCSPara fcsPara);
        int SaveText(string strTubePath);
        int SaveName(string strTubePath);
        int Load(string strTubePath);
        int LoadText(string strTubePath);
        int LoadData(string strTubePath);
        /// <summary>
        /// 释放事件数据指针
        /// </summary>
        void UnloadData();
        /// <summary>
        /// LoadTubeInfo returns the TubeInfo record itself, not an int like the other load calls.
        /// </summary>
        TubeInfo LoadTubeInfo(string strTubePath);
        #endregion
        /// <summary>
        /// 修改数据信号宽度系数（H->W）
        /// </summary>
        /// <param name="strChannelName"></param>
        void ModifyWidthChannel(string strChannelName);
        /// <summary>
        /// All three ImportFCSFile overloads return an int. They take the path alone, the path with
        /// a CytometerInfo, or the path with a CMN_FCS.FCS object built beforehand.
        /// </summary>
        int ImportFCSFile(string path);
        int ImportFCSFile(string path, CTG_Cytometer_RDC.CytometerInfo info);
        int ImportFCSFile(string path, CMN_FCS.FCS fcs);
        string GetTubeOldFileName();
        void ExportTubeToFCSFile(string strTubePath, CMN_FCS.FCS fcs, CTG_FCSConvert.FCSConvertConfig fCSConvertConfig);
        bool CopyParam(ITube tube);
        /// <summary>
        /// ChannelNamesDifferentFromCytometerInfo returns nothing. It reports only through listMore
        /// and listLack, so callers must pass both lists in.
        /// </summary>
        void ChannelNamesDifferentFromCytometerInfo(CTG_Cytometer_RDC.CytometerInfo info, List<string> listMore, List<string> listLack);
        int ImportFCSText(string strTubePath);
        /// <summary>
        /// HandleGuardLock is a plain object with no setter. HandleValue holds a SafeFileHandle,
        /// which releases its operating-system handle when disposed or finalized.
        /// </summary>
        object HandleGuardLock { get; }
        SafeFileHandle HandleValue { get; set; }
        /// <summary>
        /// IsStoppingRulesReadOnly has no setter. CopyStoppingRules takes the stopping rules from
        /// another ITube.
        /// </summary>
        bool IsStoppingRulesReadOnly { get; }
        void CopyStoppingRules(ITube tube);
        /// <summary>
        /// 获取增量采集信息
        /// </summary>
        /// <param name="timeType"></param>
        /// <param name="intervalTime"></param>
        /// <param name="clockTimePerSecond"></param>
        /// <param name="timeSignalIndex"></param>
        /// <param name="lastTime"></param>
        /// <returns></returns>
        bool GetTimeInfoAppend(float intervalTime, float clockTimePerSecond, ref int timeSignalIndex, ref float lastTime);
        /// <summary>
        /// GetTimeInfoAppend above takes timeSignalIndex and lastTime by ref, so the caller's
        /// variables can be changed by the call. AppendEventSection takes the same interval and
        /// per-second clock pair, here named clickTimePerSecond.
        /// </summary>
        void AppendEventSection(float intervalTime, float clickTimePerSecond);
        void BackupEventSectionOrigin();
        bool IsNeedAppend();
        /// <summary>
        /// GetOriginEventCount returns an int, while EventCount is a long.
        /// </summary>
        int GetOriginEventCount();
        #region 增加Gate、导出Gate事件
        /// <summary>
        /// The three export overloads build on each other. This one adds a VListFilterSection of
        /// gate filters; the next also takes a SignalInfo list, a separate VListInt of indices, and
        /// isAllEventsGate.
        /// </summary>
        void ExportTubeToFCSFile(string strTubePath, CMN_FCS.FCS fcs, Compute.VListFilterSection listGateFilterSection,
            CTG_FCSConvert.FCSConvertConfig fCSConvertConfig);
        /// <summary>
        /// 根据gate设置保存数据
        /// </summary>
        /// <param name="strTubePath">保存路径</param>
        /// <param name="fcs"></param>
        /// <param name="ListExportSignal">通道名称的列表</param>
        /// <param name="ListExportSignalIndex">通道索引列表</param>
        /// <param name="isAllEventsGate"></param>
        /// <returns></returns>
        void ExportTubeToFCSFile(string strTubePath, CMN_FCS.FCS fcs, List<SignalInfo> ListExportSignal,
            Compute.VListInt ListExportSignalIndex, Compute.VListFilterSection listGateFilterSection,
            CTG_FCSConvert.FCSConvertConfig fCSConvertConfig, bool isAllEventsGate);
        #endregion
         #region 自定义通道
        /// <summary>
        /// 添加新的计算通道
        /// </summary>
        /// <param name="signalName"></param>
        /// <param name="formula"></param>
        void AddCustomSignalInfo(string signalName, string formula);
        /// <summary>
        /// 删除计算通道
        /// </summary>
        /// <param name="signalName"></param>
        void DeleteCustomSignalInfo(string signalName);
        /// <summary>
        /// 修改计算通道
        /// </summary>
        /// <param name="signalNameOrigin"></param>
        /// <param name="signalNameNew"></param>
        /// <param name="formula"></param>
        void ModifyCustomSignalInfo(string signalNameOrigin, string signalNameNew, string formula);

        List<SignalInfo> ListSignalCompose { get; }
        int FindCustomSignalIndex(string signalName);
        void ComposeListSignal();
        void RecalcCustomSignalValue();
        /// <summary>
        /// Both checks return lists rather than a bool, so callers get entries or names back
        /// instead of a plain yes or no.
        /// </summary>
        List<CustomSignalInfo> CheckVaildCustomSignal(List<CustomSignalInfo> listCustomSignal);
        List<string> CheckCustomSignalUse(List<string> listSignalNameRemove);

        #endregion

        /// <summary>
        /// SetCustomSignal returns a bool, and GetLackSignal returns a list of names for the same
        /// CustomSignalInfo list.
        /// </summary>
        bool SetCustomSignal(List<CustomSignalInfo> listCustomSignal);
        List<string> GetLackSignal(List<CustomSignalInfo> listCustomSignal);

        #region 校正增益后由方法适配增益计算补偿值 
        /// <summary>
        /// 根据通道增益更新Tube内部补偿值
        /// </summary>
        /// <param name="info_H"></param>
        /// <param name="info_A"></param>
        void UpdateCompensationInfoByChannelGains(CompensationInfo info_H, CompensationInfo info_A);
        #endregion

        #region 占坑：Tube克隆
        /// <summary>
        /// CloneTubeInfo returns only a TubeInfo record, not a new ITube.
        /// </summary>
        TubeInfo CloneTubeInfo(bool copyData);
        #endregion
        #region 审计追踪日志
        /// <summary>
        /// 命令补偿开关修改日志
        /// </summary>
        /// <param name="preUseCompensation">修改前标志</param>
        void AddUseCompensationAuditTrailLog(bool preUseCompensation);
        /// <summary>
        /// 自动补偿参数修改操作日志
        /// </summary>
        /// <param name="preCompensation">前一个补偿参数</param>
        /// <param name="modifyHeight">修改的是H系数否</param>
        void AddCompensationAuditTrailLog(CompensationInfo preCompensation, bool modifyHeight);
        /// <summary>
        /// AH同步开关修改日志
        /// </summary>
        /// <param name="preUseCompensation">修改前标志</param>
        void AddAHSyncAuditTrailLog(bool preAHSync);
        /// <summary>
        /// AH系数修改操作日志
        /// </summary>
        /// <param name="preCompensation">前一个AH补偿参数</param>
        /// <param name="modifyHeight">修改的是H系数否</param>
        void AddAutofluorenscenceAuditTrailLog(CompensationInfo preCompensation, bool modifyHeight);
        #endregion
        #region 参数关联
        /// <summary>
        /// HaveParameterRelation has no setter, ParameterRelation is a string and
        /// ParameterTimeStamp is a long. ClearRelation takes no arguments.
        /// </summary>
        bool HaveParameterRelation { get; }
        string ParameterRelation { get; set; }
        long ParameterTimeStamp { get; set; }
        void ClearRelation();
        #endregion
        /// <summary>
        /// 获取tube对应原始的采集tube
        /// </summary>
        ITube TubeSource { get; set; }
        /// <summary>
        /// 获取tube 是否为复采样本
        /// </summary>
        bool IsReacquired { get; set; }
       /// <summary>
       /// Export Tube 会因为没有计算而导致补偿数值丢失，因此，重算一边
       /// </summary>
        void RepareSignals();
    }
}
