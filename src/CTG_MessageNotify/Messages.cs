/*
 * Message ids and parameter classes sent through the observer pattern
 * (ISubject.Notify(int msgId, object parameter)). Every id is distinct within and across the two
 * enums; MSG_CTG_TUBE_CURRENT_CHANGE and MSG_CTG_TUBE_DATA_DELETEALL share the values of the tube
 * manager's own current-change (1104) and delete-all (1103) messages, which mean the same.
 */
using System.Collections.Generic;
using EldaTec;

namespace CTG_MessageNotify
{
    /// <summary>
    /// Tube and tube manager messages.
    /// </summary>
    public enum MSG_DEFINE
    {
        MSG_CTG_TUBE_DATA_DELETEALL = 1103,
        MSG_CTG_TUBE_CURRENT_CHANGE = 1104,
        MSG_CTG_TUBE_CURRENT_DELETEALL = 1105,
        MSG_CTG_TUBE_LOAD_START = 1106,
        MSG_CTG_TUBE_LOAD_TUBE = 1107,
        MSG_CTG_TUBE_LOAD_COMPLETE = 1108,
        MSG_CTG_TUBE_LOAD_END = 1109,
        MSG_CTG_TUBE_LOAD_ERROR = 1110,
        MSG_CTG_TUBE_LOADED = 1111,
        MSG_CTG_TUBE_LOADALLEVENTS_END = 1112,
        MSG_CTG_TUBE_UNLOAD = 1113,
        MSG_CTG_TUBE_DATA_IMPORTED = 1114,
        MSG_CTG_TUBE_EXPORTED = 1115,
        MSG_CTG_TUBE_ISSELECTED = 1116,
        MSG_CTG_TUBE_SPECIAL_TUBE = 1117,
        MSG_CTG_TUBE_SWITCH_FCSFILE = 1118,
        MSG_CTG_TUBE_TUBE_REPLACED = 1119,
        MSG_CTG_TUBE_TUBENAME_CHANGE = 1120,
        MSG_CTG_TUBE_TUBEMANAGE_SORT = 1121,
        MSG_CTG_TUBE_TUBEMANAGE_SYNCHRONIZATION = 1122,
        MSG_CTG_TUBE_TUBEMANAGE_SYNCHRONIZATION_FALSE = 1123,
        MSG_CTG_TUBE_SET_WORKSHEET_ITEM_TUBES = 1124,
    }

    /// <summary>
    /// Tube edit and navigation messages.
    /// </summary>
    public enum MessageID
    {
        EM_TUBE_NAME_CHANGED = 1201,
        EM_TUBE_SAMPLEID_CHANGED = 1202,
        EM_TUBE_COMPENSATION_CHANGED = 1203,
        EM_NEXT_TUBE_CLICK = 1204,
    }

    /// <summary>
    /// Parameter of a current-tube change: the tube that became current.
    /// </summary>
    public class Msg_Current_Tube_Parameter
    {
        /// <summary>
        /// The new current tube.
        /// </summary>
        public ITube Tube { get; set; }
    }

    /// <summary>
    /// Parameter of a tube add: whether the tube is a copy made for automatic recording.
    /// </summary>
    public class Msg_Tube_Add_Parameter
    {
        /// <summary>
        /// True for a copy made for automatic recording.
        /// </summary>
        public bool CopyTubeForAutoRecord { get; set; }
    }

    /// <summary>
    /// Parameter of an analysis sign-off change: the tubes concerned.
    /// </summary>
    public class Msg_Tube_AnalysisInfoChanged_Parameter
    {
        /// <summary>
        /// The tubes concerned.
        /// </summary>
        public List<ITube> TubeList { get; set; }
    }

    /// <summary>
    /// Parameter of a review sign-off change: the tubes concerned.
    /// </summary>
    public class Msg_Tube_ReviewInfoChanged_Parameter
    {
        /// <summary>
        /// The tubes concerned.
        /// </summary>
        public List<ITube> TubeList { get; set; }
    }

    /// <summary>
    /// Parameter of a custom signal change: renamed signals (old name to new name), deleted
    /// and added signal names.
    /// </summary>
    public class Msg_Tube_CustomSignalChange_Parameter
    {
        /// <summary>
        /// Renamed signals, old name to new name.
        /// </summary>
        public Dictionary<string, string> ModifyCustomSignalNameList { get; } = new Dictionary<string, string>();
        /// <summary>
        /// Names of the deleted signals.
        /// </summary>
        public List<string> DeletedCustomSignalNameList { get; } = new List<string>();
        /// <summary>
        /// Names of the added signals.
        /// </summary>
        public List<string> AddedCustomSignalNameList { get; } = new List<string>();
    }
}
