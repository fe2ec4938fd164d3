using System;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Bit mask to select the right parameters
    /// </summary>
    [Serializable]
    [Flags]
    public enum ParameterFilter : uint
    {
        /// <summary>
        /// Measurement parameters
        /// </summary>
        Measurement = 1 << 0,

        /// <summary>
        /// Calibration parameters
        /// </summary>
        Calibration = 1 << 1,

        /// <summary>
        /// Configuration parameters
        /// </summary>
        Configuration = 1 << 2,

        /// <summary>
        /// Diagnostic parameters
        /// </summary>
        Diagnostic = 1 << 3,

        /// <summary>
        /// All parameters
        /// </summary>
        All = Measurement | Calibration | Configuration | Diagnostic,

        /// <summary>
        /// parameters of the subcomponents
        /// </summary>
        SubcomponentParameter = 1 << 4,

        // Names callers use for the members above.
        DeviceParameter = Measurement,
        ConfigProperty = Configuration,
        ChangeAllowed = All
    }
}
