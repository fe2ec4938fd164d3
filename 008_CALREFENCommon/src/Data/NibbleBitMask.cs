using System;
using System.ComponentModel;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Enum of available bit masks for nibbles.
    /// </summary>
    [Flags]
    public enum NibbleBitMask
    {
        /// <summary>
        /// Bit 0 .
        /// </summary>
        [Description("Bit 0")]
        Bit0 = 1 << 0,
        /// <summary>
        /// Bit 1 .
        /// </summary>
        [Description("Bit 1")]
        Bit1 = 1 << 1,
        /// <summary>
        /// Bit 2 .
        /// </summary>
        [Description("Bit 2")]
        Bit2 = 1 << 2,
        /// <summary>
        /// Bit 3 .
        /// </summary>
        [Description("Bit 3")]
        Bit3 = 1 << 3
    }
}
