/*
 * Groups tubes by name: it holds the group name list and the current group, and lists the tubes of
 * one named group, of the current group, or of no group.
 */
using System.Collections.Generic;

namespace EldaTec
{
    public interface ITubeGroup
    {
        /// <summary>
        /// 获得组列表
        /// </summary>
        List<string> ListGroupName { get; set; }
        string CurrentGroupName { get; set; }   // 本组名称
        /// <summary>
        /// 获取某个组的tube
        /// </summary>
        /// <param name="groupName">组名</param>
        /// <returns></returns>
        List<ITube> GetTubeOfGroup(string groupName);
        /// <summary>
        /// 获得当前组的Tube
        /// </summary>
        /// <returns></returns>
        List<ITube> GetTubeOfCurrentGroup();

        List<ITube> GetTubeNoGroup();
        List<ITube> GetNoGroupTubeList();
    }
}
