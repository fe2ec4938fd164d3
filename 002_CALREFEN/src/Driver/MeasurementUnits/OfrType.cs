using CALREFEN.Babel;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Driver.MeasurementUnits
{
    /// <summary>
    /// Defines the different OFR models that are supported
    /// </summary>
    [ReflectionKnownType]
    public enum OfrType
    {
        /// <summary>
        /// Probe Hardware Interface for single-beam middle-infrared MIR spectroscopy.
        /// </summary>
        [LocalizedDescription("OFR 104")]
        Ofr104 = 104,

        /// <summary>
        /// Probe Hardware Interface for double-beam near-infrared NIR spectroscopy.
        /// </summary>
        [LocalizedDescription("OFR 155")]
        Ofr155 = 155,

        [LocalizedDescription("OFR 104")]
        OfrType104 = Ofr104,
    }
}
