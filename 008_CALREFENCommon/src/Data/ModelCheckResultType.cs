namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Model check types
    /// </summary>
    public enum ModelCheckResultType
    {
        /// <summary>
        /// The error
        /// </summary>
        Error,
        /// <summary>
        /// The warning
        /// </summary>
        Warning,
        /// <summary>
        /// The information
        /// </summary>
        Information,
        // Names callers use for the members above.
        AttentionRequired = Warning,
        Inconsistent = Error,
        Info = Information,
        Logging = Information,
        Unsafe = Warning,
        Invalid = Error
    }
}
