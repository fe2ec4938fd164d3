namespace CALREFEN.Toolkit
{
	/// <summary>
	/// Called by the event pump when a product change request has been initiated.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="args">The args.</param>
	public delegate void ProductChangeRequestEventHandler(object sender, ProductChangeEventArgs args);
}
