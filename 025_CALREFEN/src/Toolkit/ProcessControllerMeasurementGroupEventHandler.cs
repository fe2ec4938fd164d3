namespace CALREFEN.Toolkit
{
	/// <summary>
	/// Called by the event pump when a measurement group is started or stopped.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="args">The args.</param>
	public delegate void ProcessControllerMeasurementGroupEventHandler(object sender, ProcessControllerMeasurementGroupEventArgs args);
}
