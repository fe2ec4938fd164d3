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
        /// Names the clamp drivers use for the members above; each carries its member's description,
        /// since ToString may give either name of a value.
        /// </summary>
        [Description("Unknown")] None = Unknown,
        [Description("Unknown")] NotAllocated = Unknown,
        [Description("Unknown")] Undefined = Unknown,
        [Description("Digital")] Bool = Digital,
        [Description("Digital")] Coil = Digital,
        [Description("Digital")] DigitalIO = Digital,
        [Description("Digital")] Signal = Digital,
        [Description("Analog")] Short = Analog,
        [Description("Analog")] AnalogIO = Analog,
        [Description("Analog")] Continuous = Analog,
        [Description("Profibus")] ProfiBus = Profibus
    }
}
