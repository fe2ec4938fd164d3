using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using RalsaRo.CAN;
using RalsaRo.CAN.Data;
using RalsaRo.CAN.Messages;
using RalsaRo.CAN.Messages.Constants;
using RalsaRo.Interface.Remote_v1;
using Xunit;

namespace Robotics.Tests
{
	/// <summary>
	/// Answers one HTTP request on 127.0.0.1 with a fixed body and keeps the request's path and body.
	/// </summary>
	internal sealed class LoopbackHttpServer : IDisposable
	{
		private readonly HttpListener _listener = new HttpListener();
		/// <summary>
		/// This task serves exactly one request; Dispose waits on it before the recorded request
		/// fields are read.
		/// </summary>
		private readonly Task _serving;

		public LoopbackHttpServer(byte[] responseBody, int statusCode = 200)
		{
			// Binding to port 0 lets the system pick a free port; the probe is released so
			// HttpListener can bind that same port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			_listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
			_listener.Start();
			_serving = Task.Run(() =>
			{
				// GetContext blocks until a request arrives, so Path, Query, Method and
				// RequestBody stay null until the client has called.
				var context = _listener.GetContext();
				Path = context.Request.Url.AbsolutePath;
				Query = context.Request.QueryString;
				Method = context.Request.HttpMethod;
				var body = new MemoryStream();
				context.Request.InputStream.CopyTo(body);
				RequestBody = body.ToArray();
				context.Response.StatusCode = statusCode;
				context.Response.ContentType = "application/json";
				// Setting the length before writing sends the body with a fixed length instead of
				// chunked.
				context.Response.ContentLength64 = responseBody.Length;
				context.Response.OutputStream.Write(responseBody, 0, responseBody.Length);
				context.Response.Close();
			});
		}

		public int Port { get; }
		public string Path { get; private set; }
		public System.Collections.Specialized.NameValueCollection Query { get; private set; }
		public string Method { get; private set; }
		public byte[] RequestBody { get; private set; }

		/// <summary>
		/// Json and FromJson both use DataContractJsonSerializer, so a value serialized by one is
		/// read back by the other under the same data contract.
		/// </summary>
		public static byte[] Json<T>(T value)
		{
			var stream = new MemoryStream();
			new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
			return stream.ToArray();
		}

		public static T FromJson<T>(byte[] data)
		{
			return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(new MemoryStream(data));
		}

		public void Dispose()
		{
			// Waits up to 5 s for the one exchange, then closes the listener. The client test
			// calls this once before its asserts, so the request is fully recorded, and again when
			// its using scope ends.
			_serving.Wait(TimeSpan.FromSeconds(5));
			_listener.Close();
		}
	}

	/// <summary>
	/// A CAN bus in memory: frames handed to Receive are read by the controller, frames it sends are kept.
	/// </summary>
	internal sealed class InMemoryCanConnection : ICanConnection
	{
		/// <summary>
		/// Incoming frames use a concurrent queue because the test enqueues while the controller
		/// dequeues. Sent frames are guarded by a lock on the list.
		/// </summary>
		private readonly ConcurrentQueue<byte[]> _incoming = new ConcurrentQueue<byte[]>();
		private readonly List<byte[]> _sent = new List<byte[]>();

		public List<byte[]> Sent
		{
			// Returns a copy taken under the lock, so callers can enumerate it while the
			// controller keeps sending.
			get { lock (_sent) return _sent.ToList(); }
		}

		public void Receive(byte[] frame) => _incoming.Enqueue(frame);

		public bool WaitForSent(Func<byte[], bool> match, TimeSpan timeout)
		{
			// Polls fresh copies until a sent frame matches; returns false once the timeout
			// passes.
			return SpinWait.SpinUntil(() => Sent.Any(match), timeout);
		}

		/// <summary>
		/// Every send is recorded and reported as delivered.
		/// </summary>
		public bool SendMessage(byte[] message)
		{
			lock (_sent) _sent.Add(message);
			return true;
		}

