using CALREFEN.Babel;

namespace CALREFEN.Driver.Beckhoff
{
    /// <summary>
    /// Use this enum for setting the different 3681 Current ranges in the BCExtDigital configuration dialog
    /// </summary>
    public enum Beckhoff3681RangeCurrent
    {
        /// <summary>
        /// Current Range 10A
        /// </summary>
        [LocalizedDescription("Beckhoff_10A")]
        Range_10A = 0,

        /// <summary>
        /// Current Range 1A
        /// </summary>
        [LocalizedDescription("Beckhoff_1A")]
        Range_1A = 1,

        /// <summary>
        /// Current Range 100mA
        /// </summary>
        [LocalizedDescription("Beckhoff_100mA")]
        Range_100mA = 2,

        /// <summary>
        /// Current Range Automatic
        /// </summary>
        [LocalizedDescription("Beckhoff_Automatic")]
        Range_Auto = 3,
    }
}
