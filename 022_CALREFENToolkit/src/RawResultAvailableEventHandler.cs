namespace CALREFEN.Toolkit
{
    using CALREFEN.Math.Calculation;

    /// <summary>
    /// The args type comes from CALREFEN.Math.Calculation, not from this namespace.
    /// </summary>
    public delegate void RawResultAvailableEventHandler(object sender, RawResultAvailableEventArgs resultAvailableEventArgs);
}
