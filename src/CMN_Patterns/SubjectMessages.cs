/*
 * Message ids that subjects send to their observers through Notify. Each enum has its own range
 * so that an observer can tell the messages apart.
 */
namespace CMN_Patterns.Observer
{
    /// <summary>
    /// Messages of a tube or the tube manager about its data.
    /// </summary>
    public enum EnumSubjectMessage
    {
        Add = 2001,
        DeleteRange,
        NameChanged,
        SampleIDChange,
        CytometerInfoChanged,
        FCSImportStart,
        FCSImportCompleted,
    }

    /// <summary>
    /// Messages of a tube about its settings and sign-offs.
    /// </summary>
    public enum EnumTubeEvent
    {
        ParameterChanged = 2101,
        Applyed,
        LabelApplyed,
        ShowFocus,
        Tube_AnalysisInfoChanged,
        Tube_ReviewInfoChanged,
    }

    /// <summary>
    /// Messages about the acquisition settings and signal values.
    /// </summary>
    public enum CollectMessage
    {
        COLLECT_CYTOMETERINFOCHANGE_MRI = 2201,
        COLLECT_CHANNELLABELCHANGE_MRI,
        COLLECT_COMPENSATIONINFOCHANGE_MRI,
        COLLECT_CUSTOMSIGNALCHANGE_MRI,
        COLLECT_SIGNALVALUECHANGECLEAR_MRI,
        COLLECT_SIGNALVALUECOMPENSATION_MRI,
        COLLECT_SIGNALVALUEDEALED_MRI,
        COLLECT_TUBEHAVENOFILETYPE_MRI,
    }
}