		/// <summary>
		/// Returns false while no frame is queued.
		/// </summary>
		public bool TryReceiveMessage(out byte[] message) => _incoming.TryDequeue(out message);

		public void SetCANBaudrate(int baudRate) { }
		public void SetCANModeRegister(byte mode) { }
		public void SetCANErrorWarningLimitRegister(byte errorWarningLimit) { }
		public void SetCANSleepClearRegister(byte sleepClear) { }
		public void SetCANWakeUpFlagsRegister(byte wakeUpFlags) { }
		public void SetCANIdentifier(byte[] identifier) { }
		public void SetCANAcceptanceFilterMode(byte acceptanceFilterMode) { }
		public void SetCANAcceptanceFilter(byte[] acceptanceFilter) { }
		public void InitCAN() { }
		public void DeInitCAN() { }
	}

	/// <summary>
	/// A device board with no real-time clock and a steady 25 °C.
	/// </summary>
	internal sealed class BoardStandIn : IHardwareAccess
	{
		/// <summary>
		/// Holds the last state passed to SetShutdownState; the module temperature is ignored.
		/// </summary>
		private ShutdownState _shutdownState;

		public bool IsEnabled { get; set; } = true;
		public bool IsInitialized { get; private set; }
		public bool Init() => IsInitialized = true;
		/// <summary>
		/// Assigns false, then negates it, so Deinit always returns true.
		/// </summary>
		public bool Deinit() => !(IsInitialized = false);
		public void SetRTCCenturyBase(short centuryBase) { }
		/// <summary>
		/// The clock is reported invalid and its time as null.
		/// </summary>
		public bool GetRTCValidity() => false;
		public DateTime? GetRTCTime() => null;
		public void SetRTCTime(DateTime dateTime) { }
		public void SetTemperatureShutdownLevelLow(short level) { }
		public void SetTemperatureShutdownLevelHigh(short level) { }
		public void SetTemperatureWarningLevelLow(short level) { }
		public void SetTemperatureWarningLevelHigh(short level) { }
		public void SetTemperatureShutdownDelayTime(int delay) { }
		public void SetTemperatureShutdownLevelEnableLow(bool enabled) { }
		public void SetTemperatureShutdownLevelEnableHigh(bool enabled) { }
		public void SetShutdownState(ShutdownState state, double moduleTemperature) => _shutdownState = state;
		public ShutdownState GetShutdownState() => _shutdownState;
		public int GetTemperature() => 25;
		public uint GetOperatingHours() => 0;
	}

