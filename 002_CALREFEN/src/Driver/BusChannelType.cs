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
        EtherCAT = 4
    }
}
