namespace CALREFEN.Common
{
	/// <summary>
	/// Interface for a input response
	/// </summary>
	public interface IInputResponse : IUnique
	{
		/// <summary>
		/// Sets whether the input request has been answered or has been cancelled by the user.
		/// </summary>
		bool IsCancelled { get; }
	}

	/// <summary>
	/// Delegate that will be invoked when a response to an IInputRequest has been supplied.
	/// </summary>
	public delegate void InputRespondedEventHandler(object sender, InputRespondedEventArgs args);
}
