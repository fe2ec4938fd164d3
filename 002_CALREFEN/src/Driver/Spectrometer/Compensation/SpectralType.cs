namespace CALREFEN.Driver.Spectrometer.Compensation
{
    /// <summary>
    /// Member order matches SpectralTypeData, so casts between them map by value.
    /// </summary>
    public enum SpectralType
    {
        Reflection,
        Transmission,
        Bypass,
        // The bypass carries the reference signal.
        Reference = Bypass,
    }
}
