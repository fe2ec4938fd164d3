namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Shares ProductChangeEventArgs with ProductChangedEventHandler, for a change request.
    /// </summary>
    public delegate void ProductChangeRequestEventHandler(object sender, ProductChangeEventArgs args);
}
