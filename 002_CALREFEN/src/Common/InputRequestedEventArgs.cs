/*
 * Event arguments carrying the input request passed to the constructor, read-only.
 */
using System;

namespace CALREFEN.Common
{
	public class InputRequestedEventArgs : EventArgs
	{
		public IInputRequest InputRequest { get; }

		public InputRequestedEventArgs(IInputRequest inputRequest)
		{
			InputRequest = inputRequest;
		}
	}
}
