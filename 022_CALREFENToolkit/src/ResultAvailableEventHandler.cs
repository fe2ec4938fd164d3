namespace CALREFEN.Toolkit
{
    using CALREFEN.Math.Calculation;

    /// <summary>
    /// Event signature passing the sender and a ResultAvailableEventArgs.
    /// </summary>
    public delegate void ResultAvailableEventHandler(object sender, ResultAvailableEventArgs resultAvailableEventArgs);
}
