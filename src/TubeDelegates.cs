/*
 * Callback signatures for tube services: a gate's name and UID looked up for a tube, a tube's
 * group ID, and lists of tubes in use.
 */
#region using

using System.Collections.Generic;

#endregion

namespace EldaTec
{
	public delegate bool GetGateNameAndUIDDelegate(ITube tube, string name, out string gateName, out string gateUID);

	public delegate uint GetGroupIDByTube(ITube tube);

	public delegate List<ITube> GetListTubeUsedByGroupFunc(ITube tubeNeedLoad);

	public delegate List<ITube> GetListTubeUsedFunc();
}
