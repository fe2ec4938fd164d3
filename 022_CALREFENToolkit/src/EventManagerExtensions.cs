/*
 * Adds a shorthand that wraps a SystemEvent in SystemEventArgs and fires it on the topic string
 * that EventManager.OnSystemevent subscribes to.
 */
namespace CALREFEN.Toolkit
{
	// ReSharper disable once InconsistentNaming
	public static class EventManagerExtensions
	{
		public static void FireSystemEvent(this IEventManager eventManager, object sender, SystemEvent systemEvent)
		{
			eventManager.Fire("topic://ApplicationController/SystemEvent", sender, new SystemEventArgs(systemEvent));
		}
	}
}
