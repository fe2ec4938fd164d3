namespace CALREFEN.GalmeDor;

/// <summary>
/// Constants of the command line help.
/// </summary>
public static class Constants
{
    /// <summary>
    /// The device entries that the spectrometer devices save, load, delete and extend besides the
    /// file content types: the device profile and the 3S data.
    /// </summary>
    public const string DeviceNames = "DeviceProfile | 3S";
}
