using System;

namespace CALREFEN.Driver.Beckhoff.Ads
{
    /// <summary>
    /// ADS-specific enumeration for settings the StateFlags (ADS-Protocol, Vol. 2, S. 27 Tabelle 2)
    /// </summary>
    [Flags]
    public enum StateFlagsEnum : ushort
    {
        /// <summary>
        /// No StateFlags: Request
        /// </summary>
        None = 0x0000,

        /// <summary>
        /// StateFlags: Response
        /// </summary>
        Response = 0x0001,

        /// <summary>
        /// StateFlags: No Return
        /// </summary>
        NoReturn = 0x0002,

        /// <summary>
        /// StateFlags: ADS Command
        /// </summary>
        AdsCommand = 0x0004,

        /// <summary>
        /// StateFlags: System Command
        /// </summary>
        SystemCommand = 0x0008,

        /// <summary>
        /// StateFlags: High Priority Command
        /// </summary>
        HighPriorityCommand = 0x0010,

        /// <summary>
        /// StateFlags: Time Stamp Added
        /// </summary>
        TimestampAdded = 0x0020,

        /// <summary>
        /// StateFlags: UDP Command
        /// </summary>
        UdpCommand = 0x0040,

        /// <summary>
        /// StateFlags: Init Command
        /// </summary>
        InitCommand = 0x0080,

        /// <summary>
        /// StateFlags: Broadcast
        /// </summary>
        Broadcast = 0x8000
    }
}
