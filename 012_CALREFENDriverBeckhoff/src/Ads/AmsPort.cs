namespace CALREFEN.Driver.Beckhoff.Ads
{
    /// <summary>
    /// AMS port enumeration
    /// </summary>
    public enum AmsPort : ushort
    {
        /// <summary>
        /// Default AMS port for register access
        /// </summary>
        Register = 100,

        /// <summary>
        /// Default AMS port for process data communication
        /// </summary>
        ProcessData = 300,

        /// <summary>
        /// Default AMS port for access to the write-control register
        /// </summary>
        WriteControl = 800,

        /// <summary>
        /// AMS port on the host
        /// </summary>
        Host = 0xFFFE
    }
}
