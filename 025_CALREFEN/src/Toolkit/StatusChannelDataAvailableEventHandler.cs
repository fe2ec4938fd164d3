namespace CALREFEN.Toolkit
{
	/// <summary>
	/// Called by the event pump when status channel data is available.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="resultAvailableEventArgs">The event args.</param>
	public delegate void StatusChannelDataAvailableEventHandler( object sender, StatusChannelDataAvailableEventArgs resultAvailableEventArgs);
}
