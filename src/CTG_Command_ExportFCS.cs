/*
 * Writes one tube's information to an FCS file by passing the path, the tube and the conversion
 * settings to the tube manager. TubeManage, Tube, FCSFilePath and FCSConvertConfig must be set
 * before Do. The export is not audited and Undo does nothing.
 */
using System.Runtime.Serialization;
using System.IO;
using CMN_Command;
using CTG_Tube_RDC;
using CTG_FCSConvert;

namespace EldaTec
{
    /// <summary>
    /// add for export fcs
    /// </summary>
    class CTG_Command_ExportFCS : CMN_Command.CMN_Command,ICommand_ExportFCS
    {
        /// <summary>
        /// A TubeInfo rather than an ITube, passed straight to ExportTubeToFile.
        /// </summary>
        public TubeInfo Tube { get; set; }

        public string FCSFilePath { get; set; }

        public FCSConvertConfig FCSConvertConfig { get; set; }
        public CTG_Command_ExportFCS()
        {
            // The block-input flag is the only flag this constructor sets.
            IsNeedBlockUserInput = true;
        }
        public ITubeManage TubeManage { set; get; }
        public override void Do()
        {
            TubeManage.ExportTubeToFile(this.FCSFilePath, this.Tube, FCSConvertConfig);
        }

        public override void Undo()
        {
            
        }


        public override void Serialize(IFormatter formatter, Stream stream)
        {
            
        }

        public override void Deserialize(IFormatter formatter, Stream stream)
        {
            
        }
    }
}
