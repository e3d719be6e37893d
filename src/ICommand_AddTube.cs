/*
 * Command contract for adding a tube. The caller supplies the tube manager, group ID, cytometer
 * settings, area and height compensation data, whether compensation is used, the AH sync flag, the
 * tube location and the sample ID.
 */
using CTG_Cytometer_RDC;
using CTG_Tube_RDC;

namespace EldaTec
{
    public interface ICommand_AddTube : CMN_Command.ICommand
    {
		bool AHCompSync { get; set; }

		CompensationInfo CompensationInfoArea { get; set; }

        CompensationInfo CompensationInfoHeight { get; set; }

        CytometerInfo CytometerInfo { get; set; }

        string TubeLocation { get; set; }

        ITubeManage TubeManage { get; set; }

        bool UseCompensation { get; set; }

        uint GroupID { get; set; }

        /// <summary>
        /// 使用当前CytometerInfo中得Channel来创建管子（当TubeID为当前管子的ID时）
        /// </summary>
        bool IsSyncLinked { get; set; }

        string SampleID { get; set; }
    }
}
