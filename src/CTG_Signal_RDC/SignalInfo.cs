/*
 * Signal description types: detector channels (Channel), the signals measured on them
 * (SignalInfo: one per channel and signal type, plus the Time and Width signals) and the
 * user-defined formula signals (CustomSignalInfo). A channel signal is named
 * "<channel>-A" / "<channel>-H", followed by "(<label>)" when the channel has a label; the
 * width signal is "<width channel>-Width" and the time signal "Time".
 */
using System;

namespace CTG_Signal_RDC
{
    /// <summary>
    /// Identifies a physical channel. Time and Width are pseudo-channels; FSC and SSC are
    /// scatter detectors; FL1..FL16 are fluorescence detectors.
    /// </summary>
    public enum EnumChannelDefine
    {
        CHANNEL_TIME,
        CHANNEL_WIDTH,
        CHANNEL_FSC,
        CHANNEL_SSC,
        CHANNEL_FL1,
        CHANNEL_FL2,
        CHANNEL_FL3,
        CHANNEL_FL4,
        CHANNEL_FL5,
        CHANNEL_FL6,
        CHANNEL_FL7,
        CHANNEL_FL8,
        CHANNEL_FL9,
        CHANNEL_FL10,
        CHANNEL_FL11,
        CHANNEL_FL12,
        CHANNEL_FL13,
        CHANNEL_FL14,
        CHANNEL_FL15,
        CHANNEL_FL16,
    }

    /// <summary>
    /// Kind of a signal. The short names are aliases of the CHANNELSIGNALTYPE_ names: the
    /// compensation and width-channel code use both spellings for the same signals.
    /// </summary>
    public enum EnumChannelSignalType
    {
        CHANNELSIGNALTYPE_AREA = 0,
        CHANNELSIGNALTYPE_HEIGHT = 1,
        CHANNELSIGNALTYPE_WIDTH = 2,
        CustomSignal = 3,

        Area = CHANNELSIGNALTYPE_AREA,
        High = CHANNELSIGNALTYPE_HEIGHT,
        Width = CHANNELSIGNALTYPE_WIDTH,
    }

    /// <summary>
    /// A detector channel: its fixed id and its (renamable) name.
    /// </summary>
    [Serializable]
    public class Channel
    {
        #region "private variable"

        private EnumChannelDefine m_ChannelID;
        private string m_ChannelName = string.Empty;

        #endregion

        #region "contruction and destruction"

        /// <summary>
        /// The time channel with an empty name.
        /// </summary>
        public Channel()
        {
        }

        internal Channel(EnumChannelDefine channelID, string channelName)
        {
            m_ChannelID = channelID;
            m_ChannelName = channelName ?? string.Empty;
        }

        #endregion

        #region "property"

        /// <summary>
        /// Fixed id of the detector.
        /// </summary>
        public EnumChannelDefine ChannelID
        {
            get { return m_ChannelID; }
            set { m_ChannelID = value; }
        }

        /// <summary>
        /// Name of the detector; null is stored as empty.
        /// </summary>
        public string ChannelName
        {
            get { return m_ChannelName; }
            set { m_ChannelName = value ?? string.Empty; }
        }

        #endregion

        #region "internal method"

        internal Channel Clone()
        {
            return new Channel(m_ChannelID, m_ChannelName);
        }

        internal static bool IsFluorescenceID(EnumChannelDefine channelID)
        {
            return channelID >= EnumChannelDefine.CHANNEL_FL1;
        }

        #endregion
    }

    /// <summary>
    /// One measured signal. SignalName includes the channel label, SignalNameWithoutLable does
    /// not; a name assigned directly through SignalName carries no label.
    /// </summary>
    [Serializable]
    public class SignalInfo
    {
        #region "private variable"

        private EnumChannelDefine m_ChannelID;
        private string m_ChannelName = string.Empty;
        private EnumChannelSignalType m_ChannelSignalType;
        private string m_SignalName = string.Empty;
        private string m_SignalNameWithoutLable = string.Empty;

        #endregion

        #region "contruction and destruction"

        /// <summary>
        /// An area signal of the time channel, without names.
        /// </summary>
        public SignalInfo()
        {
        }

        #endregion

        #region "property"

        /// <summary>
        /// Id of the channel the signal is measured on.
        /// </summary>
        public EnumChannelDefine ChannelID
        {
            get { return m_ChannelID; }
            set { m_ChannelID = value; }
        }

        /// <summary>
        /// Renaming the channel also renames the signal when its name starts with the old
        /// channel name ("FL1-A(CD4)" becomes "FITC-A(CD4)").
        /// </summary>
        public string ChannelName
        {
            get { return m_ChannelName; }
            set
            {
                string newName = value ?? string.Empty;
                string oldName = m_ChannelName;
                m_ChannelName = newName;
                if (!string.IsNullOrEmpty(oldName) && !string.Equals(oldName, newName, StringComparison.Ordinal))
                {
                    m_SignalName = ReplacePrefix(m_SignalName, oldName, newName);
                    m_SignalNameWithoutLable = ReplacePrefix(m_SignalNameWithoutLable, oldName, newName);
                }
            }
        }

        /// <summary>
        /// Kind of the signal.
        /// </summary>
        public EnumChannelSignalType ChannelSignalType
        {
            get { return m_ChannelSignalType; }
            set { m_ChannelSignalType = value; }
        }

