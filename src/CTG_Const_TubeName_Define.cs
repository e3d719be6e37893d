/*
 * Holds the standard names for unstained tubes and the cell and bead tube types as static,
 * settable strings filled in by the static constructor. Also tests whether a tube name is one of
 * the unstained names.
 */
using System;

namespace EldaTec
{
    public class CTG_Const_TubeName_Define
    {
        public static string TubeName_Unstained { get; set; }
        public static string TubeName_Unstained_Cell { get; set; }

        public static string TubeName_Unstained_Bead { get; set; }

        public static string TubeType_Cell { get; set; }

        public static string TubeType_Bead { get; set; }
        static CTG_Const_TubeName_Define()
        {
            TubeName_Unstained = "Unstained";
            TubeName_Unstained_Cell = "Unstained_Cell";
            TubeName_Unstained_Bead = "Unstained_Bead";
            TubeType_Cell = "Cell";
            TubeType_Bead = "Bead";
        }

        /// <summary>
        /// 判断是否是UnStained管
        /// </summary>
        public static bool IsUnstainedTubeName(string tubeName)
        {
            // Ordinal, case-insensitive comparison against the current property values, so
            // "unstained_cell" matches. A null name matches none and returns false.
            if (StringComparer.OrdinalIgnoreCase.Equals(tubeName, TubeName_Unstained_Cell)
                || StringComparer.OrdinalIgnoreCase.Equals(tubeName, TubeName_Unstained_Bead)
                || StringComparer.OrdinalIgnoreCase.Equals(tubeName, TubeName_Unstained))
                return true;
            else
                return false;
        }
    }
}
