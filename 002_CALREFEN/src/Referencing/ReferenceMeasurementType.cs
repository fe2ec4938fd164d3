using System;
using System.Runtime.Serialization;
using CALREFEN.Babel;

namespace CALREFEN.Referencing
{
    /// <summary>
    /// Values are bit flags, so a request can combine several measurements. External and All are
    /// unions of the single bits.
    /// </summary>
    [DataContract]
    [Flags]
    public enum ReferenceMeasurementType
    {
        // No reference measurement.
        None = 0,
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

        [EnumMember]
        [LocalizedDescription("External")]
        External = ExternalMax | ExternalMin,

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
        Reference = ExternalMax,
        Maximum = ExternalMax,
        MaximumCondition = ExternalMax,
        Minimum = ExternalMin,
        MinimumCondition = ExternalMin,
        SpectralReferenceMeasurementWhiteReference = ExternalMax,
        Reflection = External,
        TransmissionAndReflection = External,
        Dark = Internal,
        InternalDark = Internal,
        InternalReference = Internal,
        ReferenceBasic = All,
        Spectral = All,
        CalibrationReference = All
    }
}
