/*
 * Hands out tube commands: each method returns a new command instance typed as its interface. A
 * static slot holds a callback that gets a gate's name and UID. Callers fill in the command's
 * properties before running it, because nothing here configures a command. The static callback is
 * shared by every user of the class and keeps whatever value was assigned last.
 */
using CTG_Tube_RDC;
using log4net;
using CMN_DataManage;
using CTG_Signal_RDC;
using CTG_MessageNotify;
using CTG_Cytometer_RDC;

namespace EldaTec
{
    /// <summary>
    /// For the commands shown, the concrete classes have no access modifier and so are internal.
    /// These public methods are how other assemblies obtain them, and those assemblies see only the
    /// interface members.
    /// </summary>
    public class CommandFactory
    {
        /// <summary>
        /// 获取门名和门UID的委托
        /// </summary>
        public static GetGateNameAndUIDDelegate GetGateNameAndUID
        {
            // Null until assigned; invoking the delegate before that throws
            // NullReferenceException.
            get;
            set;
        }


        /// <summary>
        /// A fresh instance per call matters. An add-tube command keeps the tube it created, and on
        /// a second Do it only makes that tube current again, so reusing one instance would not add
        /// a second tube. The command also needs TubeManage, CytometerInfo, CompensationInfoHeight
        /// and CompensationInfoArea set, or Do throws.
        /// </summary>
        public static ICommand_AddTube CreateAddTube()
        {
            return new CTG_Command_AddTube();
        }
        public static ICommand_AddTube_Name CreateAddTube_Name()
        {
            return new CTG_Command_AddTube_Name();
        }
        public static ICommand_ApplyStoppingRulesTo CreateApplyStoppingRulesTo()
        {
            return new CTG_Command_ApplyStoppingRulesTo();
        }
        public static ICommand_ApplyTubeParamTo CreateApplyTubeParamTo()
        {
            return new CTG_Command_ApplyTubeParamTo();
        }
        public static ICommand_BatchChangeTubeGains CreateBatchChangeTubeGains()
        {
            return new CTG_Command_BatchChangeTubeGains();
        }
        public static ICommand_ChangeChannelDelay CreateChangeChannelDelay()
        {
            return new CTG_Command_ChangeChannelDelay();
        }
        public static ICommand_ChangeChannelName CreateChangeChannelName()
        {
            return new CTG_Command_ChangeChannelName();
        }
        public static ICommand_CopyTube CreateCopyTube()
        {
            return new CTG_Command_CopyTube();
        }
        public static ICommand_DeleteTube CreateDeleteTube()
        {
            return new CTG_Command_DeleteTube();
        }
        public static ICommand_DeleteTubeList CreateDeleteTubeList()
        {
            return new CTG_Command_DeleteTubeList();
        }
        public static ICommand_ExportFCS CreateExportFCS()
        {
            return new CTG_Command_ExportFCS();
        }
        public static ICommand_ImportFCSToTube CreateImportFCSToTube()
        {
            return new CTG_Command_ImportFCSToTube();
        }
        public static ICommand_LoadAndUnloadTube CreateLoadAndUnloadTube()
        {
            return new CTG_Command_LoadAndUnloadTube();
        }
        public static ICommand_LoadTube CreateLoadTube()
        {
            return new CTG_Command_LoadTube();
        }
        public static ICommand_LoadListTube CreateLoadListTube()
        {
            return new CTG_Command_LoadListTube();
        }
        public static ICommand_ModifyTubeAttribute CreateModifyTubeAttribute()
        {
            return new CTG_Command_ModifyTubeAttribute();
        }
        public static ICommand_ModifyTubeName CreateModifyTubeName()
        {
            return new CTG_Command_ModifyTubeName();
        }
        public static ICommand_ModifyTubeSampleID CreateModifyTubeSampleID()
        {
            return new CTG_Command_ModifyTubeSampleID();
        }
        public static ICommand_ModifyWidthChannel CreateModifyWidthChannel()
        {
            return new CTG_Command_ModifyWidthChannel();
        }
        public static ICommand_NextTube CreateNextTube()
        {
            return new CTG_Command_NextTube();
        }
        public static ICommand_ReconstructTube CreateReconstructTube()
        {
            return new CTG_Command_ReconstructTube();
        }
        public static ICommand_SaveTube CreateSaveTube()
        {
            return new CTG_Command_SaveTube();
        }
        public static ICommand_SetChannel CreateSetChannel()
        {
            return new CTG_Command_SetChannel();
        }
        public static ICommand_SetChannelLabel CreateSetChannelLabel()
        {
            return new CTG_Command_SetChannelLabel();
        }
        public static ICommand_SetCurrentTube CreateSetCurrentTube()
        {
            return new CTG_Command_SetCurrentTube();
        }
        public static ICommand_SetGain CreateSetGain()
        {
            return new CTG_Command_SetGain();
        }
        public static ICommand_SetGains CreateSetGains()
        {
            return new CTG_Command_SetGains();
        }
        public static ICommand_SetThreshold CreateSetThreshold()
        {
            return new CTG_Command_SetThreshold();
        }
        public static ICommand_SortTube CreateSortTube()
        {
            return new CTG_Command_SortTube();
        }
        public static ICommand_SwitchFCSFile CreateSwitchFCSFile()
        {
            return new CTG_Command_SwitchFCSFile();
        }
        public static ICommand_AddCustomSignal CreateAddCustomSignal()
        {
            return new CTG_Command_AddCustomSignal();
        }
        public static ICommand_ModifyCustomSignal CreateModifyCustomSignal()
        {
            return new CTG_Command_ModifyCustomSignal();
        }
        public static ICommand_DeleteCustomSignal CreateDeleteCustomSignal()
        {
            return new CTG_Command_DeleteCustomSignal();
        }
        public static ICommand_SetCustomSignal CreateSetCustomSignal()
        {
            return new CTG_Command_SetCustomSignal();
        }

