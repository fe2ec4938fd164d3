namespace CALREFEN.Common.Data
{
    /// <summary>
    /// X-Axis scale modes.
    /// </summary>
    public enum XAxisScaleMode
    {
        /// <summary>
        /// Scale to the abscissa range of the BaseDataCollection.
        /// </summary>
        ScaleToLimits,

        /// <summary>
        /// Scale to the minimum and maximum abscissa point of the BaseDataCollection.
        /// </summary>
        ScaleToData,

        /// <summary>
        /// Scale to defined user range.
        /// </summary>
        ScaleManual
    }
}
