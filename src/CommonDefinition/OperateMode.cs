using System;

namespace CommonDefinition
{
    /// <summary>
    /// Operating mode of the tube manager.
    /// </summary>
    public enum OperateMode
    {
        Summit
    }
}
