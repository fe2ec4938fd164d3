namespace CALREFEN
{
    /// <summary>
    /// Provides the possible platforms options.
    /// </summary>
	public enum Platform
	{
        /// <summary>
        /// Windows operating system.
        /// </summary>
        Windows,

        /// <summary>
        /// Linux operating system.
        /// </summary>
        Linux,

        /// <summary>
        /// MacOS operating system.
        /// </summary>
        MacOS
    }
}
