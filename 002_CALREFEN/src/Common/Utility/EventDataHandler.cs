namespace CALREFEN.Common.Utility
{
    /// <summary>
    /// Handler for events that carry a single typed argument.
    /// </summary>
    /// <typeparam name="T">Type of the event argument.</typeparam>
    /// <param name="sender">The event source.</param>
    /// <param name="argument">The event argument.</param>
    public delegate void EventDataHandler<in T>(object sender, T argument);
}
