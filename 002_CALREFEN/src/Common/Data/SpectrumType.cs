namespace CALREFEN.Common.Data
{
  /// <summary>Describes the conversion to be applied to the values of a spectrum.
  /// </summary>
  public enum SpectrumType
  {
    /// <summary>
    /// Unknown
    /// </summary>
    Unknown,
    /// <summary>
    /// Raw photon counts if not changed by device configuration.
    /// </summary>
    Energy,
    /// <summary>
    /// Reflectance. Note that this requires a dark spectrum to calulate R=(SampleSpectrum - DarkSpectrum)/(WhiteSpectrum - DarkSpectrum)
    /// </summary>
    R,
    /// <summary>
    /// Reflectance in percent
    /// </summary>
    RPercent,
    /// <summary>
    /// Transmittance. Note that this requires a dark spectrum to calulate T=(SampleSpectrum - DarkSpectrum)/(ReferenceSpectrum - DarkSpectrum)
    /// </summary>
    T,
    /// <summary>
    /// Transmittance in percent
    /// </summary>
    TPercent,
    /// <summary>
    /// Absorbance
    /// </summary>
    Absorbance,
    /// <summary>
    /// Absorbance in percent
    /// </summary>
    AbsorbancePercent,
    /// <summary>
    /// Absorptance in Percent
    /// </summary>
    AbsorptancePercent,
    /// <summary>
    /// Members have no explicit values, so each one's number is its position; inserting a member or
    /// changing the order shifts every later value.
    /// </summary>
    Log1R,
    /// <summary>
    /// Absorptance. Note that this requires a dark spectrum to calulate 1-(SampleSpectrum - DarkSpectrum)/(ReferenceSpectrum - DarkSpectrum)
    /// </summary>
    Absorptance,
    /// <summary>
    /// The following unit members are numbered by position like the rest; adding one anywhere but
    /// the end shifts the numbers of Fft and Derivative.
    /// </summary>
    SrKj,
    SrMj,
    NmNj,
    Nmµj,
    KjSr,
    MjSr,
    NjNm,
    µjNm,
    MwSr,
    GwSr,
    µwNm,
    mwNm,
    /// <summary>
    /// Fast Fourier Transformation.
    /// </summary>
    Fft,
    /// <summary>
    /// Derivative.
    /// </summary>
    Derivative
  }
}
