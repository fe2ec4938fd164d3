namespace CALREFEN.Toolkit
{
	/// <summary>
	/// Called by the event pump when a system event message is posted.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="args">The args.</param>
	public delegate void SystemEventHandler( object sender, SystemEventArgs args);
}
