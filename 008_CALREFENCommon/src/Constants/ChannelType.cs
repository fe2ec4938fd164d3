namespace CALREFEN.Common.Constants
{
    /// <summary>
    /// Channel Types
    /// </summary>
    public enum ChannelType
    {
        /// <summary>
        /// Spectral Channel
        /// </summary>
        Spectral,

        /// <summary>
        /// Numeric Channel
        /// </summary>
        Numeric,

        /// <summary>
        /// Digital Channel
        /// </summary>
        Digital,

        /// <summary>
        /// Textual Channel
        /// </summary>
        Textual,

        // A channel of real (not complex) spectral values.
        Real = Spectral,
    }
}