        public static ICommand_ApplyChannelSettingToTubes CreateApplyChannelSettingToTubes()
        {
            return new CTG_Command_ApplyChannelSettingToTubes();
        }

        public static ICommand_ApplyLabelSettingToTubes CreateApplyLabelSettingToTubes()
        {
            return new CTG_Command_ApplyLabelSettingToTubes();
        }

        public static ICommand_ClearEvent CreateClearEvent()
        {
            return new CTG_Command_ClearEvent();
        }

        public static ICommand_SetCollectTube CreateSetCollectTube()
        {
            return new CTG_Command_SetCollectTube();
        }

        public static ICommand_SetCollectTubeWithCurrent CreateSetCollectTubeWithCurrent()
        {
            return new CTG_Command_SetCollectTubeWithCurrent();
        }


        /// <summary>
        /// The returned command throws in Do unless both Tube and ApplyTubeList are set.
        /// </summary>
        public static ICommand_ApplyTubeCustomizedParametersTo CreateApplyTubeCustomizedParametersToCommand()
        {
            return new CTG_Command_ApplyTubeCustomizedParametersTo();
        }

        public static ICommand_DeleteTubeCatalogRelation CreateDeleteTubeCatalogRelation()
        {
            return new CTG_Command_DeleteTubeCatalogRelation();
        }

        /// <summary>
        /// Besides the add-tube inputs, the returned command needs Count of at least one, and
        /// builds each tube's name from NamePrefix, StartIndex and IndexFormatStyle. Each batch
        /// needs its own instance, because the command keeps the last tube it made.
        /// </summary>
        public static ICommandAddMultipleTubes CreateAddMultipleTubse()
        {
            return new CTG_Command_AddMultipleTubes();
        }
        public static ICommand_ReviewTubes CreateReviewTubes()
        {
            return new CTG_Command_ReviewTubes();
        }
        public static ICommand_CancelReviewTubes CreateCancelReviewTubes()
        {
            return new CTG_Command_CancelReviewTubes();
        }

        public static ICommand_SetAnalysisTime CreateSetAnalysisTime()
        {
            return new CTG_Command_SetAnalysisTime();
        }

        public static ICommand_CancelAnalysisTime CreateCancelAnalysisTime()
        {
            return new CTG_Command_CancelAnalysisTime();
        }

        public static ICommand_AutoNumberingTubeName CreateAutoNumberingTubeName()
        {
            return new CTG_Command_AutoNumberingTubeName();
        }


        public static ICommand_ShowFouceTube CreateShowFouceTube()
        {
            return new CTG_Command_ShowFouceTube();
        }

    }
}
