using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Composables.Data;
using CALREFEN.Data;
using CALREFEN.Driver.Beckhoff;
using CALREFEN.Driver.Beckhoff.Ads;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Positioning.Simulation;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Math.Calculation;
using CALREFEN.Math.Compensation;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Process;
using CALREFEN.Toolkit.Calculation;
using CALREFEN.Toolkit.Product;
using Xunit;

namespace Robotics.Tests
{
	public class FrameworkFaultTests
	{
		/// <summary>
		/// An axis only initialised is not yet referenced; a move takes the velocity it is given, not
		/// the acceleration: the first simulated step is velocity * 2 ms.
		/// </summary>
		[Fact]
		public void SimulatedAxis_IsReferencedOnlyAfterReferencingAndMovesWithTheGivenVelocity()
		{
			var axis = new SimulatedLinearAxis();
			Assert.True(axis.Init());
			try
			{
				Assert.False(axis.IsReferenced);
				axis.Reference();
				Assert.True(axis.IsReferenced);

				var positions = new ConcurrentQueue<double>();
				axis.CurrentPositionChanged += (a, position) => positions.Enqueue(position);
				axis.MoveToPosition(100, 50, 50, 1000);

				Assert.True(positions.TryPeek(out var first));
				Assert.Equal(2.0, first, 6);
			}
			finally
			{
				axis.DeInit();
			}
		}

		/// <summary>
		/// Source samples on the bin edges of y = x: each bin's mean is its own centre, so a sample on
		/// an upper edge must count with its own y.
		/// </summary>
		[Fact]
		public void ThinOutCurve_SampleOnTheUpperBinEdgeCountsWithItsOwnValue()
		{
			var x = Enumerable.Range(0, 11).Select(i => (double)i).ToArray();

			var y = AdaptSpectrumToTargetLambdas.ThinOutCurve(x, x, new[] { 0.0, 2, 4, 6, 8, 10 });

			Assert.Equal(new[] { 0.5, 2, 4, 6, 8, 9.5 }, y.Select(v => System.Math.Round(v, 6)));
		}

		/// <summary>
		/// The stored history is oldest first: restoring three into a history of two keeps the two
		/// newest in their order.
		/// </summary>
		[Fact]
		public void SampleMeasurementHistory_RestoredOldestFirstKeepsTheNewest()
		{
			var unit = new ReflectionMeasurementUnit { SampleMeasurementHistorySize = 2 };
			SampleMeasurementHistoryMeasurementData Entry(string name) => new SampleMeasurementHistoryMeasurementData
			{
				ChannelData = new[] { new SampleMeasurementHistorySpectralChannelData { SourceID = Guid.NewGuid(), SourceName = name, Spectrum = new SpectrumDataModel(new Spectrum(new[] { 1.0, 2.0 }, new[] { 400.0, 410.0 })).ToXml() } }
			};

			unit.SampleMeasurementHistory = new SampleMeasurementHistoryData { Measurements = new[] { Entry("A"), Entry("B"), Entry("C") } };

			Assert.Equal(new[] { "B", "C" }, unit.GetSampleMeasurementHistory().Select(m => m[0].SourceName));
		}

		/// <summary>
		/// A batch whose cycles are 2 and then 1, after cycle 1 was calculated: its newest cycle is 2,
		/// so it is published, not held back as trailing the calculated cycle.
		/// </summary>
		[Fact]
		public void EvaluatedResultsOutput_BatchNewerThanTheCalculatedCycleIsPublished()
		{
			IResult Result(ulong cycle, double value) => new DoubleResult(value, new ResultDescription(Guid.NewGuid(), "R" + value, "Unit1", "PC1") { ResultType = ResultType.Double }) { Identifier = cycle, ProcessControllerName = "PC1" };
			var product = new ProductDefinition();
			product.AddProduct(new ProductContainer());
			var service = new XResultProcessingService(null, descriptions => new EvaluationService(descriptions), new[] { DispatchProxy.Create<IProcessController, ToolkitTests.HostProcessController>() }, false, 1, new NoGroupResultFactory(), null, null);
			var cycles = new BlockingCollection<XCycleCalculatedEventArgs>();
			var published = new List<double>();
			service.OutputQueue.CycleCalculated += (sender, args) => cycles.Add(args);
			service.OutputQueue.EvaluatedResultsAvailable += (sender, args) => published.AddRange(args.Results.Select(x => ((DoubleResult)x).Value));
			try
			{
				var runId = Guid.NewGuid();
				service.InputQueue.OnRunStarted("PC1", runId, product);
				service.InputQueue.OnRawResultsAvailable("PC1", 1, new List<IResult> { Result(1, 1.0) });
				service.InputQueue.OnCycleFinished("PC1", 1, XCycleLevel.Cycle);
				Assert.True(cycles.TryTake(out _, 5000));
				published.Clear();

				Assert.True(service.OutputQueue.OnEvaluatedResultsAvailable("PC1", runId, new List<IResult> { Result(2, 2.0), Result(1, 3.0) }).Wait(5000));

				Assert.Equal(new[] { 2.0, 3.0 }, published);
			}
			finally
			{
				service.Deinit();
			}
		}

