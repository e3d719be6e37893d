/*
 * Message ids that tubes and the tube manager send for batch changes made by commands.
 */
namespace EldaTec
{
    /// <summary>
    /// Messages a tube sends after a command changed it.
    /// </summary>
    public enum Tube_NotifyType
    {
        TUBE_APPLYPARAM_TO = 2301,
        TUBE_BATCHTUBE_CHANGEGAIN,
        TUBE_CHANNELDELAY_CHANGED,
        TUBE_RECONSTRUCT,
    }

    /// <summary>
    /// Messages the tube manager sends after a command changed several tubes.
    /// </summary>
    public enum TubeManager_NotifyType
    {
        TUBEMANAGE_BATCHTUBE_HAVECOMPENSATION = 2401,
        TUBEMANAGE_CHANNELDELAY_CHANGED,
    }
}
