/*
 * Cytometer acquisition setup: the detector channels with their labels, gains, thresholds and
 * use flags, the trigger logic, the width channel, and the signal list derived from them.
 * UpdateListSignal rebuilds the signal list (channel area and height signals, then Time and
 * Width); SynchronizeListSignal only refreshes names and labels of the existing signals.
 */
using System;
using System.Collections.Generic;
using CTG_Signal_RDC;

namespace CTG_Cytometer_RDC
{
    /// <summary>
    /// How the primary and secondary threshold channels combine to trigger an event.
    /// </summary>
    public enum EnumTriggerLogicDefine
    {
        Single,
        And,
        Or,
    }

    /// <summary>
    /// Threshold channels and their combination.
    /// </summary>
    [Serializable]
    public class TriggerLogicInfo
    {
        #region "private variable"

        private string m_PrimaryChannelName = string.Empty;
        private string m_SecondChannelName = string.Empty;
        private EnumTriggerLogicDefine m_TriggerLogic = EnumTriggerLogicDefine.Single;

        #endregion

        #region "property"

        /// <summary>
        /// Primary threshold channel; null is stored as empty.
        /// </summary>
        public string PrimaryChannelName
        {
            get { return m_PrimaryChannelName; }
            set { m_PrimaryChannelName = value ?? string.Empty; }
        }

        /// <summary>
        /// Second threshold channel, used unless the logic is Single; null is stored as empty.
        /// </summary>
        public string SecondChannelName
        {
            get { return m_SecondChannelName; }
            set { m_SecondChannelName = value ?? string.Empty; }
        }

        /// <summary>
        /// How the two channels combine.
        /// </summary>
        public EnumTriggerLogicDefine TriggerLogic
        {
            get { return m_TriggerLogic; }
            set { m_TriggerLogic = value; }
        }

        #endregion

        #region "internal method"

        internal TriggerLogicInfo Clone()
        {
            return (TriggerLogicInfo)MemberwiseClone();
        }

        #endregion
    }

    /// <summary>
    /// One detector channel of the cytometer and its acquisition settings.
    /// </summary>
    [Serializable]
    public class CytometerChannel
    {
        #region "private variable"

        private Channel m_Channel = new Channel();
        private string m_Label = string.Empty;
        private int m_Gain;
        private int m_IxvelorThresHold_User;
        private bool m_RTHUse;
        private bool m_UseHeightThreshold;
        private bool m_UseFluorescence = true;
        private float m_AAutoFluo;
        private float m_HAutoFluo;
        private List<string> m_FluorescenceNames = new List<string>();

        #endregion

        #region "contruction and destruction"

        /// <summary>
        /// A channel with an empty detector, no label and fluorescence in use.
        /// </summary>
        public CytometerChannel()
        {
        }

        #endregion

        #region "property"

        /// <summary>
        /// The detector (id and current name).
        /// </summary>
        public Channel Channel
        {
            get { return m_Channel; }
            set { m_Channel = value; }
        }

        /// <summary>
        /// User label (for example the marker "CD4"), appended to the signal names.
        /// </summary>
        public string Label
        {
            get { return m_Label; }
            set { m_Label = value ?? string.Empty; }
        }

        /// <summary>
        /// Detector gain.
        /// </summary>
        public int Gain
        {
            get { return m_Gain; }
            set { m_Gain = value; }
        }

        /// <summary>
        /// Manual threshold value, applied when RTHUse is set.
        /// </summary>
        public int IxvelorThresHold_User
        {
            get { return m_IxvelorThresHold_User; }
            set { m_IxvelorThresHold_User = value; }
        }

        /// <summary>
        /// True when the manual threshold is used.
        /// </summary>
        public bool RTHUse
        {
            get { return m_RTHUse; }
            set { m_RTHUse = value; }
        }

        /// <summary>
        /// True when the threshold applies to the height signal rather than the area signal.
        /// </summary>
        public bool UseHeightThreshold
        {
            get { return m_UseHeightThreshold; }
            set { m_UseHeightThreshold = value; }
        }

        /// <summary>
        /// Whether a fluorescence channel is acquired; scatter channels are always in use.
        /// </summary>
        public bool UseFluorescence
        {
            get { return m_UseFluorescence; }
            set { m_UseFluorescence = value; }
        }

        /// <summary>
        /// Area autofluorescence (background) value used by compensation.
        /// </summary>
        public float AAutoFluo
        {
            get { return m_AAutoFluo; }
            set { m_AAutoFluo = value; }
        }

        /// <summary>
        /// Height autofluorescence (background) value used by compensation.
        /// </summary>
        public float HAutoFluo
        {
            get { return m_HAutoFluo; }
            set { m_HAutoFluo = value; }
        }

