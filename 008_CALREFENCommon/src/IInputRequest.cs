namespace CALREFEN.Common
{
	using System;

	/// <summary>
	/// INpterface for an input request
	/// </summary>
	public interface IInputRequest : IUnique
	{
		/// <summary>
		/// Scope in which the request is available.
		/// </summary>
		InputRequestScope Scope { get; }

		/// <summary>
		/// Group in which the request is available.
		/// </summary>
		string Group { get; }

		/// <summary>
		/// Active state of the request.
		/// </summary>
		bool IsEnabled { get; set; }


	}

  /// <summary>
  /// Delegate that will be invoked when a IUI should open a input dialog to get response for a IInputRequest
  /// </summary>
  public delegate void InputRequestedEventHandler(object sender, InputRequestedEventArgs args);
}
