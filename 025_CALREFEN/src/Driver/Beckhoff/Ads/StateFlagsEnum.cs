using System;

namespace CALREFEN.Driver.Beckhoff.Ads
{
    /// <summary>
    /// Represents the state flags of an AMS header.
    /// </summary>
    [Flags]
    public enum StateFlagsEnum : ushort
    {
        /// <summary>
        /// Single-bit flags combined with |. Broadcast uses the top bit, 0x8000, of the ushort.
        /// </summary>
        None = 0x0,
        Response = 0x1,
        NoReturn = 0x2,
        AdsCommand = 0x4,
        SystemCommand = 0x8,
        HighPriorityCommand = 0x10,
        TimestampAdded = 0x20,
        UdpCommand = 0x40,
        InitCommand = 0x80,
        Broadcast = 0x8000
    }
}
