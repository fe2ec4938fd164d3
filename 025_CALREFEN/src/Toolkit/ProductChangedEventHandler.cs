namespace CALREFEN.Toolkit
{
	/// <summary>
	/// Called by the event pump when a product changes.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="args">The args.</param>
	public delegate void ProductChangedEventHandler( object sender, ProductChangeEventArgs args);
}
