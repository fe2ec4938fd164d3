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
		public void EventManager_DeliversAFiredTopicToRegisteredItemsAndToItsOwnEvents()
		{
			var manager = new CALREFEN.Toolkit.EventManager();
			var subscriber = new Subscriber();
			var saved = 0;
			manager.SaveSystemConfiguration += (sender, args) => saved++;
			manager.Register(subscriber);

			manager.Fire("topic://ApplicationController/GuiStartTrigger", this, new ProcessControllerEventArgs("PC1"));
			manager.Fire("topic://ApplicationController/GuiStartTrigger", this, EventArgs.Empty);
			manager.Fire("topic://ApplicationController/Unknown", this, EventArgs.Empty);
			manager.Unregister(subscriber);
			manager.Fire("topic://ApplicationController/SaveSystemConfiguration", this, EventArgs.Empty);

			Assert.Equal(new[] { "start PC1" }, subscriber.Received);
			Assert.Equal(1, saved);
		}
	}
}
