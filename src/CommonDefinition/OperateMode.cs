using System;

namespace CommonDefinition
{
    public enum OperateMode { Summit }
}
