namespace CALREFEN.Driver.Beckhoff.Ads
{
    /// <summary>
    /// Behaviour which is used when an BusError occurs
    /// </summary>
    public enum OutputBehaviour : byte
    {
        /// <summary>
        /// Keep the last valid output values
        /// </summary>
        OutputAsIs = 0x00,

        /// <summary>
        /// Clear all output values to a save value
        /// </summary>
        ClearOutput = 0x01,
    }
}
