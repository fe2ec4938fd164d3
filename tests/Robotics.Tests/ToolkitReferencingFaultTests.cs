using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Composables.Data;
using CALREFEN.Driver;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Simulation;
using CALREFEN.Driver.Spectrometer.Simulation.Devices;
using CALREFEN.Referencing;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Authentication;
using CALREFEN.Toolkit.Process.Referencing;
using CALREFEN.Toolkit.Product.Filter;
using CALREFEN.Toolkit.Storage;
using Xunit;

namespace Robotics.Tests
{
	/// <summary>
	/// Faults of the referencing service, the reference results and repository, and the
	/// Toolkit's accounts and filter walls.
	/// </summary>
	public class ToolkitReferencingFaultTests
	{
		/// <summary>A referencing service that reports failures by throwing, and exposes its operation bracket.</summary>
		private class ThrowingReferencingService : CalrefenReferencingService
		{
			public ThrowingReferencingService(IMeasurementUnit[] units) : base("Referencing", units) { }
			protected override bool ShouldThrowOnException() => true;
			public void Start() => StartOperation();
			public void End() => EndOperation();
		}

		/// <summary>A unit whose parameters are not spectral (as a resistance unit's).</summary>
		public class PlainUnit : DispatchProxy
		{
			protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.Name switch
			{
				"get_Name" => "R1",
				"get_UniqueID" => Guid.Empty,
				"GetUnitParameter" => new UnitParameter(),
				_ => null,
			};
		}

		private class Accounts : AuthenticationServiceBase { }

		/// <summary>The dialog condition provider, with its black dialog for several units opened directly.</summary>
		private class Dialogs : DialogReferenceConditionProvider
		{
			public Dialogs() : base(new InputManager()) { }
			public void WaitForBlack(CancellationToken cancellationToken) => WaitForBlackMultiple(new ISpectralMeasurementUnit[0], cancellationToken, ReferencingServiceExecutionContextFlags.Normal);
		}

		/// <summary>
		/// A process controller that counts its ProcessMain calls. While <see cref="Hold"/> is set,
		/// its thread is held for a moment before it begins running (as it takes over the starter's context).
		/// </summary>
		private class CountingController : CALREFEN.Toolkit.Process.ProcessControllerBase
		{
			private static readonly AsyncLocal<bool> Context = new AsyncLocal<bool>(args =>
			{
				if (args.ThreadContextChanged && Thread.CurrentThread.Name == "Held" && Hold)
				{
					Thread.Sleep(500);
				}
			});
			public static volatile bool Hold;
			public int Calls;
			public volatile bool Fail;
			public CountingController() { Name = "Held"; Context.Value = true; }
			public override string State => "";
			protected override void ProcessMain(object parameter)
			{
				Interlocked.Increment(ref Calls);
				if (Fail)
				{
					throw new InvalidOperationException("end");
				}
			}
			protected override void OnProductChangeRequest(object sender, ProductChangeEventArgs args) { }
		}

		/// <summary>A referencing service that keeps the system events it raises, and is handed its lamp readings.</summary>
		private class LampWatchingService : CalrefenReferencingService
		{
			public readonly System.Collections.Generic.List<string> Events = new System.Collections.Generic.List<string>();
			public LampWatchingService(IMeasurementUnit unit) : base("Referencing", new[] { unit }) { }
			protected override void InvokeSystemEvent(string message, LogLevel logLevel, string category, bool needsAcknowledge, string suppressableId = null) => Events.Add(message);

			/// <summary>Three readings of one lamp of <paramref name="unit"/> with the given current state, then the lamp check's evaluation.</summary>
			public void Read(ISpectralMeasurementUnit unit, LampElectricCurrentState state)
			{
				var lamp = new System.Collections.Generic.Queue<CALREFEN.Referencing.LampInformation>();
				for (var i = 0; i < 3; i++)
				{
					lamp.Enqueue(new CALREFEN.Referencing.LampInformation(Guid.Empty, DateTime.UtcNow, unit.Name, unit.ProfileName, "Lamp", LampLifetimeState.LampOk, state, LampOutputVoltageState.LampOutputVoltageIsOK, LampTemperatureState.LampTemperatureIsOK, 0, 0, 0, 0));
				}
				CurrentLampStatus[unit.Name] = new System.Collections.Generic.Dictionary<Guid, System.Collections.Generic.Queue<CALREFEN.Referencing.LampInformation>> { { Guid.Empty, lamp } };
				OnCyclicLampCheckFinished();
			}
		}

