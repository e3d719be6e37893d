/*
 * Report element property: a named value shown in a report, placed by group and by its index
 * within the group.
 */
using System;

namespace CTG_ReportElement_RDC
{
    public enum Enum_PropertyGroup
    {
        Enum_PropertyGroup_Basic,
        Enum_PropertyGroup_Conclusion,
    }

    [Serializable]
    public abstract class CTG_Property
    {
        public abstract string Name { get; }

        public abstract string Value { get; }

        public abstract Enum_PropertyGroup Group { get; }

        public abstract int IndexofGroup { get; }

        public abstract CTG_Property Clone();
    }
}
