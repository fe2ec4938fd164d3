namespace CALREFEN.Driver.Spectrometer
{
    /// <summary>
    /// Defines the indices for the internal reference buffers.
    /// </summary>
    public enum ReferenceBufferIndex
    {
        /// <summary>
        /// Invalid index
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Index for the dark reference buffer.
        /// </summary>
        Dark = 0,

        /// <summary>
        ///  Index for the maximum reference buffer for external samples.
        /// </summary>
        MaxRefExt,

        /// <summary>
        ///  Index for the dark data of the maximum external reference reference.
        /// </summary>
        MaxRefExtDark,

        /// <summary>
        ///  Index for the minimum reference buffer for external samples.
        /// </summary>
        MinRefExt,

        /// <summary>
        ///  Index for the dark data of the minimum external reference reference.
        /// </summary>
        MinRefExtDark,

        /// <summary>
        ///  Index for the maximum reference buffer for internal samples.
        /// </summary>
        MaxRefInt,

        /// <summary>
        ///  Last index. FOR INTERNAL USE ONLY!
        /// </summary>
        LastSupportedIndex = MaxRefInt,

        // Names callers use for the indices above: the two external buffers by number, and the
        // reflectance reference slots from the white standard to the dark of the black glass.
        Zero = MaxRefExt,
        One = MinRefExt,
        ReflectanceWhite = MaxRefExt,
        DarkBlackGlass = MinRefExtDark,
        External = MaxRefExt,
        ReferenceExternal = MaxRefExt,
        ExternalMinimum = MinRefExt,
        InternalMinimum = MinRefExt,
        Internal = Dark,
        ReferenceDark = Dark,
        ReferenceWhite14 = MinRefExt,
        WhiteFlex = MaxRefExt,
        OffsetTarget = MinRefExt,
        Min = Dark,
        Max = MaxRefExt,
        ExtendedMin = MinRefExt
    }
}