		private static T RoundTrip<T>(T value)
		{
			var serializer = new DataContractSerializer(typeof(T));
			using var stream = new MemoryStream();
			serializer.WriteObject(stream, value);
			stream.Position = 0;
			return (T)serializer.ReadObject(stream);
		}

		/// <summary>
		/// A null unit list, which the documentation lets mean all units, measures the unit; a
		/// service that throws on failures does not throw after a measurement without one.
		/// </summary>
		[Fact]
		public void ExternalReference_ForAllUnitsSucceedsWithoutAnError()
		{
			var device = SimCoronaVisNirSingleBeamDevice.CreateInstance();
			Assert.True(device.Init());
			foreach (var module in device.GetAllChildComponents().OfType<SimSpectrometerModule>())
			{
				module.SimulatedSampleLevel = 100;
				module.SimulatedMaxLevel = 100;
			}
			var unit = (SpectralMeasurementUnitBase)device.MeasurementUnits.First();
			unit.SpectrumSources.ForEach(ss => { ss.ReferenceMeasurementAverage = 1; ss.SampleMeasurementAverage = 1; });
			var service = new ThrowingReferencingService(new IMeasurementUnit[] { unit });
			Assert.True(service.Init());

			var results = service.ExternalReference((string[])null, ReferencingServiceExecutionContextFlags.Normal);

			Assert.Equal(unit.Name, Assert.Single(results).MeasurementUnitName);
		}

		/// <summary>A caller waiting for the running operation is released when it ends.</summary>
		[Fact]
		public void WaitUntilOperationCompleted_ReturnsWhenTheOperationEnds()
		{
			var service = new ThrowingReferencingService(new IMeasurementUnit[0]);
			service.Start();
			var waiter = Task.Run(() => service.WaitUntilOperationCompleted(20000));
			Thread.Sleep(500);

			service.End();

			Assert.True(waiter.Result);
		}

		/// <summary>
		/// Resistance values come back from the data contract; a clone keeps a cancel and an
		/// exception message; a repository is made for a unit without spectral parameters.
		/// </summary>
		[Fact]
		public void ReferenceResultsAndRepository_KeepTheirData()
		{
			var resistance = new ResistanceReferenceMeasurementResult("PC1", "R1", ReferenceMeasurementType.ExternalMin, DateTime.UtcNow, ToleranceLevel.OK, true, "broken");
			Assert.NotNull(RoundTrip(resistance).ResistanceValues);

			var spectral = new SpectralReferenceMeasurementResult { Cancelled = true, ExceptionMessage = "broken" };
			foreach (var clone in new[] { spectral.Clone(), resistance.Clone() })
			{
				Assert.True(clone.Cancelled);
				Assert.Equal("broken", clone.ExceptionMessage);
			}

			var directory = Path.Combine(Path.GetTempPath(), "ToolkitReferencingFaultTests" + Guid.NewGuid().ToString("N"));
			try
			{
				var repository = new ReferenceMeasurementRepository(directory, DispatchProxy.Create<IMeasurementUnit, PlainUnit>());
				Assert.Empty(repository.GetQuickInfos());
			}
			finally
			{
				if (Directory.Exists(directory))
				{
					Directory.Delete(directory, true);
				}
			}
		}

		/// <summary>A new account with a name already taken gets a name of its own.</summary>
		[Fact]
		public void CreateUser_WithATakenName_GetsAnotherName()
		{
			var accounts = new Accounts();
			accounts.CreateUser("Operator", null);

			Assert.Equal("Operator (2)", accounts.CreateUser("Operator", null).Name);
		}

