namespace CALREFEN.Toolkit
{
	/// <summary>
	/// Called by the event pump when the application configuration has changed.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="resultAvailableEventArgs">The event args.</param>
	public delegate void ApplicationConfigurationChangedHandler( object sender, ApplicationConfigurationChangedEventArgs resultAvailableEventArgs);
}
