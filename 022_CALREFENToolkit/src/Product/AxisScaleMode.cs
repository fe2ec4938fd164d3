namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// How the value axis of a chart is scaled.
    /// </summary>
    public enum AxisScaleMode
    {
        ScaleToMaximum,
        ScaleToLimits,
        ScaleManual,
        UserDefined,
    }
}
