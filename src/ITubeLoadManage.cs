/*
 * Decides which tubes may hold event data in memory, loads and unloads them, and tracks the tubes
 * being collected, loaded or exported. Memory is governed by LimitMemorySize and UsedMemorySize,
 * and UnloadTube_OutofMemory takes a used-tube list and returns a list of tubes. The loader
 * reaches the rest of the application through settable callbacks such as ReleaseTube and
 * GetListTubeUsed. The four delegate types declared here share one shape: void, taking a single
 * ITube.
 */
using System.Collections.Generic;

namespace EldaTec
{
    /// <summary>
    /// 卸载委托
    /// </summary>
    public delegate void UnloadTubeFun(ITube tube);
    /// <summary>
    /// 加载委托
    /// </summary>
    /// <param name="tube"></param>
    public delegate void LoadTubeFun(ITube tube);
    /// <summary>
    /// 设置回调函数
    /// </summary>
    /// <param name="tube"></param>
    public delegate void SetCollectTubeFun(ITube tube);
    /// <summary>
    /// 释放Tube
    /// </summary>
    /// <param name="tube"></param>
    public delegate void ReleaseTubeFunc(ITube tube);
    
    /// <summary>
    /// 装载管理类,维护当前Tube的状态
    /// </summary>
    public interface ITubeLoadManage
    {
        #region 优化报告打印界面的操作体验
        /// <summary>
        /// The Allow checks only answer yes or no. Loading itself is a separate call to LoadTube or
        /// LoadListTube.
        /// </summary>
        bool AllowLoadTube(ITube tube);
        #endregion
        bool AllowLoadTubeByGroup(ITube tube);
        bool AllowLoadListTubeByGroup(List<ITube> listTube);
        /// <summary>
        /// 第2轮时，根据最大数量，类型决定是否装载
        /// 检查以加载Tube的最大数量，
        /// 收集中的Tube，不能装载，不能卸载
        /// 有其他未释放的Tube，不能装载
        /// </summary>
        /// <param name="tube"></param>
        /// <returns></returns>
        bool AllowLoadOneTube(List<ITube> listTubeUsed);
        /// <summary>
        /// 装载，已经装载，有否其他使用，其他Tube释放
        /// </summary>
        /// <param name="tube"></param>
        void LoadTube(ITube tube);
        /// <summary>
        /// 卸载指定的Tube
        /// </summary>
        /// <param name="tube"></param>
        void UnloadTube(ITube tube);
        /// <summary>
        /// 使用当前Tube
        /// </summary>
        /// <param name="tube"></param>
        void UseTube(ITube tube);
        /// <summary>
        /// 使用指定组的Tube
        /// </summary>
        /// <param name="tube"></param>
        void UseGroup(uint groupID);
        /// <summary>
        /// 获得载入的Tube
        /// </summary>
        /// <returns></returns>
        List<ITube> GetLoadedTube();
        /// <summary>
        /// 获得指定组载入的Tube
        /// </summary>
        /// <param name="groupID"></param>
        /// <returns></returns>
        List<ITube> GetLoadedTube(uint groupID);
        /// <summary>
        /// 载入一个tube
        /// </summary>
        /// <param name="tube"></param>
        /// <returns></returns>
        void LoadListTube(List<ITube> listTube);
        /// <summary>
        /// TubeCollecting, TubeLoading and TubeExporting each hold one settable ITube, while
        /// ListTubeLoading holds several.
        /// </summary>
        ITube TubeCollecting { get; set; }  // 正在采集的Tube
        ITube TubeLoading { get; set; }     // 正在加载的Tube
        ITube TubeExporting { get; set; }   // 设置输出状态的Tube
        List<ITube> ListTubeLoading { get; set; }   // 正在加载的多个Tube
        /// <summary>
        /// Both sizes are settable long values, so UsedMemorySize can be written from outside as
        /// well as kept by the loader.
        /// </summary>
        long LimitMemorySize { get; set; }  // 限制使用的最大内存
        long UsedMemorySize { get; set; }   // 当前使用内存
        bool UnloadUsedTube { get; set; }
        /// <summary>
        /// GetListTubeUsed and GetListTubeUsedByGroup are delegates assigned from outside.
        /// ReleaseTube uses the ReleaseTubeFunc type declared above.
        /// </summary>
        GetListTubeUsedFunc GetListTubeUsed { get; set; }
        GetListTubeUsedByGroupFunc GetListTubeUsedByGroup { get; set; }
        ReleaseTubeFunc ReleaseTube { get; set; }
        /// <summary>
        /// 卸载所有Tube
        /// </summary>
        void UnloadAllTube();
        /// <summary>
        /// 清除
        /// </summary>
        void Clear();
        /// <summary>
        /// 采集运行
        /// </summary>
        /// <param name="tube"></param>
        void CollectRun(ITube tube);
        /// <summary>
        /// 采集停止
        /// </summary>
        /// <param name="tube"></param>
        void CollectStop(ITube tube);

        /// <summary>
        /// UnloadTube_OutofMemory takes the tubes in use and returns a list of tubes.
        /// AllowLoadCollectTube answers for one tube.
        /// </summary>
        List<ITube> UnloadTube_OutofMemory(List<ITube> listTubeUsed);
        bool AllowLoadCollectTube(ITube tube);
    }
}
