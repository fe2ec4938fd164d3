namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Values are fixed explicitly so persisted scale modes keep their meaning if members are
    /// reordered.
    /// </summary>
    public enum XAxisScaleMode
    {
        ScaleToLimits = 0,
        ScaleToData = 1,
        ScaleManual = 2,

        // The spectrum chart names the modes by these names.
        Fixed = ScaleManual,
        FixedRange = ScaleToData,
        Unlimited = ScaleToLimits
    }
}
