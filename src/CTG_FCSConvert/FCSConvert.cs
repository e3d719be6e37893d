using System;

namespace CTG_FCSConvert
{
    public interface IFCSConvert {}
    [Serializable] public class FCSConvertConfig {}
    public static class CTG_FCSConvert_Factory {}
}
