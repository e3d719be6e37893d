/*
 * Report element property: a named value shown in a report, placed by group and by its index
 * within the group.
 */
using System;

namespace CTG_ReportElement_RDC
{
    /// <summary>
    /// Report group a property is shown in.
    /// </summary>
    public enum Enum_PropertyGroup
    {
        Enum_PropertyGroup_Basic,
        Enum_PropertyGroup_Conclusion,
    }

    /// <summary>
    /// A named value shown in a report.
    /// </summary>
    [Serializable]
    public abstract class CTG_Property
    {
        /// <summary>
        /// Name shown in the report.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Value shown in the report.
        /// </summary>
        public abstract string Value { get; }

        /// <summary>
        /// Group the property is shown in.
        /// </summary>
        public abstract Enum_PropertyGroup Group { get; }

        /// <summary>
        /// Position of the property within its group.
        /// </summary>
        public abstract int IndexofGroup { get; }

        /// <summary>
        /// A copy of the property.
        /// </summary>
        public abstract CTG_Property Clone();
    }
}
