namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Event signature for a measurement unit's initialized-state change, with sender and args.
    /// </summary>
    public delegate void MeasurementUnitInitialiedStateChangedEventHandler(object sender, MeasurementUnitInitializedStateChangedEventArgs args);
}
