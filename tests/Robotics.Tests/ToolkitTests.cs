using System;
using System.Collections.Generic;
using CALREFEN.Process;
using CALREFEN.Toolkit.EventBroker;
using CALREFEN.Toolkit.EventBroker.Handlers;
using Xunit;

namespace Robotics.Tests
{
	public class ToolkitTests
	{
		private class Subscriber
		{
			public readonly List<string> Received = new List<string>();

			[EventSubscription("topic://ApplicationController/GuiStartTrigger", typeof(Publisher))]
			public void OnStart(object sender, ProcessControllerEventArgs args) => Received.Add("start " + args.ProcessControllerName);

			[EventSubscription("topic://ApplicationController/SaveSystemConfiguration", typeof(Publisher))]
			public void OnSave(object sender, EventArgs args) => Received.Add("save");
		}

		[Fact]
		public void EventBroker_DeliversAFiredTopicOnlyToItsSubscribersUntilUnregistered()
		{
			var broker = new EventBroker();
			var subscriber = new Subscriber();
			broker.Register(subscriber);

			broker.Fire("topic://ApplicationController/GuiStartTrigger", this, new ProcessControllerEventArgs("PC1"));
			broker.Fire("topic://ApplicationController/GuiStartTrigger", this, EventArgs.Empty);
			broker.Fire("topic://ApplicationController/Unknown", this, EventArgs.Empty);
			broker.Unregister(subscriber);
			broker.Fire("topic://ApplicationController/SaveSystemConfiguration", this, EventArgs.Empty);

			Assert.Equal(new[] { "start PC1" }, subscriber.Received);
		}
	}
}
