namespace CALREFEN.Driver.Beckhoff.Ads
{
    /// <summary>
    /// Represents the AMS port.
    /// </summary>
    public enum AmsPort : ushort
    {
        /// <summary>
        /// These are explicit port numbers, not ordinals. Host at 65534 sits just below the ushort
        /// maximum.
        /// </summary>
        Register = 100,
        ProcessData = 300,
        WriteControl = 800,
        Host = 65534
    }
}
