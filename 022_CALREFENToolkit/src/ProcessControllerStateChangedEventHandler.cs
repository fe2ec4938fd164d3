namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Event signature for a process controller state change, with args.
    /// </summary>
    public delegate void ProcessControllerStateChangedEventHandler(object sender, ProcessControllerStateChangedEventArgs stateChangedEventArgs);
}