		private class NoGroupResultFactory : ResultFactoryBase
		{
			public override GroupInfoBase CreateGroupInfoFromResult(IResult result) => DefaultGroupInfo;
		}

		/// <summary>A value outside the evaluation range stays Invalid and NaN.</summary>
		[Fact]
		public void EvaluationService_ValueOutsideTheEvaluationRangeStaysInvalid()
		{
			var result = new DoubleResult(20, new ResultDescription(Guid.NewGuid(), "R", "Unit1", "PC1") { ResultType = ResultType.Double });

			new EvaluationService(new EvaluationDescriptionCollection()).Evaluate(result, new NumericalEvaluationDescription { EvaluationRangeMin = 0, EvaluationRangeMax = 10 });

			Assert.Equal(ToleranceLevel.Invalid, result.Error);
			Assert.True(double.IsNaN(result.Value));
		}

		/// <summary>
		/// A child whose reference list points back to its parent: the build returns, and the back
		/// reference links the same parent instance.
		/// </summary>
		[Fact]
		public void ComposableBuilder_ChildReferencingItsParent_BuildsOneParent()
		{
			Guid parentId = Guid.NewGuid(), childId = Guid.NewGuid();
			ComposableConfiguration Part(Guid id, Guid reference) => new ComposableConfiguration(id, ComposableKind.Unknown, "Part", "Part",
				new List<ComposableConfigurationProperty> { new ComposableConfigurationProperty("Unknown", new ComposableConfigurationReferences(ComposableKind.Unknown, new List<Guid> { reference })) });
			var store = new ComposableConfigurationStore(new List<ComposableConfiguration> { Part(parentId, childId), Part(childId, parentId) }, 1, 1);

			var parent = (ComposableBase)new ComposableBuilder(store, true).Build(parentId);

			Assert.Same(parent, ((ComposableBase)parent.Unknown.Single()).Unknown.Single());
		}

		/// <summary>
		/// A calibrated KL3xxx input on a BK9000 maps the clamp's raw range X1..X2 onto Y1..Y2: raw
		/// 10000 in 1000..21000 is 45 % of 0..100. The coupler is a loopback listener on the ADS port.
		/// </summary>
		[Fact]
		public void Kl3xxxInput_CalibratedScalingStartsAtX1()
		{
			var listener = new TcpListener(IPAddress.Loopback, AdsCommunicationService.TcpIpPortNumber);
			listener.Start();
			var bus = new BeckhoffBk9000 { IPAddress = "127.0.0.1" };
			var clamp = new BeckhoffKl3xx1Clamp { Clamp = 1, AnalogX1 = 1000, AnalogX2 = 21000 };
			var channel = new BeckhoffKl3xxxNumericalInputChannel { IsCalibrated = true, AnalogY1 = 0, AnalogY2 = 100 };
			clamp.AddLink(bus);
			channel.AddLink(clamp);
			try
			{
				_ = Task.Factory.StartNew(() => ServeBk9000(listener, new byte[] { 0, 0, 0x10, 0x27 }), TaskCreationOptions.LongRunning);

				Assert.True(channel.Init());

				Assert.Equal(45.0, channel.Read().Data, 6);
			}
			finally
			{
				channel.DeInit();
				bus.DeInit();
				listener.Stop();
			}
		}

