using System;

namespace CTG_Signal_RDC
{
    [Serializable] public class SignalInfo {}
    [Serializable] public class CustomSignalInfo {}
    public enum EnumChannelDefine {}
    public enum EnumChannelSignalType {}
    [Serializable] public class Channel {}
}