		/// <summary>
		/// DriverApplicationManager: the parameterless LoadEquipment loads the registered application's equipment, and
		/// UpdateSystemConfiguration saves it back there, not to an application loaded before.
		/// </summary>
		[Fact]
		public void UpdateSystemConfiguration_AfterLoadEquipment_SavesToTheRegisteredApplication()
		{
			CALREFEN.Framework.Initialize();
			var root = Path.Combine(Path.GetTempPath(), "Toolkit" + Guid.NewGuid().ToString("N"));
			var manager = new DriverApplicationManager(null, root);
			try
			{
				var first = manager.RegisterSpecificApplication(new ApplicationInfo("First", "Tests", 1, 0, 0));
				manager.CalrefenConfigRepo.SaveAppSpecificSystemConfiguration(new Equipment { Name = "First line" }.CreateStore(), first);
				var second = manager.RegisterSpecificApplication(new ApplicationInfo("Second", "Tests", 1, 0, 0));
				manager.CalrefenConfigRepo.SaveAppSpecificSystemConfiguration(new Equipment { Name = "Second line" }.CreateStore(), second);
				manager.LoadAppSpecificEquipment(first);

				manager.LoadEquipment().Name = "Second line renamed";
				manager.UpdateSystemConfiguration();

				Assert.Equal("Second line renamed", manager.LoadAppSpecificEquipment(second).Name);
				Assert.Equal("First line", manager.LoadAppSpecificEquipment(first).Name);
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		/// <summary>
		/// A wall's limits cover its last point, and limits read back from the data contract give
		/// their X values.
		/// </summary>
		[Fact]
		public void FilterWall_LimitsCoverTheLastPointAndSurviveSerialization()
		{
			var wall = new FilterWallElement(new FilterGateElementCollection(new[] { new FilterGateElement(400, 2, 0), new FilterGateElement(500, 4, 1) }));

			var limits = wall.CreateLimits(new double[] { 450, 500 });

			Assert.Equal(new double[] { 450, 500 }, limits.XValues);
			Assert.Equal(4, limits.Points.Last().YMax);
			Assert.Equal(new double[] { 450, 500 }, RoundTrip(limits).XValues);
		}

		/// <summary>
		/// The black reference dialog for several units stops waiting when the caller
		/// cancels, although nobody answers it.
		/// </summary>
		[Fact]
		public void BlackDialogForSeveralUnits_EndsWhenTheCallerCancels()
		{
			using var cancellation = new CancellationTokenSource();
			var wait = Task.Run(() => new Dialogs().WaitForBlack(cancellation.Token));

			cancellation.CancelAfter(100);

			Assert.Same(wait, Task.WhenAny(wait, Task.Delay(10000)).Result);
		}

		/// <summary>
		/// A Stop that comes right after Start, before the new process thread has begun running,
		/// ends the process loop.
		/// </summary>
		[Fact]
		public void ProcessController_StopRightAfterStart_EndsTheLoop()
		{
			var controller = new CountingController();
			Assert.True(controller.Init());
			CountingController.Hold = true;
			try
			{
				controller.Start();
				controller.Stop(1500);
				Thread.Sleep(500);

				Assert.Equal(0, Volatile.Read(ref controller.Calls));
			}
			finally
			{
				CountingController.Hold = false;
				controller.Fail = true;
			}
		}
		/// <summary>
		/// A lamp whose current is too high and later too low gets the low lamp current warning.
		/// </summary>
		[Fact]
		public void LampCurrent_TooLowAfterTooHigh_IsWarned()
		{
			var device = SimCoronaVisNirSingleBeamDevice.CreateInstance();
			Assert.True(device.Init());
			var unit = (ISpectralMeasurementUnit)device.MeasurementUnits.First();
			var service = new LampWatchingService(unit);

			service.Read(unit, LampElectricCurrentState.LampCurrentIsTooHigh);
			Assert.Empty(service.Events);
			service.Read(unit, LampElectricCurrentState.LampCurrentIsTooLow);

			Assert.Single(service.Events);
		}
	}
}
