namespace CALREFEN.Driver.Beckhoff.Ads
{
    /// <summary>
    /// Represents the output behaviour.
    /// </summary>
    public enum OutputBehaviour : byte
    {
        /// <summary>
        /// Declaration order gives OutputAsIs 0 and ClearOutput 1, stored as a byte.
        /// </summary>
        OutputAsIs,
        ClearOutput
    }
}
