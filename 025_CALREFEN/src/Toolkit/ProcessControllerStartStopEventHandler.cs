namespace CALREFEN.Toolkit
{
	/// <summary>
	/// Called by the event pump when a process controller is started or stopped.
	/// </summary>
	/// <param name="sender"> The sender.</param>
	/// <param name="args">The args.</param>
	public delegate void ProcessControllerStartStopEventHandler( object sender, ProcessControllerStartStopEventArgs args);
}