        /// <summary>
        /// Alternative names (dyes) under which this channel may be addressed.
        /// </summary>
        public List<string> FluorescenceNames
        {
            get { return m_FluorescenceNames; }
            set { m_FluorescenceNames = value; }
        }

        #endregion

        #region "public method"

        /// <summary>
        /// True for a fluorescence detector (FL1 and up).
        /// </summary>
        public bool IsFluorescence()
        {
            return m_Channel != null && m_Channel.ChannelID >= EnumChannelDefine.CHANNEL_FL1;
        }

        #endregion

        #region "internal method"

        /// <summary>
        /// True for a non-fluorescence channel, or a fluorescence channel that is used.
        /// </summary>
        internal bool IsInUse()
        {
            return !IsFluorescence() || m_UseFluorescence;
        }

        internal bool HasName(string name)
        {
            return m_Channel != null && string.Equals(m_Channel.ChannelName, name, StringComparison.OrdinalIgnoreCase);
        }

        internal bool HasFluorescenceName(string name)
        {
            if (m_FluorescenceNames == null)
            {
                return false;
            }
            foreach (string fluorescenceName in m_FluorescenceNames)
            {
                if (string.Equals(fluorescenceName, name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        internal CytometerChannel Clone()
        {
            CytometerChannel copy = (CytometerChannel)MemberwiseClone();
            copy.m_Channel = m_Channel == null ? null : m_Channel.Clone();
            copy.m_FluorescenceNames = m_FluorescenceNames == null ? null : new List<string>(m_FluorescenceNames);
            return copy;
        }

        #endregion
    }

    /// <summary>
    /// The acquisition setup of a tube or of the instrument.
    /// </summary>
    [Serializable]
    public class CytometerInfo
    {
        #region "private variable"

        private const string TimeSignalName = "Time";

        private List<CytometerChannel> m_ListChannels = new List<CytometerChannel>();
        private List<SignalInfo> m_ListSignal = new List<SignalInfo>();
        private TriggerLogicInfo m_CytometerTriggerLogic = new TriggerLogicInfo();
        private string m_WidthChannelName = string.Empty;

        #endregion

        #region "contruction and destruction"

        /// <summary>
        /// A setup without channels or signals.
        /// </summary>
        public CytometerInfo()
        {
        }

        /// <summary>
        /// Deep copy: channels, signals and trigger logic are independent of the source.
        /// </summary>
        public CytometerInfo(CytometerInfo other)
        {
            if (other == null)
            {
                return;
            }
            foreach (CytometerChannel channel in other.m_ListChannels)
            {
                m_ListChannels.Add(channel == null ? null : channel.Clone());
            }
            foreach (SignalInfo signal in other.m_ListSignal)
            {
                m_ListSignal.Add(signal == null ? null : signal.Clone());
            }
            m_CytometerTriggerLogic = other.m_CytometerTriggerLogic == null
                ? new TriggerLogicInfo()
                : other.m_CytometerTriggerLogic.Clone();
            m_WidthChannelName = other.m_WidthChannelName;
        }

        #endregion

        #region "property"

        /// <summary>
        /// The detector channels; null is stored as an empty list.
        /// </summary>
        public List<CytometerChannel> ListChannels
        {
            get { return m_ListChannels; }
            set { m_ListChannels = value ?? new List<CytometerChannel>(); }
        }

        /// <summary>
        /// The signals made from the channels; null is stored as an empty list.
        /// </summary>
        public List<SignalInfo> ListSignal
        {
            get { return m_ListSignal; }
            set { m_ListSignal = value ?? new List<SignalInfo>(); }
        }

        /// <summary>
        /// The threshold channels and their combination; null is stored as a new one.
        /// </summary>
        public TriggerLogicInfo CytometerTriggerLogic
        {
            get { return m_CytometerTriggerLogic; }
            set { m_CytometerTriggerLogic = value ?? new TriggerLogicInfo(); }
        }

        /// <summary>
        /// Name of the channel whose pulse width is measured (the Width signal).
        /// </summary>
        public string WidthChannelName
        {
            get { return m_WidthChannelName; }
            set { m_WidthChannelName = value ?? string.Empty; }
        }

        #endregion

        #region "public method"

        /// <summary>
        /// Finds a channel by name ignoring case; failing that, the channel whose
        /// FluorescenceNames contain the name. Returns null when none matches.
        /// </summary>
        public CytometerChannel FindChannel(string channelName)
        {
            if (channelName == null)
            {
                return null;
            }
            foreach (CytometerChannel channel in m_ListChannels)
            {
                if (channel != null && channel.HasName(channelName))
                {
                    return channel;
                }
            }
            foreach (CytometerChannel channel in m_ListChannels)
            {
                if (channel != null && channel.HasFluorescenceName(channelName))
                {
                    return channel;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the channel of a detector by its channel id, whatever its name. Returns null when
        /// none matches.
        /// </summary>
        public CytometerChannel FindChannel(EnumChannelDefine channelID)
        {
            foreach (CytometerChannel channel in m_ListChannels)
            {
                if (channel != null && channel.Channel != null && channel.Channel.ChannelID == channelID)
                {
                    return channel;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the detector channel of a signal: by channel id, else by channel name.
        /// </summary>
        public CytometerChannel FindChannel(SignalInfo signal)
        {
            if (signal == null)
            {
                return null;
            }
            return FindChannel(signal.ChannelID) ?? FindChannel(signal.ChannelName);
        }

        /// <summary>
        /// True when every channel of <paramref name="other"/> has a channel of the same name
        /// (ignoring case) here.
        /// </summary>
        public bool IsContainAllChannelsOfCytometer(CytometerInfo other)
        {
            if (other == null)
            {
                return false;
            }
            foreach (CytometerChannel otherChannel in other.m_ListChannels)
            {
                if (otherChannel == null || otherChannel.Channel == null)
                {
                    continue;
                }
                bool found = false;
                foreach (CytometerChannel channel in m_ListChannels)
                {
                    if (channel != null && channel.HasName(otherChannel.Channel.ChannelName))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the gain of each same-named channel of <paramref name="source"/>.
        /// </summary>
        public void CopyGain(CytometerInfo source)
        {
            if (source == null)
            {
                return;
            }
            foreach (CytometerChannel channel in m_ListChannels)
            {
                CytometerChannel sourceChannel = FindSourceChannel(source, channel);
                if (sourceChannel != null)
                {
                    channel.Gain = sourceChannel.Gain;
                }
            }
        }

        /// <summary>
        /// Copies the threshold settings of each same-named channel of
        /// <paramref name="source"/>, and its trigger logic.
        /// </summary>
        public void CopyThreshold(CytometerInfo source)
        {
            if (source == null)
            {
                return;
            }
            foreach (CytometerChannel channel in m_ListChannels)
            {
                CytometerChannel sourceChannel = FindSourceChannel(source, channel);
                if (sourceChannel != null)
                {
                    channel.IxvelorThresHold_User = sourceChannel.IxvelorThresHold_User;
                    channel.RTHUse = sourceChannel.RTHUse;
                    channel.UseHeightThreshold = sourceChannel.UseHeightThreshold;
                }
            }
            if (source.m_CytometerTriggerLogic != null)
            {
                m_CytometerTriggerLogic = source.m_CytometerTriggerLogic.Clone();
            }
        }

        /// <summary>
        /// Takes the width channel of <paramref name="source"/> when this setup has that
        /// channel, and renames the Width signal accordingly.
        /// </summary>
        public void CopyWidthChannel(CytometerInfo source)
        {
            if (source == null || string.IsNullOrEmpty(source.m_WidthChannelName))
            {
                return;
            }
            CytometerChannel channel = FindChannel(source.m_WidthChannelName);
            if (channel == null)
            {
                return;
            }
            m_WidthChannelName = channel.Channel.ChannelName;
            foreach (SignalInfo signal in m_ListSignal)
            {
                if (signal != null && signal.ChannelSignalType == EnumChannelSignalType.CHANNELSIGNALTYPE_WIDTH)
                {
                    signal.SignalName = m_WidthChannelName + SignalInfo.GetTypeSuffix(EnumChannelSignalType.CHANNELSIGNALTYPE_WIDTH);
                    break;
                }
            }
        }

        /// <summary>
        /// Keeps the trigger and width channels valid after channels were renamed or switched
        /// off: names found through an alternative name are replaced by the channel's name, a
        /// missing or unused primary or width channel falls back to the first channel in use
        /// (preferring scatter channels), and a missing or unused secondary channel turns the
        /// logic to Single.
        /// </summary>
        public void UpdateTriggerLogicAndWidth()
        {
            if (m_CytometerTriggerLogic == null)
            {
                m_CytometerTriggerLogic = new TriggerLogicInfo();
            }
            CytometerChannel fallback = GetDefaultChannel();

            CytometerChannel primary = FindUsedChannel(m_CytometerTriggerLogic.PrimaryChannelName) ?? fallback;
            m_CytometerTriggerLogic.PrimaryChannelName = primary == null ? string.Empty : primary.Channel.ChannelName;

            if (m_CytometerTriggerLogic.TriggerLogic != EnumTriggerLogicDefine.Single)
            {
                CytometerChannel second = FindUsedChannel(m_CytometerTriggerLogic.SecondChannelName);
                if (second == null || second == primary)
                {
                    m_CytometerTriggerLogic.TriggerLogic = EnumTriggerLogicDefine.Single;
                    m_CytometerTriggerLogic.SecondChannelName = string.Empty;
                }
                else
                {
                    m_CytometerTriggerLogic.SecondChannelName = second.Channel.ChannelName;
                }
            }
            else
            {
                CytometerChannel second = FindChannel(m_CytometerTriggerLogic.SecondChannelName);
                if (second != null)
                {
                    m_CytometerTriggerLogic.SecondChannelName = second.Channel.ChannelName;
                }
            }

            CytometerChannel width = FindUsedChannel(m_WidthChannelName) ?? fallback;
            m_WidthChannelName = width == null ? string.Empty : width.Channel.ChannelName;
        }

        /// <summary>
        /// Rebuilds ListSignal as a new list: for each channel in use, its area then height
        /// signal, then the Time signal and the Width signal. With
        /// <paramref name="onlyUsedChannels"/> false, unused fluorescence channels get signals
        /// too.
        /// </summary>
        public void UpdateListSignal(bool onlyUsedChannels = true)
        {
            List<SignalInfo> listSignal = new List<SignalInfo>();
            foreach (CytometerChannel channel in m_ListChannels)
            {
                if (channel == null || channel.Channel == null)
                {
                    continue;
                }
                if (onlyUsedChannels && !channel.IsInUse())
                {
                    continue;
                }
                listSignal.Add(SignalInfo.CreateChannelSignal(channel.Channel, EnumChannelSignalType.CHANNELSIGNALTYPE_AREA, channel.Label));
                listSignal.Add(SignalInfo.CreateChannelSignal(channel.Channel, EnumChannelSignalType.CHANNELSIGNALTYPE_HEIGHT, channel.Label));
            }

            SignalInfo timeSignal = new SignalInfo();
            timeSignal.ChannelID = EnumChannelDefine.CHANNEL_TIME;
            timeSignal.SignalName = TimeSignalName;
            listSignal.Add(timeSignal);

            SignalInfo widthSignal = new SignalInfo();
            widthSignal.ChannelID = EnumChannelDefine.CHANNEL_WIDTH;
            widthSignal.ChannelSignalType = EnumChannelSignalType.CHANNELSIGNALTYPE_WIDTH;
            widthSignal.SignalName = m_WidthChannelName + SignalInfo.GetTypeSuffix(EnumChannelSignalType.CHANNELSIGNALTYPE_WIDTH);
            listSignal.Add(widthSignal);

            m_ListSignal = listSignal;
        }

        /// <summary>
        /// Refreshes channel names and labels of the existing signals in place (the list keeps
        /// its entries and order); the Width signal takes the current width channel name.
        /// </summary>
        public void SynchronizeListSignal()
        {
            foreach (SignalInfo signal in m_ListSignal)
            {
                if (signal == null)
                {
                    continue;
                }
                if (signal.ChannelSignalType == EnumChannelSignalType.CHANNELSIGNALTYPE_WIDTH)
                {
                    if (!string.IsNullOrEmpty(m_WidthChannelName))
                    {
                        signal.SignalName = m_WidthChannelName + SignalInfo.GetTypeSuffix(EnumChannelSignalType.CHANNELSIGNALTYPE_WIDTH);
                    }
                    continue;
                }
                if (signal.ChannelSignalType == EnumChannelSignalType.CustomSignal
                    || signal.ChannelID == EnumChannelDefine.CHANNEL_TIME)
                {
                    continue;
                }
                CytometerChannel channel = null;
                foreach (CytometerChannel candidate in m_ListChannels)
                {
                    if (candidate != null && candidate.Channel != null && candidate.Channel.ChannelID == signal.ChannelID)
                    {
                        channel = candidate;
                        break;
                    }
                }
                if (channel != null)
                {
                    signal.SetChannelNames(channel.Channel.ChannelName, channel.Label);
                }
            }
        }

        #endregion

        #region "private method"

        private CytometerChannel FindSourceChannel(CytometerInfo source, CytometerChannel channel)
        {
            if (channel == null || channel.Channel == null)
            {
                return null;
            }
            return source.FindChannel(channel.Channel.ChannelName);
        }

        private CytometerChannel FindUsedChannel(string channelName)
        {
            if (string.IsNullOrEmpty(channelName))
            {
                return null;
            }
            CytometerChannel channel = FindChannel(channelName);
            if (channel == null || channel.Channel == null || !channel.IsInUse())
            {
                return null;
            }
            return channel;
        }

        private CytometerChannel GetDefaultChannel()
        {
            foreach (CytometerChannel channel in m_ListChannels)
            {
                if (channel != null && channel.Channel != null && !channel.IsFluorescence())
                {
                    return channel;
                }
            }
            foreach (CytometerChannel channel in m_ListChannels)
            {
                if (channel != null && channel.Channel != null && channel.IsInUse())
                {
                    return channel;
                }
            }
            return null;
        }

        #endregion
    }
}
