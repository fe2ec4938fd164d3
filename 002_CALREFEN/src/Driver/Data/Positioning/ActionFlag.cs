namespace CALREFEN.Driver.Data.Positioning
{
    using System;

    /// <summary>
    /// Flags in the ActionId of an action position that concern measurement points.
    /// InvokeMeasPoint is bit 0, the measurement flag of <see cref="ActionPosition.InvokesMeasurement"/>;
    /// MeasPointEnd marks the action that ends a measurement point and takes the first bit above
    /// the action kinds of <see cref="Constants.ActionId"/>.
    /// </summary>
    [Flags]
    public enum ActionFlag
    {
        InvokeMeasPoint = 1 << 0,

        MeasPointEnd = 1 << 4
    }
}
