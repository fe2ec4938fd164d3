namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Y-Axis scale modes.
    /// </summary>
    public enum YAxisScaleMode
    {
        /// <summary>
        /// Scale to the ordinate limit range of the BaseData instances in the BaseDataCollection.
        /// </summary>
        ScaleToLimits,

        /// <summary>
        /// Scale to the minimum and maximum ordinate point of the BaseData instances of the BaseDataCollection.
        /// </summary>
        ScaleToData,

        /// <summary>
        /// Scale to the maximum y value of all BaseData instances. Allows overlapping with minimum y
        /// value of 0.
        /// </summary>
        ScaleToMaximum,

        /// <summary>
        /// Scale to defined user range.
        /// </summary>
        ScaleManual
    }
}
