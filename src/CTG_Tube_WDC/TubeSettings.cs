using System;

namespace CTG_Tube_WDC
{
    public interface ITubeSettings {}
    public static class CTG_Tube_WDC_Factory {}
}
