namespace CALREFEN.Driver.Constants
{
    using CALREFEN.Babel;
    using CALREFEN.Common.Reflection;

    /// <summary>
    ///     Some of the most common measurement types available to numerical channels
    /// </summary>
    [ReflectionKnownType(ReflectionScope.Global)]
    public enum NumericalMeasurementType
    {
        /// <summary>
        ///     Sheet Resistance Measurement (Ω/sq)
        /// </summary>
        [LocalizedDescription("Sheet Resistance")]
        SheetResistance,

        /// <summary>
        ///     Length, thickness, width (mm, m, cm, µm, inch)
        /// </summary>
        [LocalizedDescription("Distance")]
        Distance,

        /// <summary>
        ///     The Linespeed of the belt
        /// </summary>
        [LocalizedDescription("Linespeed")]
        Linespeed,

        /// <summary>
        ///     A temperature measurement (°C)
        /// </summary>
        [LocalizedDescription("Temperature")]
        Temperature,

        /// <summary>
        ///     A voltage measurement (mV)
        /// </summary>
        [LocalizedDescription("Numerical_Voltage")]
        Voltage,

        /// <summary>
        ///     A current measurement (A)
        /// </summary>
        [LocalizedDescription("Numerical_Current")]
        Current,

        /// <summary>
        ///     Real value of a complex number
        /// </summary>
        [LocalizedDescription("NumericalMeasurementType_RealValue")]
        RealValue,

        /// <summary>
        ///     Imaginary value of a complex number
        /// </summary>
        [LocalizedDescription("NumericalMeasurementType_ImaginaryValue")]
        ImaginaryValue,
        /// <summary>
        /// Power (W)
        /// </summary>
        [LocalizedDescription("Numerical_Power")]
        Power,

        /// <summary>
        ///     Numerical value of unspecified origin (undefined unit)
        /// </summary>
        [LocalizedDescription("Numerical_Value")]
        Unspecified = 0xFF,

        /// <summary>
        ///     Name used by the clamp drivers for <see cref="Unspecified"/>
        /// </summary>
        [LocalizedDescription("Numerical_Value")]
        None = Unspecified,

        // Another name for Unspecified.
        [LocalizedDescription("Numerical_Value")]
        Unknown = Unspecified,

        // Names the tag-mapped IO functions use: any kind of value, and a plain real value.
        [LocalizedDescription("Numerical_Value")]
        All = Unspecified,
        [LocalizedDescription("NumericalMeasurementType_RealValue")]
        Scalar = RealValue
    }
}
