namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Event signature for a process controller measurement group event, with args.
    /// </summary>
    public delegate void ProcessControllerMeasurementGroupEventHandler(object sender, ProcessControllerMeasurementGroupEventArgs args);
}