		/// <summary>
		/// An ADS read whose reply reaches the socket in two segments: the whole frame is read
		/// before it is parsed. It shares the ADS port with the test above, so it stays in this class.
		/// </summary>
		[Fact]
		public async Task AdsRead_ReplySplitOverTwoSegments_IsReadWhole()
		{
			var listener = new TcpListener(IPAddress.Loopback, AdsCommunicationService.TcpIpPortNumber);
			listener.Start();
			var ads = new AdsCommunicationService("127.0.0.1");
			try
			{
				var coupler = Task.Factory.StartNew(() =>
				{
					using var client = listener.AcceptTcpClient();
					client.NoDelay = true;
					var stream = client.GetStream();
					var request = new byte[AdsProtocolBase.MaxAdsFrameLength];
					stream.Read(request, 0, request.Length);
					var reply = new byte[38 + 10];
					Array.Copy(request, reply, 38);
					BitConverter.GetBytes((ushort)(StateFlagsEnum.AdsCommand | StateFlagsEnum.Response)).CopyTo(reply, 24);
					BitConverter.GetBytes(10u).CopyTo(reply, 26);
					BitConverter.GetBytes(2u).CopyTo(reply, 42);
					BitConverter.GetBytes((ushort)0x1234).CopyTo(reply, 46);
					BitConverter.GetBytes((uint)(reply.Length - 6)).CopyTo(reply, 2);
					stream.Write(reply, 0, 20);
					System.Threading.Thread.Sleep(200);
					stream.Write(reply, 20, reply.Length - 20);
				}, TaskCreationOptions.LongRunning);

				ads.Open();
				var data = ads.AdsRead(AdsIdxGroup.Read, 0, 2);
				await coupler;

				Assert.Equal(new byte[] { 0x34, 0x12 }, data);
			}
			finally
			{
				ads.Close();
				listener.Stop();
			}
		}

		/// <summary>
		/// Stands in for a BK9000 with one KL3102 (register 9:1): echoes register writes on reads,
		/// answers the process image from <paramref name="processImage"/> and the device info with
		/// firmware BD.
		/// </summary>
		private static void ServeBk9000(TcpListener listener, byte[] processImage)
		{
			var registers = new Dictionary<uint, byte[]> { [(9u << 16) + 1] = BitConverter.GetBytes((ushort)3102) };
			using var client = listener.AcceptTcpClient();
			var stream = client.GetStream();
			var request = new byte[AdsProtocolBase.MaxAdsFrameLength];
			while (stream.Read(request, 0, request.Length) > 0)
			{
				var command = (AdsCommandId)BitConverter.ToUInt16(request, 22);
				var group = BitConverter.ToUInt32(request, 38);
				var offset = BitConverter.ToUInt32(request, 42);
				var length = (int)BitConverter.ToUInt32(request, 46);
				byte[] payload;
				if (command == AdsCommandId.Write)
				{
					if (group == (uint)AdsIdxGroup.Register) registers[offset] = request[50..(50 + length)];
					payload = new byte[4];
				}
				else if (command == AdsCommandId.Read)
				{
					var data = group == (uint)AdsIdxGroup.Read ? processImage[(int)offset..((int)offset + length)] : registers.GetValueOrDefault(offset, new byte[2]);
					payload = new byte[8 + data.Length];
					BitConverter.GetBytes(data.Length).CopyTo(payload, 4);
					data.CopyTo(payload, 8);
				}
				else
				{
					payload = new byte[24];
					payload[4] = 0xBD;
				}

				var reply = new byte[38 + payload.Length];
				Array.Copy(request, reply, 38);
				Array.Copy(request, 14, reply, 6, 8);
				Array.Copy(request, 6, reply, 14, 8);
				BitConverter.GetBytes((ushort)(StateFlagsEnum.AdsCommand | StateFlagsEnum.Response)).CopyTo(reply, 24);
				BitConverter.GetBytes((uint)payload.Length).CopyTo(reply, 26);
				BitConverter.GetBytes((uint)(reply.Length - 6)).CopyTo(reply, 2);
				payload.CopyTo(reply, 38);
				stream.Write(reply, 0, reply.Length);
			}
		}
	}
}
