namespace CALREFEN.Common
{
    /// <summary>
    /// The explicit values keep the numbers stable if they are stored or sent elsewhere.
    /// </summary>
    public enum TargetPlatform
    {
        /// <summary>
        /// Indicates that the operating platform is Windows.
        /// </summary>
        Windows = 0,
        /// <summary>
        /// Indicates that the operating platform is Linux.
        /// </summary>
        Linux = 1,
        /// <summary>
        /// Indicates that the operating platform is MacOS.
        /// </summary>
        MacOs = 2
    }
}
