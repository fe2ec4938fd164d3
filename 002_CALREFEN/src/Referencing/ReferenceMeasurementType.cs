/*
 * Defines a bit-flag set of reference measurement kinds, their combinations and many alias names
 * for the same values, each tagged with a localized display text. The single kinds each take their
 * own bit (2, 4, 16, 32, 64, 128), so callers combine them with | and test them with &.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Babel;

namespace CALREFEN.Referencing
{
    [DataContract]
    [Flags]
    public enum ReferenceMeasurementType
    {
        // No reference measurement.
        [EnumMember]
        [LocalizedDescription("None")]
        None = 0,
        /// <summary>
        /// Undefined equals None, 0, and has no EnumMember, like every alias below, so data
        /// contract serialization writes such values under the EnumMember-marked name with the same
        /// value.
        /// </summary>
        [LocalizedDescription("None")]
        Undefined = None,

        [EnumMember]
        [LocalizedDescription("External White")]
        ExternalMax = 2,

        [EnumMember]
        [LocalizedDescription("External Black")]
        ExternalMin = 4,

        [EnumMember]
        [LocalizedDescription("Internal")]
        Internal = 16,

        /// <summary>
        /// External is 2 | 4 = 6, the white and black external references together.
        /// </summary>
        [EnumMember]
        [LocalizedDescription("External")]
        External = ExternalMax | ExternalMin,

        /// <summary>
        /// All is 2 | 4 | 16 = 22; CalibrationRange, WavelengthPixelRange and _Drift lie outside
        /// it, so a test against All does not include them.
        /// </summary>
        [EnumMember]
        [LocalizedDescription("All")]
        All = ExternalMax | ExternalMin | Internal,

        [EnumMember]
        [LocalizedDescription("Calibration range")]
        CalibrationRange = 32,

        [EnumMember]
        [LocalizedDescription("Wavelength pixel range")]
        WavelengthPixelRange = 64,

        [EnumMember]
        [LocalizedDescription("Drift")]
        _Drift = 128,

        // Names the programs use for the members above.
        [LocalizedDescription("External White")]
        Reference = ExternalMax,
        /// <summary>
        /// Because several names share one value, ToString may return any of them, but every alias
        /// carries the same LocalizedDescription text as the member it equals.
        /// </summary>
        [LocalizedDescription("External White")]
        Maximum = ExternalMax,
        [LocalizedDescription("External White")]
        MaximumCondition = ExternalMax,
        [LocalizedDescription("External Black")]
        Minimum = ExternalMin,
        [LocalizedDescription("External Black")]
        MinimumCondition = ExternalMin,
        // The outdoor references: the day reference is taken in light, the night one in the dark.
        [LocalizedDescription("External White")]
        ExternalDay = ExternalMax,
        [LocalizedDescription("External Black")]
        ExternalNight = ExternalMin,
        [LocalizedDescription("External White")]
        SpectralReferenceMeasurementWhiteReference = ExternalMax,
        [LocalizedDescription("External")]
        Reflection = External,
        [LocalizedDescription("External")]
        TransmissionAndReflection = External,
        [LocalizedDescription("External")]
        ExternalRequest = External,
        [LocalizedDescription("Internal")]
        Dark = Internal,
        [LocalizedDescription("Internal")]
        InternalDark = Internal,
        [LocalizedDescription("Internal")]
        InternalReference = Internal,
        [LocalizedDescription("All")]
        ReferenceBasic = All,
        [LocalizedDescription("All")]
        Spectral = All,
        [LocalizedDescription("All")]
        CalibrationReference = All
    }
}
