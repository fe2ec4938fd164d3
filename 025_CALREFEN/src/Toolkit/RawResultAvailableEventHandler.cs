namespace CALREFEN.Toolkit
{
	/// <summary>
	/// Called by the event pump when an raw result is ready.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="resultAvailableEventArgs">The result available event args.</param>
	public delegate void RawResultAvailableEventHandler( object sender, RawResultAvailableEventArgs resultAvailableEventArgs);
}