        /// <summary>
        /// Name of the signal; setting it sets the name without label too.
        /// </summary>
        public string SignalName
        {
            get { return m_SignalName; }
            set
            {
                m_SignalName = value ?? string.Empty;
                m_SignalNameWithoutLable = m_SignalName;
            }
        }

        /// <summary>
        /// Name of the signal without the channel label.
        /// </summary>
        public string SignalNameWithoutLable
        {
            get { return m_SignalNameWithoutLable; }
        }

        #endregion

        #region "public method"

        /// <summary>
        /// True when the signal is measured on a fluorescence channel.
        /// </summary>
        public bool IsFluorescenceChannel()
        {
            return Channel.IsFluorescenceID(m_ChannelID);
        }

        /// <summary>
        /// Same channel id and signal type; custom signals are also compared by name, ignoring
        /// case. Names of channel signals are not compared, so a renamed channel still matches.
        /// </summary>
        public bool IsEqual(SignalInfo other)
        {
            if (other == null)
            {
                return false;
            }
            if (m_ChannelID != other.m_ChannelID || m_ChannelSignalType != other.m_ChannelSignalType)
            {
                return false;
            }
            if (m_ChannelSignalType == EnumChannelSignalType.CustomSignal)
            {
                return string.Equals(m_SignalName, other.m_SignalName, StringComparison.OrdinalIgnoreCase);
            }
            return true;
        }

        #endregion

        #region "internal method"

        internal SignalInfo Clone()
        {
            return (SignalInfo)MemberwiseClone();
        }

        /// <summary>
        /// Builds the signal of one channel: "FL1-A", or "FL1-A(CD4)" with a label.
        /// </summary>
        internal static SignalInfo CreateChannelSignal(Channel channel, EnumChannelSignalType type, string label)
        {
            SignalInfo signal = new SignalInfo();
            signal.m_ChannelID = channel.ChannelID;
            signal.m_ChannelSignalType = type;
            signal.SetChannelNames(channel.ChannelName, label);
            return signal;
        }

        /// <summary>
        /// Sets channel name, signal name and labelled signal name of a channel signal.
        /// </summary>
        internal void SetChannelNames(string channelName, string label)
        {
            m_ChannelName = channelName ?? string.Empty;
            m_SignalNameWithoutLable = m_ChannelName + GetTypeSuffix(m_ChannelSignalType);
            m_SignalName = string.IsNullOrEmpty(label)
                ? m_SignalNameWithoutLable
                : m_SignalNameWithoutLable + "(" + label + ")";
        }

        internal static string GetTypeSuffix(EnumChannelSignalType type)
        {
            switch (type)
            {
                case EnumChannelSignalType.CHANNELSIGNALTYPE_AREA:
                    return "-A";
                case EnumChannelSignalType.CHANNELSIGNALTYPE_HEIGHT:
                    return "-H";
                case EnumChannelSignalType.CHANNELSIGNALTYPE_WIDTH:
                    return "-Width";
                default:
                    return string.Empty;
            }
        }

        #endregion

        #region "private method"

        private static string ReplacePrefix(string text, string oldPrefix, string newPrefix)
        {
            if (text != null && text.StartsWith(oldPrefix, StringComparison.Ordinal))
            {
                return newPrefix + text.Substring(oldPrefix.Length);
            }
            return text;
        }

        #endregion
    }

    /// <summary>
    /// A user-defined signal computed from two other signals; Formula is the formula text
    /// (parsed with FormulaInfo.ConvertFromString by the callers).
    /// </summary>
    [Serializable]
    public class CustomSignalInfo
    {
        #region "private variable"

        private string m_Formula = string.Empty;
        private SignalInfo m_SignalInfo = new SignalInfo();

        #endregion

        #region "contruction and destruction"

        /// <summary>
        /// A custom signal with the name and the formula text (null is stored as empty).
        /// </summary>
        public CustomSignalInfo(string signalName, string formula)
        {
            m_SignalInfo.ChannelSignalType = EnumChannelSignalType.CustomSignal;
            m_SignalInfo.SignalName = signalName;
            m_Formula = formula ?? string.Empty;
        }

        #endregion

        #region "property"

        /// <summary>
        /// Name of the signal.
        /// </summary>
        public string SignalName
        {
            get { return m_SignalInfo.SignalName; }
            set { m_SignalInfo.SignalName = value; }
        }

        /// <summary>
        /// Formula text; null is stored as empty.
        /// </summary>
        public string Formula
        {
            get { return m_Formula; }
            set { m_Formula = value ?? string.Empty; }
        }

        /// <summary>
        /// The signal entry shown after the channel signals; its type is CustomSignal and its
        /// name is SignalName.
        /// </summary>
        public SignalInfo SignalInfo
        {
            get { return m_SignalInfo; }
        }

        #endregion

        #region "public method"

        /// <summary>
        /// True when the signal is this custom signal (same name, ignoring case).
        /// </summary>
        public bool IsEqual(SignalInfo signal)
        {
            return m_SignalInfo.IsEqual(signal);
        }

        /// <summary>
        /// Same name and same formula, both ignoring case.
        /// </summary>
        public bool IsEqual(CustomSignalInfo other)
        {
            if (other == null)
            {
                return false;
            }
            return string.Equals(SignalName, other.SignalName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(m_Formula, other.m_Formula, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
