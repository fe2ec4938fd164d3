namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Unlike the X axis, manual scaling is 3 here, so the two enums cannot be cast into each
    /// other.
    /// </summary>
    public enum YAxisScaleMode
    {
        ScaleToLimits = 0,
        ScaleToData = 1,
        ScaleToMaximum = 2,
        ScaleManual = 3,

        // The spectrum chart names the modes by these names.
        Fixed = ScaleManual,
        FixedRange = ScaleToData,
        FixedSingle = ScaleToMaximum,
        Unlimited = ScaleToLimits
    }
}
