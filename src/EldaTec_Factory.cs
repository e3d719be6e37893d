/*
 * Static methods build the tube-handling objects, so callers see only the ITube, ITubeManage,
 * ITubeLoadManage and ITubeFileManage interfaces; every call returns a new instance and nothing is
 * cached.
 */
using CTG_Tube_RDC;
using CMN_Command;
using CTG_Signal_RDC;
using CTG_FCSConvert;
using CTG_Cytometer_RDC;
using CMN_Patterns;
using CMN_FCS;
using CMN_DataManage;
using CTG_ReportElement_RDC;

namespace EldaTec
{
    public class EldaTec_Factory
    {
        /// <summary>
        /// One static value shared by the whole process, null until a caller sets it.
        /// </summary>
        public static string Operator { get; set; }

        public static ITubeManage CreateTubeManage()
        {
            return new CTG_TubeManage()
            {
                IsNeedSetCurrentTubeAfterDeleteTube = true,
            };
        }

        public static ITube CreateTube()
        {
            return new CTG_Tube();
        }

        public static ITubeLoadManage CreateTubeLoadManage()
        {
            return new CTG_TubeLoadManage();
        }

        public static ITubeFileManage CreateTubeFileManage()
        {
            return new CTG_TubeFileManage();
        }
    }
}
