namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Download
{
    /// <summary>
    /// The checksum is a plain uint byte sum. ByteNumbIst counts the bytes written and ByteNumbSoll
    /// is the sector size.
    /// </summary>
    public class Sector
    {
        public uint Address;

        /// <summary>
        /// Calculate at date change!!!!!!
        /// </summary>
        public uint CheckSum;

        /// <summary>
        /// Calculate at date change!!!!!!
        /// </summary>
        public uint ByteNumbIst;

        /// <summary>
        /// Write at date change!!!!!!
        /// </summary>
        public uint ByteNumbSoll;
    }
}
