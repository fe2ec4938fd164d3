using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Type of spectrometer output
    /// </summary>
    /// <remarks>Not all types are used for every type of spectrometer</remarks>
    [DataContract]
    [ComVisible(true)]
    public enum SpectrumType
    {
        /// <summary>
        /// Unknown
        /// </summary>
        [EnumMember]
        Unknown = 0,

        /// <summary>
        /// Energy
        /// </summary>
        [EnumMember]
        Energy = 1,

        /// <summary>
        /// Reflectance
        /// </summary>
        [EnumMember]
        R = 2,

        /// <summary>
        /// Reflectance [%]
        /// </summary>
        [EnumMember]
        RPercent = 3,

        /// <summary>
        /// Transmission
        /// </summary>
        [EnumMember]
        T = 4,

        /// <summary>
        /// Transmission [%]
        /// </summary>
        [EnumMember]
        TPercent = 5,

        /// <summary>
        /// Absorption
        /// </summary>
        [EnumMember]
        Absorbance = 6,

        /// <summary>
        /// Absorbance [%]
        /// </summary>
        [EnumMember]
        AbsorbancePercent = 7,

        /// <summary>
        /// Absorptance[%]
        /// </summary>
        [EnumMember]
        AbsorptancePercent = 8,

        /// <summary>
        /// Log(1/R)
        /// </summary>
        [EnumMember]
        Log1R = 9,

        /// <summary>
        /// Absorptance
        /// </summary>
        [EnumMember]
        Absorptance = 10,

        /// <summary>
        /// W m^2/sr Micron
        /// </summary>
        [EnumMember]
        SrKj = 11,

        /// <summary>
        /// W m^2/sr Milli
        /// </summary>
        [EnumMember]
        SrMj = 12,

        /// <summary>
        /// W sr / nm m^2
        /// </summary>
        [EnumMember]
        NmNj = 13,

        /// <summary>
        /// W sr / nm m^2
        /// </summary>
        [EnumMember(Value = "Nmµj")]
        Nmmicroj = 14,

        /// <summary>
        /// W m^2/sr MicronInv
        /// </summary>
        [EnumMember]
        KjSr = 15,

        /// <summary>
        /// W m^2/sr MilliInv
        /// </summary>
        [EnumMember]
        MjSr = 16,

        /// <summary>
        /// W sr/ nm m^2
        /// </summary>
        [EnumMember]
        NjNm = 17,

        /// <summary>
        /// W sr/ nm m^2
        /// </summary>
        [EnumMember(Value = "µjNm")]
        microjNm = 18,

        /// <summary>
        /// W m^2 /sr
        /// </summary>
        [EnumMember]
        MwSr = 19,

        /// <summary>
        /// W m^2 giga /sr
        /// </summary>
        [EnumMember]
        GwSr = 20,

        /// <summary>
        /// W sr/ nm m^2
        /// </summary>
        [EnumMember(Value = "µwNm")]
        microwNm = 21,

        /// <summary>
        /// W sr/ nm m^2
        /// </summary>
        [EnumMember]
        mwNm = 22,

        /// <summary>
        /// FFT target
        /// </summary>
        [EnumMember]
        Fft = 23,

        /// <summary>
        /// Derivative
        /// </summary>
        [EnumMember]
        Derivative = 24,

        /// <summary>
        /// Emission
        /// </summary>
        [EnumMember]
        Emission = 25,

        /// <summary>
        /// cts / ms
        /// </summary>
        [EnumMember(Value = "cts/ms")]
        CtsMs = 26,

        /// <summary>
        /// W m^2/sr NanoMeter
        /// </summary>
        [EnumMember(Value = "W / (m² nm)")]
        wNm = 27,

        /// <summary>
        /// W m^2/sr NanoMeter
        /// </summary>
        [EnumMember(Value = "W / (sr m² nm)")]
        wSrMNm = 28,

        /// <summary>
        /// W m^2/sr NanoMeter
        /// </summary>
        [EnumMember(Value = "W / (sr cm² nm)")]
        wSrCmNm = 29,

        /// <summary>
        /// mW m^2/sr NanoMeter
        /// </summary>
        [EnumMember(Value = "mW / (sr m² nm)")]
        mwSrMNm = 30,

      // Types of their own, numbered on from the last member above.
      /// <summary>
      /// Emission [%]
      /// </summary>
      [EnumMember]
      EmissionPercent = 31,

      /// <summary>
      /// Percent of an unnamed quantity
      /// </summary>
      [EnumMember]
      Pct = 32,

      /// <summary>
      /// A type without a unit label
      /// </summary>
      [EnumMember]
      Other = 33,

      /// <summary>
      /// Normalized
      /// </summary>
      [EnumMember]
      Normalized = 34,

      /// <summary>
      /// Diffuse normalized
      /// </summary>
      [EnumMember]
      DiffuseNormalized = 35,

      /// <summary>
      /// Relative power
      /// </summary>
      [EnumMember]
      RelativePower = 36,

      /// <summary>
      /// Absolute irradiance
      /// </summary>
      [EnumMember]
      AbsoluteIrradiance = 38,

      /// <summary>
      /// Transmission irradiance
      /// </summary>
      [EnumMember]
      TransmissionIrradiance = 39,

      /// <summary>
      /// Absolute transmission irradiance
      /// </summary>
      [EnumMember]
      AbsoluteTransmissionIrradiance = 40,

      /// <summary>
      /// Color values L, Y and B, and their rates (per time unit) together with R
      /// </summary>
      [EnumMember]
      L = 41,
      [EnumMember]
      Y = 42,
      [EnumMember]
      B = 43,
      [EnumMember]
      LRate = 44,
      [EnumMember]
      YRate = 45,
      [EnumMember]
      BRate = 46,
      [EnumMember]
      RRate = 47,

      /// <summary>
      /// Linear response compensation values; LR2 types are inverted to LR4 before use
      /// </summary>
      [EnumMember]
      LinearResponse = 48,
      [EnumMember]
      RadiancePower_LR2 = 49,
      [EnumMember]
      IrradiancePower_LR2 = 50,
      [EnumMember]
      Transmission_LR2 = 51,
      [EnumMember]
      SpectralSensitivity_LR4 = 52,
      [EnumMember]
      RadiancePower_LR4 = 53,
      [EnumMember]
      IrradiancePower_LR4 = 54,
      [EnumMember]
      Transmission_LR4 = 55,

      /// <summary>
      /// Film thickness
      /// </summary>
      [EnumMember]
      FilmThickness = 58,

      /// <summary>
      /// Reflectance and transmittance measured against a substrate base
      /// </summary>
      [EnumMember]
      ReflectanceWithSubBase = 59,
      [EnumMember]
      TransmittanceWithSubBase = 60,

      /// <summary>
      /// Smoothed derivative
      /// </summary>
      [EnumMember]
      SmoothDerivative = 61,

      /// <summary>
      /// Absolute and relative values, net values and deviations
      /// </summary>
      [EnumMember]
      Absolute = 62,
      [EnumMember]
      Relative = 63,
      [EnumMember]
      Netto = 64,
      [EnumMember]
      Deviation = 65,
    }
}
