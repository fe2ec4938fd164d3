using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CALREFEN.Common.Repository;
using CALREFEN.Process;
using CALREFEN.Toolkit.Composables;
using CALREFEN.Toolkit.Product;
using CALREFEN.Toolkit.Storage;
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

		private static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// The default IO interface of a tag-mapped configuration: a client sets an input tag over
		/// the control port, and an output tag written by the application reaches the status port.
		/// </summary>
		[Fact]
		public void TcpTagMappedIOInterface_ClientSetsInputTagAndStatusClientGetsOutputTag()
		{
			var ioInterface = new ZenlelioTcpServerTagMappedIOInterface { IPAddress = "127.0.0.1", ControlPortNumber = FreePort(), StatusPortNumber = FreePort() };
			Assert.True(ioInterface.Init());
			try
			{
				ioInterface.RegisterTag("Out.Alive", typeof(bool), true);
				ioInterface.RegisterTag("In.Setpoint", typeof(double), true);
				ioInterface.RegisterTag("In.State", typeof(int), false);
				using var changed = new ManualResetEventSlim();
				ioInterface.Subscribe("In.Setpoint", changed.Set);

				using var control = new TcpClient("127.0.0.1", ioInterface.ControlPortNumber);
				var controlReader = new StreamReader(control.GetStream());
				var controlWriter = new StreamWriter(control.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
				controlWriter.WriteLine("In.Setpoint=2.5");
				Assert.Equal("In.Setpoint=2.5", controlReader.ReadLine());
				Assert.True(changed.Wait(5000));
				Assert.Equal(2.5, ioInterface.GetTag("In.Setpoint"));
				controlWriter.WriteLine("In.State=3");
				Assert.Equal("FAILED: Tag is not writable", controlReader.ReadLine());

				using var status = new TcpClient("127.0.0.1", ioInterface.StatusPortNumber);
				status.ReceiveTimeout = 5000;
				var statusReader = new StreamReader(status.GetStream());
				var lines = new List<string> { statusReader.ReadLine() };
				ioInterface.WriteTag("Out.Alive", true);
				while (lines.Last() != "Out.Alive=True")
				{
					lines.Add(statusReader.ReadLine());
				}
				Assert.Contains("Out.Alive=False", lines);
			}
			finally
			{
				ioInterface.DeInit();
			}
		}

		/// <summary>
		/// The XML product repository behind the provider: a product added is listed and loaded
		/// back; once the provider stamps it with a newer application version, an older
		/// application refuses to load it.
		/// </summary>
		[Fact]
		public void XmlProductProvider_AddsListsAndLoadsAProductAndRefusesANewerOne()
		{
			var directory = Path.Combine(Path.GetTempPath(), "ToolkitTests_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(directory);
			try
			{
				var provider = new XmlProductProvider(new ApplicationInfo("GalmeDor", "GalmeDor", 2, 1, 0), new FileSystemDirectoryRepository(directory));
				var product = new ProductDefinition();
				product.Description.Name = "Foil 40 um";
				product.AddProduct(new ProductContainer { Author = "line 2" });
				provider.Add(product);

				var description = provider.GetDescriptions().Single();
				Assert.Equal("Foil 40 um", description.Name);
				Assert.Equal("line 2", ((ProductDefinition)provider.GetDefinition(description)).Current.Author);

				provider.Update(product);
				var older = new XmlProductProvider(new ApplicationInfo("GalmeDor", "GalmeDor", 2, 0, 5), new FileSystemDirectoryRepository(directory));
				var stamped = older.GetDescriptions().Single();
				Assert.False(stamped.IsCompatible);
				Assert.ThrowsAny<Exception>(() => older.GetDefinition(stamped));
				Assert.Equal(product.Description.ProductID, provider.GetDefinition(provider.GetDescriptions().Single()).Description.ProductID);
			}
			finally
			{
				Directory.Delete(directory, true);
			}
		}
	}
}
