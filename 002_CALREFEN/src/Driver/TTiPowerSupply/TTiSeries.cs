using CALREFEN.Babel;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Driver.TTiPowerSupply
{
    /// <summary>
    /// The series of the power supply
    /// </summary>
    [ReflectionKnownType]
    public enum TTiSeries
    {
        /// <summary>
        /// QL355T
        /// </summary>
        [LocalizedDescription("QL355T")]
        QL355T = 1,

        /// <summary>
        /// PL155
        /// </summary>
        [LocalizedDescription("PL155")]
        PL155 = 2,
    }
}
