namespace CALREFEN.Toolkit
{
	/// <summary>
	/// Called by the process controller when its state changes 
	/// and is interested in doing something with the current state.
	/// </summary>
	/// <param name="sender">The sender invoking this handler.</param>
	/// <param name="stateChangedEventArgs">The state changed event arguments.</param>
	public delegate void ProcessControllerStateChangedEventHandler( object sender, ProcessControllerStateChangedEventArgs stateChangedEventArgs );
}
