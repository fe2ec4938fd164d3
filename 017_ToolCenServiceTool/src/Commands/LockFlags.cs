using System;

namespace Tool.CenServiceTool.Commands
{
    /// <summary>
    /// Parts of a descriptor that a LockDescriptorCmd locks; None unlocks.
    /// </summary>
    [Flags]
    public enum LockFlags : byte
    {
        None = 0,
        Data = 1,
        Name = 2,
        Value = 4,
        Unit = 8,
    }
}
