namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Event signature for a product view change, passing ProductViewChangedArgs.
    /// </summary>
    public delegate void ProductViewChangeEventHandler(object sender, ProductViewChangedArgs args);
}
