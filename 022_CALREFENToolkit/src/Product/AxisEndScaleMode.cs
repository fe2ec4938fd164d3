namespace CALREFEN.Toolkit.Product
{
    /// <summary>
    /// Whether an axis end is free or fixed at a value.
    /// </summary>
    public enum AxisEndScaleMode
    {
        Free,
        AlwaysFullRange,
    }
}
