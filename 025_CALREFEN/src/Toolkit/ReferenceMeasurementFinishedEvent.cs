namespace CALREFEN.Toolkit
{
	/// <summary>
	/// Called by the event pump when a reference measurement is finished.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="args">The args.</param>
	public delegate void ReferenceMeasurementFinishedEvent( object sender, ReferenceMeasurementFinishedEventArgs args);
}
