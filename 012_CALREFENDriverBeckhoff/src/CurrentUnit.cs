namespace CALREFEN.Driver.Beckhoff
{
    /// <summary>
    /// Current Unit
    /// </summary>
    public enum CurrentUnit
    {
        /// <summary>
        /// Ampere
        /// </summary>
        Ampere = 0,

        /// <summary>
        /// Milli Ampere
        /// </summary>
        MilliAmpere = 1
    }
}
