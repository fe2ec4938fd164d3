namespace CALREFEN.Driver.Data.Positioning
{
    /// <summary>
    ///     describes how the scanner head moves during measurement
    /// </summary>
    public enum ScanMode
    {
        /// <summary>
        ///     A-Scan mode, that means scanning the lengths of the belts individually
        ///     and only use the corresponding scan motors
        /// </summary>
        ACrossScan = 0,

        /// <summary>
        ///     V-Scan mode, that means scanning the lengths of the belts individually
        ///     and only use the corresponding belt motors
        /// </summary>
        VCrossScan,

        /// <summary>
        ///     Alternating-Scan mode, that means scanning the lengths of the belts individually
        ///     using the corresponding belt motors and afterwards another time with the
        ///     belt motors deciding the measurement values (only available, if the distance
        ///     between the belts is constant)
        /// </summary>
        AlternatingCrossScan,

        /// <summary>
        ///     Length scan mode (only use the belt motors, both at the same speed, that means measurement head
        ///     does not move
        /// </summary>
        LengthScan,

        /// <summary>
        ///     F-Scan mode, that means traversing naar lengths of the belt, an while
        ///     measuring, the belt motors are also using to measure the values
        /// </summary>
        DiagonalCrossScan,

        /// <summary>
        ///     A custom path
        /// </summary>
        Custom,

        DiagonalScan,

        DiagonalFlipScan
    }
}
