namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Event signature for a process controller start or stop, with args.
    /// </summary>
    public delegate void ProcessControllerStartStopEventHandler(object sender, ProcessControllerStartStopEventArgs args);
}
