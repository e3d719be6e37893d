/*
 * Static methods build the tube-handling objects, so callers see only the ITube, ITubeManage,
 * ITubeLoadManage and ITubeFileManage interfaces; every call returns a new instance and nothing is
 * cached.
 */
using DALVEVIK_Tube_RDC;
using CMN_Command;
using DALVEVIK_Signal_RDC;
using DALVEVIK_FCSConvert;
using DALVEVIK_Cytometer_RDC;
using System.Windows.Forms;
using CMN_Patterns;
using CMN_FCS;
using CMN_DataManage;
using DALVEVIK_ReportElement_RDC;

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
            return new DALVEVIK_TubeManage()
            {
                IsNeedSetCurrentTubeAfterDeleteTube = true,
            };
        }

        public static ITube CreateTube()
        {
            return new DALVEVIK_Tube();
        }

        public static ITubeLoadManage CreateTubeLoadManage()
        {
            return new DALVEVIK_TubeLoadManage();
        }

        public static ITubeFileManage CreateTubeFileManage()
        {
            return new DALVEVIK_TubeFileManage();
        }
    }
}
