/*
 * Event arguments carrying the input response passed to the constructor, read-only.
 */
using System;

namespace CALREFEN.Common
{
	public class InputRespondedEventArgs : EventArgs
	{
		public IInputResponse InputResponse { get; }

		public InputRespondedEventArgs(IInputResponse inputResponse)
		{
			InputResponse = inputResponse;
		}
	}
}
