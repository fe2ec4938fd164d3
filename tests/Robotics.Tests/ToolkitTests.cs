using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using CALREFEN.Common.Repository;
using CALREFEN.Math.Calculation;
using CALREFEN.Process;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Calculation;
using CALREFEN.Toolkit.Composables;
using CALREFEN.Toolkit.Process;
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

		/// <summary>The host's process controller; the result processing service only orders controllers by name.</summary>
		public class HostProcessController : DispatchProxy
		{
			protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.Name == "get_Name" ? "PC1" : null;
		}

		/// <summary>The host's result factory: results of this host carry no group.</summary>
		private class HostResultFactory : ResultFactoryBase
		{
			public override GroupInfoBase CreateGroupInfoFromResult(IResult result) => DefaultGroupInfo;
		}

		/// <summary>
		/// Measurement cycles as a process controller hands them on (InvokeRawResultAvailable, then
		/// InvokeCycleFinished): each cycle's values are published and the cycles are calculated in
		/// order; a value pushed after its cycle finished is dropped; stopping the run ends it with
		/// the run marker. The product has no calculations, so no calculation provider is asked (the
		/// Toolkit's own reflects over CALREFEN, whose WPF types do not load on Linux).
		/// </summary>
		[Fact]
		public void ResultProcessingService_PublishesEachCycleInOrderAndDropsLateValues()
		{
			var measured = new ResultDescription(Guid.NewGuid(), "Thickness", "Unit1", "PC1") { ResultType = ResultType.Double };
			IList<IResult> Measure(ulong cycle, double value) => new List<IResult> { new DoubleResult(value, measured) { Identifier = cycle, ProcessControllerName = "PC1" } };
			var product = new ProductDefinition();
			product.AddProduct(new ProductContainer());
			var service = new XResultProcessingService(null, descriptions => new EvaluationService(descriptions), new[] { DispatchProxy.Create<IProcessController, HostProcessController>() }, false, 1, new HostResultFactory(), null, null);
			var cycles = new BlockingCollection<XCycleCalculatedEventArgs>();
			var published = new List<double>();
			service.OutputQueue.CycleCalculated += (sender, args) => cycles.Add(args);
			service.OutputQueue.EvaluatedResultsAvailable += (sender, args) => published.AddRange(args.Results.Select(x => ((DoubleResult)x).Value));
			try
			{
				var runId = Guid.NewGuid();
				service.InputQueue.OnRunStarted("PC1", runId, product);
				service.InputQueue.OnRawResultsAvailable("PC1", 1, Measure(1, 4.2));
				service.InputQueue.OnCycleFinished("PC1", 1, XCycleLevel.Cycle);
				service.InputQueue.OnRawResultsAvailable("PC1", 1, Measure(1, 9.9));
				service.InputQueue.OnRawResultsAvailable("PC1", 2, Measure(2, 5.0));
				service.InputQueue.OnCycleFinished("PC1", 2, XCycleLevel.Cycle);

				Assert.True(cycles.TryTake(out var first, 5000));
				Assert.True(cycles.TryTake(out var second, 5000));
				Assert.Equal(new[] { 1ul, 2ul }, new[] { first.CylceIdentifier, second.CylceIdentifier });
				Assert.Equal(new[] { 4.2, 5.0 }, published);

				service.InputQueue.OnRunStopped("PC1", runId);
				Assert.True(cycles.TryTake(out var end, 5000));
				Assert.Equal(XCycleLevel.Run, end.CycleLevel);
			}
			finally
			{
				service.Deinit();
			}
		}

		/// <summary>The provider a caching decorator wraps: each call is answered by Answer.</summary>
		public class InnerProvider : DispatchProxy
		{
			public Func<MethodInfo, object> Answer = method => null;

			protected override object Invoke(MethodInfo targetMethod, object[] args) => Answer(targetMethod);
		}

		/// <summary>
		/// Run state cached while a handler was attached is read again once a handler attaches
		/// after a gap; without handlers the input requests are not cached at all.
		/// </summary>
		[Fact]
		public void CachingControlProvider_AsksTheInnerProviderAgainAfterAGapWithoutHandlers()
		{
			var running = true;
			var inner = DispatchProxy.Create<CALREFEN.Toolkit.Control.IControlProvider, InnerProvider>();
			((InnerProvider)(object)inner).Answer = method => method.Name == "GetIsRunning" ? (object)running : method.Name == "GetRequests" ? new CALREFEN.Common.InputRequestCollection() : null;
			var provider = new CALREFEN.Toolkit.Control.CachingControlProvider(inner);
			ProcessControllerStartStopEventHandler handler = (sender, args) => { };

			provider.IsRunningChanged += handler;
			Assert.True(provider.GetIsRunning("PC1"));
			provider.IsRunningChanged -= handler;
			running = false;
			provider.IsRunningChanged += handler;
			Assert.False(provider.GetIsRunning("PC1"));

			Assert.NotSame(provider.GetRequests(), provider.GetRequests());
		}

		/// <summary>Resetting the lamp hours changes the equipment parameter, so it is read anew.</summary>
		[Fact]
		public void CachingConfigurationProvider_ReadsTheEquipmentParameterAgainAfterALampHourReset()
		{
			var inner = DispatchProxy.Create<CALREFEN.Toolkit.Configuration.IConfigurationProvider, InnerProvider>();
			((InnerProvider)(object)inner).Answer = method => method.Name == "GetSystemEquipmentParameter" ? new SystemEquipmentParameter() : null;
			var provider = new CALREFEN.Toolkit.Configuration.CachingConfigurationProvider(inner);
			var before = provider.GetSystemEquipmentParameter();

			provider.ResetLampHours("PC1", "Unit1", Guid.NewGuid());

			Assert.NotSame(before, provider.GetSystemEquipmentParameter());
		}

		/// <summary>An infinite line passing beside the rectangle has nothing inside it to clip.</summary>
		[Fact]
		public void Compute_InfiniteLineBesideTheRectangleIsNotClipped()
		{
			var a = new CALREFEN.FrameworkTypes.Point(3, 0);
			var b = new CALREFEN.FrameworkTypes.Point(4, 1);

			Assert.False(CALREFEN.Toolkit.Model.Compute.ClipInfiniteLineAgainstRect(new CALREFEN.FrameworkTypes.Rect(0, 0, 1, 1), ref a, ref b));
		}

		/// <summary>
		/// A result calculated from a given result and a measured root that is not among the given
		/// results can still be calculated, since the root is always there.
		/// </summary>
		[Fact]
		public void GetCalculateableResultNodes_TakesAResultWhoseOtherInputIsAMeasuredRoot()
		{
			var given = new ResultDescription(Guid.NewGuid(), "Thickness", "Unit1", "PC1");
			var measured = new ResultDescription(Guid.NewGuid(), "Temperature", "Unit1", "PC1");
			var corrected = new ResultDescription(Guid.NewGuid(), "Corrected", "Unit1", "Correction") { Inputs = { given.ResultID, measured.ResultID } };
			var graph = new CALREFEN.Toolkit.Model.ResultGraph(new[] { given, measured, corrected }, "Line");

			var nodes = graph.GetCalculateableResultNodes(new List<ResultDescription> { given }, false);

			Assert.Equal(new[] { "Corrected" }, nodes.Select(x => x.Result.ResultLabel));
		}

		/// <summary>The account service as a program builds it, on its accounts folder.</summary>
		private class LocalAccounts : CALREFEN.Toolkit.Authentication.AuthenticationServiceBase
		{
			public LocalAccounts(IDirectoryRepository repository, params CALREFEN.Toolkit.Authentication.Model.UserAction[] actions)
			{
				Actions.AddRange(actions);
				Init(repository);
			}
		}

		/// <summary>The user chosen for automatic login is still the default after a restart.</summary>
		[Fact]
		public void AuthenticationService_KeepsTheDefaultUserForAutomaticLoginAfterARestart()
		{
			var directory = Path.Combine(Path.GetTempPath(), "ToolkitTests_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(directory);
			try
			{
				var accounts = new LocalAccounts(new FileSystemDirectoryRepository(directory));
				accounts.CreateUser("Operator", null);
				accounts.SetDefaultIsAutomaticLoginEnabled(true);
				accounts.SetDefaultUserForAutomaticLogin("Operator");

				var restarted = new LocalAccounts(new FileSystemDirectoryRepository(directory));

				Assert.True(restarted.GetDefaultIsAutomaticLoginEnabled());
				Assert.Equal("Operator", restarted.GetDefaultUserForAutomaticLogin());
			}
			finally
			{
				Directory.Delete(directory, true);
			}
		}

		/// <summary>
		/// An action granted to a user is still granted after a restart, when the program has not
		/// registered its actions before the stored ones are loaded.
		/// </summary>
		[Fact]
		public void AuthenticationService_KeepsAUsersStoredActionsAfterARestart()
		{
			var directory = Path.Combine(Path.GetTempPath(), "ToolkitTests_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(directory);
			try
			{
				var calibrate = new CALREFEN.Toolkit.Authentication.Model.UserAction(Guid.NewGuid(), "Calibrate");
				var accounts = new LocalAccounts(new FileSystemDirectoryRepository(directory), calibrate);
				var user = accounts.CreateUser("Operator", null);
				user.Actions = accounts.GetActions();
				accounts.UpdateUser(user);

				var restarted = new LocalAccounts(new FileSystemDirectoryRepository(directory));

				Assert.True(restarted.GetUsers().Single(x => x.Name == "Operator").CanExecute(calibrate.UniqueID));
			}
			finally
			{
				Directory.Delete(directory, true);
			}
		}
	}
}
