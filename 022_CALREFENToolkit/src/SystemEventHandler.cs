namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Event signature for system events, passing the sender and SystemEventArgs.
    /// </summary>
    public delegate void SystemEventHandler(object sender, SystemEventArgs args);
}
