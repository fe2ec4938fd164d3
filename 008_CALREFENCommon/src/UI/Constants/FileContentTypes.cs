namespace CALREFEN.Common.UI.Constants
{
    /// <summary>
    /// Names of the file entries a spectrometer device reads and writes, as the devices compare
    /// them (case-insensitive).
    /// </summary>
    public static class FileContentTypes
    {
        public const string FactoryConfiguration = "FactoryConfiguration";
        public const string DirectedStraylight = "DirectedStraylight";
        public const string MaxRefCert = "MaxRefCert";
        public const string MinRefCert = "MinRefCert";
        public const string Rfb = "Rfb";
        public const string SpectralSensitivity = "SpectralSensitivity";
    }
}
