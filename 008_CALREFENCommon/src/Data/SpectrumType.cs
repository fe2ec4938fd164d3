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
      // Names callers use for the members above.
      None = Unknown,
      Intensity = Energy,
      Reflective = R,
      ReflectivePercent = RPercent,
      Transmissive = T,
      TransmissivePercent = TPercent,
      Remission = Log1R,
      Fluorescence = Emission,
      Nmµj = Nmmicroj,
      µjNm = microjNm,
      µwNm = microwNm,
    }
}
