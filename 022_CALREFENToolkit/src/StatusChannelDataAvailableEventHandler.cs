namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Event signature passing the sender and a StatusChannelDataAvailableEventArgs.
    /// </summary>
    public delegate void StatusChannelDataAvailableEventHandler(object sender, StatusChannelDataAvailableEventArgs resultAvailableEventArgs);
}
