using CALREFEN.Babel;

namespace CALREFEN.Driver.Beckhoff
{
    /// <summary>
    /// Use this enum for setting the different 3681 Voltage ranges in the BCExtDigital configuration dialog
    /// </summary>
    public enum Beckhoff3681RangeVoltage
    {
        /// <summary>
        /// Voltage Range 300V
        /// </summary>
        [LocalizedDescription("Beckhoff_300V")]
        Range_300V = 0,

        /// <summary>
        /// Voltage Range 30V
        /// </summary>
        [LocalizedDescription("Beckhoff_30V")]
        Range_30V = 1,

        /// <summary>
        /// Voltage Range 3V
        /// </summary>
        [LocalizedDescription("Beckhoff_3V")]
        Range_3V = 2,

        /// <summary>
        /// Voltage Range 300mV
        /// </summary>
        [LocalizedDescription("Beckhoff_300mV")]
        Range_300mV = 3,

        /// <summary>
        /// Voltage Range Automatic
        /// </summary>
        [LocalizedDescription("Beckhoff_Automatic")]
        Range_Auto = 4,
    }
}
