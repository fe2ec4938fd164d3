/*
 * Handler signatures for events about input requests and their responses.
 */
namespace CALREFEN.Common
{
	public delegate void InputRequestedEventHandler(object sender, InputRequestedEventArgs args);

	public delegate void InputRespondedEventHandler(object sender, InputRespondedEventArgs args);
}
