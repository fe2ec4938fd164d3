using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CALREFEN.Toolkit.EventBroker.Handlers;

namespace CALREFEN.Toolkit.EventBroker
{
	/// <summary>
	/// Hands an event fired on a topic to every registered method that carries an
	/// <see cref="EventSubscriptionAttribute"/> for that topic.
	/// </summary>
	public class EventBroker
	{
		private readonly List<Subscription> subscriptions = new List<Subscription>();

		/// <summary>
		/// Adds the subscription methods of <paramref name="item"/>.
		/// </summary>
		public void Register(object item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			var methods = item.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			lock (subscriptions)
			{
				foreach (var method in methods)
				{
					foreach (var attribute in method.GetCustomAttributes<EventSubscriptionAttribute>(true))
					{
						var handler = (Publisher)Activator.CreateInstance(attribute.HandlerType ?? typeof(Publisher));
						subscriptions.Add(new Subscription(attribute.Topic, item, method, handler));
					}
				}
			}
		}

		/// <summary>
		/// Removes every subscription of <paramref name="item"/>.
		/// </summary>
		public void Unregister(object item)
		{
			lock (subscriptions)
				subscriptions.RemoveAll(s => ReferenceEquals(s.Subscriber, item));
		}

		/// <summary>
		/// Calls the subscribers of <paramref name="topic"/> whose event argument type accepts <paramref name="e"/>.
		/// </summary>
		public void Fire(string topic, object sender, EventArgs e)
		{
			Subscription[] receivers;
			lock (subscriptions)
				receivers = subscriptions.Where(s => s.Topic == topic).ToArray();
			foreach (var receiver in receivers)
			{
				var argumentType = receiver.Method.GetParameters().Last().ParameterType;
				if (e == null || argumentType.IsInstanceOfType(e))
					receiver.Handler.Handle(receiver.Subscriber, receiver.Method, sender, e);
			}
		}

		/// <summary>
		/// Writes one line per subscription: topic, subscriber type and method.
		/// </summary>
		public void DescribeTo(TextWriter writer)
		{
			lock (subscriptions)
			{
				foreach (var subscription in subscriptions.OrderBy(s => s.Topic))
					writer.WriteLine("{0}: {1}.{2} ({3})", subscription.Topic, subscription.Subscriber.GetType().FullName, subscription.Method.Name, subscription.Handler.GetType().Name);
			}
		}

		private sealed class Subscription
		{
			public Subscription(string topic, object subscriber, MethodInfo method, Publisher handler)
			{
				Topic = topic;
				Subscriber = subscriber;
				Method = method;
				Handler = handler;
			}

			public string Topic { get; }
			public object Subscriber { get; }
			public MethodInfo Method { get; }
			public Publisher Handler { get; }
		}
	}
}
