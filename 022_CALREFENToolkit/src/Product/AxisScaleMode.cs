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
        UserDefined = ScaleManual,
        /// <summary>Scales to the shown data only; limits count only where there is no data.</summary>
        ScaleToData,

        // The chart view models name the same modes by these names.
        Default = ScaleToMaximum,
        Normal = ScaleToMaximum,
        Disabled = ScaleToMaximum,
        Auto = ScaleToMaximum,
        Unlimited = ScaleToMaximum,
        AutomaticWidthOnly = ScaleToMaximum,
        Manual = ScaleManual,
        Fixed = ScaleManual,
        Custom = ScaleManual,
        ForceLimits = ScaleToLimits,
        InProcess = ScaleToLimits,
        AutomaticFromLimits = ScaleToLimits,
        FixedSingle = ScaleToLimits,
        IgnoreLimits = ScaleToData,
        AlwaysAutomatic = ScaleToData,
        FixedRange = ScaleToData,
    }
}
