namespace CALREFEN.Driver.Beckhoff
{
    /// <summary>
    /// Voltage Unit
    /// </summary>
    public enum VoltageUnit
    {
        /// <summary>
        /// Volt
        /// </summary>
        Volt = 0,

        /// <summary>
        /// Milli Volt
        /// </summary>
        MilliVolt = 1,

        /// <summary>
        /// Micro Volt
        /// </summary>
        MicroVolt = 2
    }
}