	public class RalsaRoTests
	{
		[Fact]
		public void RalsaRoCANController_AnswersTlaRequestOverCanConnection()
		{
			var connection = new InMemoryCanConnection();
			var controller = new RalsaRoCANController(new BoardStandIn(), connection, 1, 2, new RalsaRoCANControllerConfiguration(true));
			Assert.True(controller.Init());
			try
			{
				// The controller claims its address 300 ms after Init; only then does it answer.
				Assert.True(connection.WaitForSent(frame => frame[1] == 0xEE && frame[2] == 0xFF, TimeSpan.FromSeconds(5)));
				// The claim flag is set just after the claim is sent, so the request is repeated until answered.
				var tlaRequest = new byte[] { 0x18, 0xEA, 0xAF, 0x26, 0x00, 0x00, 0x09, 0xFF, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
				// Each round queues the request again and waits up to 300 ms for a reply; the
				// whole loop gives up after 5 s.
				Assert.True(SpinWait.SpinUntil(() =>
				{
					connection.Receive(tlaRequest);
					return connection.WaitForSent(frame => frame[1] == 0xFF && frame[2] == 0x09, TimeSpan.FromMilliseconds(300));
				}, TimeSpan.FromSeconds(5)));
				// Checks the last reply: byte 3 must be the controller id and bytes 6 to 8 the
				// three expected values.
				var response = connection.Sent.Last(frame => frame[1] == 0xFF && frame[2] == 0x09);
				Assert.Equal(CanMessage.DeviceId.Controller, response[3]);
				Assert.Equal(new byte[] { 0x4E, 0x49, 0x52 }, response.Skip(6).Take(3));
			}
			finally
			{
				controller.Deinit();
			}
		}

		[Fact]
		public void MessageFactory_EncodedStartupMessage_DecodesOnControllerPgn()
		{
			// The sending factory uses a default configuration; the receiving factory sets
			// ControllerMessagePGN, under which the same frame decodes with the controller as its
			// source.
			var sensorFactory = new MessageFactory(new MessageFactoryConfiguration());
			var frame = sensorFactory.CreateMessage(sensorFactory.CreateRalsaRoMessage(
				new MessageType10(0x1234, false, lightsourcestate.on, true, SensorType.RalsaRo1, measuringwindowstatus.Ok)));

			var receiverFactory = new MessageFactory(new MessageFactoryConfiguration { ControllerMessagePGN = new HexByteArray(0xEFB0) });
			var decoded = receiverFactory.CreateMessage(frame);

			Assert.Equal(CanMessage.DeviceId.Controller, decoded.Source);
			var message = Assert.IsType<RalsaRoCANMessage>(decoded);
			Assert.Equal(RalsaRoMessageType.Type10, message.Type);
			Assert.True(Assert.IsType<MessageType10>(message.Message).SensorStartup);
		}

		[Fact]
		public void RalsaRoAPIClient_Calculate_PostsRequestAndReadsResponse()
		{
			var calibration = Guid.NewGuid();
			var spectrum = new MeasurementResult(new[] { 1000.0, 1001.0 }, new[] { 0.5, 0.6 });
			var measured = new Dictionary<SpectralNormalization, MeasurementResult>
			{
				[SpectralNormalization.NIST] = spectrum, [SpectralNormalization.Opal] = spectrum, [SpectralNormalization.Grey] = spectrum
			};
			// All three normalizations map to the same spectrum, so any of them can be checked
			// against its Y values.
			var response = new CalculationResponse(new Dictionary<Guid, double> { [calibration] = 31.5 }, measured,
				new Dictionary<SpectralNormalization, MeasurementResult[]>(), new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc),
				SpectralProfile.Manure, RalsaRoUseCase.TestCenter, 12.5, 4, 2);

			using var server = new LoopbackHttpServer(LoopbackHttpServer.Json(response));
			CalculationResponse result;
			using (var client = new RalsaRoAPIClient("127.0.0.1", server.Port))
			{
				IRalsaRoAPI api = client;
				result = api.Calculate(new CalculationRequest(TimeSpan.FromSeconds(5), SpectralProfile.Manure, RalsaRoUseCase.TestCenter, false, [calibration]));
			}
			// Explicit disposal waits for the exchange to finish, so the recorded path and body
			// are set before the asserts.
			server.Dispose();

			Assert.Equal("/v1/Calculate", server.Path);
			// The posted body is deserialized back into a request to show that the profile,
			// duration and calibration list reached the server.
			var request = LoopbackHttpServer.FromJson<CalculationRequest>(server.RequestBody);
			Assert.Equal(SpectralProfile.Manure, request.Profile);
			Assert.Equal(TimeSpan.FromSeconds(5), request.Duration);
			Assert.Equal(new[] { calibration }, request.Calibrations);
			Assert.Equal(31.5, result.CalculatedValues[calibration]);
			Assert.Equal(3, result.MeasuredValues.Count);
			Assert.Equal(new[] { 0.5, 0.6 }, result.MeasuredValues[SpectralNormalization.Grey].YValues);
			Assert.Equal(12.5, result.IntegrationTime);
			Assert.Equal(4, result.HardwareAverage);
		}
	}
}
