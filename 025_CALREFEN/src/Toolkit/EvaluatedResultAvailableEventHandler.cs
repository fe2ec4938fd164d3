namespace CALREFEN.Toolkit
{
	/// <summary>
	/// Called by the event pump when an evaluated result is ready.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="resultAvailableEventArgs">The result available event args.</param>
	public delegate void EvaluatedResultAvailableEventHandler( object sender, EvaluatedResultAvailableEventArgs resultAvailableEventArgs);
}
