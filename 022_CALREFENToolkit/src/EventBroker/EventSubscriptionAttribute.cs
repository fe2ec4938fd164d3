using System;

namespace CALREFEN.Toolkit.EventBroker
{
	/// <summary>
	/// Marks a method <c>(object sender, TEventArgs e)</c> as subscriber of a broker topic; the handler
	/// type decides how the broker calls it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class EventSubscriptionAttribute : Attribute
	{
		public EventSubscriptionAttribute(string topic, Type handlerType)
		{
			Topic = topic;
			HandlerType = handlerType;
		}

		public string Topic { get; }

		public Type HandlerType { get; }
	}
}
