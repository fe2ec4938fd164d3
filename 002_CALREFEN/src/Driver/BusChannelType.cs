using System.ComponentModel;

namespace CALREFEN.Driver
{
    /// <summary>
    /// Defines the types of clamps
    /// </summary>
    public enum BusChannelType
    {
        /// <summary>
        /// The numeric values are part of the contract and must not be renumbered.
        /// </summary>
        [Description("Unknown")]
        Unknown = 0,

        [Description("Digital")]
        Digital = 1,

        [Description("Analog")]
        Analog = 2,

        [Description("Profibus")]
        Profibus = 3,

        [Description("EtherCAT")]
        EtherCAT = 4,

        /// <summary>
        /// Raw byte range of a buslink (simulation and AMS links).
        /// </summary>
        [Description("ByteArray")]
        ByteArray = 5,

        [Description("EtherCAT_Master")]
        EtherCAT_Master = 6,

        [Description("EtherCAT_Terminal")]
        EtherCAT_Terminal = 7,

        /// <summary>
        /// Matches a channel of any type.
        /// </summary>
        [Description("Any")]
        OBJECT_TYPE_DONTCARE = 8,

        /// <summary>
        /// Names the clamp drivers use for the members above.
        /// </summary>
        None = Unknown,
        NotAllocated = Unknown,
        Undefined = Unknown,
        Bool = Digital,
        Coil = Digital,
        DigitalIO = Digital,
        Signal = Digital,
        Short = Analog,
        AnalogIO = Analog,
        Continuous = Analog,
        ProfiBus = Profibus
    }
}
