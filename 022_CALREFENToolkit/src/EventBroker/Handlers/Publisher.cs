using System;
using System.Reflection;

namespace CALREFEN.Toolkit.EventBroker.Handlers
{
	/// <summary>
	/// Calls the subscriber on the thread of the publisher, before Fire returns.
	/// </summary>
	public class Publisher
	{
		public virtual void Handle(object subscriber, MethodInfo method, object sender, EventArgs e)
		{
			try
			{
				method.Invoke(subscriber, new[] { sender, e });
			}
			catch (TargetInvocationException exception) when (exception.InnerException != null)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
			}
		}
	}
}
