namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Shares ProductChangeEventArgs with ProductChangeRequestEventHandler, for a completed change.
    /// </summary>
    public delegate void ProductChangedEventHandler(object sender, ProductChangeEventArgs args);
}
