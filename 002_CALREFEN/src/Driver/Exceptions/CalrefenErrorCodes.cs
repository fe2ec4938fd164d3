namespace CALREFEN.Driver.Exceptions
{
    /// <summary>
    /// Error codes are comprised of the module acronym (i.e. "CALREFEN"), and a serial number (left pad 0).
    /// Always reserve an entire block whenever creating exception classes for a new application scope.
    /// </summary>
    public static class CalrefenErrorCodes
    {
        /// <summary>
        /// Serial 0001 opens the first block; later codes continue the four-digit zero-padded
        /// serial after the prefix.
        /// </summary>
        public const string MotorZeroPositionNotFound = "CALREFEN-0001";
    }
}
