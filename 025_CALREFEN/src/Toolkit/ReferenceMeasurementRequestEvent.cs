namespace CALREFEN.Toolkit
{
	/// <summary>
	/// Called by the event pump when a reference measurement is requested.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="args">The args.</param>
	public delegate void ReferenceMeasurementRequestEvent( object sender, ReferenceMeasurementRequestEventArgs args);
}
