namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Measurement point prioriteis
    /// </summary>
    public enum MeasurementPointPriority
    {
        /// <summary>
        /// The low
        /// </summary>
        Low, 
        /// <summary>
        /// The normal
        /// </summary>
        Normal, 
        /// <summary>
        /// The high
        /// </summary>
        High
    }
}
