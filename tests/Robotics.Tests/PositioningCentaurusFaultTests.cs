using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Data.PositioningSystem;
using CALREFEN.Driver.Positioning;
using CALREFEN.Driver.Positioning.Simulation;
using CALREFEN.Driver.PositioningChannel.Simulation;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerManagement;
using Xunit;

namespace Robotics.Tests
{
    public class PositioningCentaurusFaultTests
    {
        private static Pattern OneMove(double firstEnd, double secondEnd)
        {
            var move = new Move { Index = 0 };
            move.PositioningTasks.Add(new PositioningTask(firstEnd, 500, 1000));
            move.PositioningTasks.Add(new PositioningTask(secondEnd, 500, 1000));
            var pattern = new Pattern();
            pattern.Moves.Add(move);
            return pattern;
        }

        /// <summary>
        /// A positioning system runs a second pattern after a first: Execute returns only once the
        /// axes have finished the second one too.
        /// </summary>
        [Fact]
        public void PositioningSystem_SecondExecuteWaitsForTheAxes()
        {
            var channel = new PositioningSystemChannel();
            var first = new SimulatedLinearAxis();
            var second = new SimulatedLinearAxis();
            ((IComposable)channel).AddLink(first, false);
            ((IComposable)channel).AddLink(second, false);
            Assert.True(channel.Init());
            try
            {
                Assert.True(channel.SetPattern(OneMove(50, 80)));
                channel.Execute();
                // An axis reports its finish just before its own Execute returns.
                Thread.Sleep(500);

                Assert.True(channel.SetPattern(OneMove(300, 400)));
                Assert.True(Task.Factory.StartNew(channel.Execute, TaskCreationOptions.LongRunning).Wait(10000));

                Assert.InRange(first.CurrentPosition, 300 - first.PositionReachedWindow, 300 + first.PositionReachedWindow);
                Assert.InRange(second.CurrentPosition, 400 - second.PositionReachedWindow, 400 + second.PositionReachedWindow);
            }
            finally
            {
                Thread.Sleep(100);
                channel.DeInit();
            }
        }

        /// <summary>
        /// A pattern of two moves: Execute returns only once the axes have finished the second move
        /// too, not after the first.
        /// </summary>
        [Fact]
        public void PositioningSystem_ExecuteWaitsForEveryMoveOfThePattern()
        {
            var channel = new PositioningSystemChannel();
            var first = new SimulatedLinearAxis();
            var second = new SimulatedLinearAxis();
            ((IComposable)channel).AddLink(first, false);
            ((IComposable)channel).AddLink(second, false);
            Assert.True(channel.Init());
            try
            {
                var pattern = OneMove(50, 80);
                var move = new Move { Index = 1 };
                move.PositioningTasks.Add(new PositioningTask(250, 500, 1000));
                move.PositioningTasks.Add(new PositioningTask(280, 500, 1000));
                pattern.Moves.Add(move);
                Assert.True(channel.SetPattern(pattern));

                Assert.True(Task.Factory.StartNew(channel.Execute, TaskCreationOptions.LongRunning).Wait(10000));

                Assert.InRange(first.CurrentPosition, 250 - first.PositionReachedWindow, 250 + first.PositionReachedWindow);
                Assert.InRange(second.CurrentPosition, 280 - second.PositionReachedWindow, 280 + second.PositionReachedWindow);
            }
            finally
            {
                Thread.Sleep(100);
                channel.DeInit();
            }
        }

        /// <summary>
        /// Referencing an axis that is not initialised fails: the axis reports the failure and stays
        /// unreferenced, so it takes no moves.
        /// </summary>
        [Fact]
        public void SimulatedAxis_FailedReferencingLeavesTheAxisUnreferenced()
        {
            var axis = new SimulatedLinearAxis();
            bool? succeeded = null;
            axis.ReferencingFinished += (a, e) => succeeded = e.Succeeded;

            axis.Reference();

            Assert.False(succeeded);
            Assert.False(axis.IsReferenced);
        }

        /// <summary>
        /// A move with an acceleration below the axis minimum is refused, and the axis reports the
        /// refusal as an error.
        /// </summary>
        [Fact]
        public void SimulatedAxis_MoveOutsideTheAxisLimitsRaisesAnError()
        {
            var axis = new SimulatedLinearAxis();
            Assert.True(axis.Init());
            try
            {
                axis.Reference();
                PositioningSystemError? error = null;
                axis.Error += (a, e) => error = e.ErrorCode;

                axis.MoveToPosition(100, 10, 1000, 500);

                Assert.Equal(PositioningSystemError.SoftwareLimitError, error);
                Assert.Equal(0, axis.CurrentPosition);
            }
            finally
            {
                axis.DeInit();
            }
        }

        /// <summary>
        /// Stopping an axis during a move ends the move at once: the move returns with the axis
        /// ready, not after the positioning timeout.
        /// </summary>
        [Fact]
        public void SimulatedAxis_StopDuringAMoveReleasesTheMove()
        {
            var axis = new SimulatedLinearAxis { PositioningTimeout = 3000 };
            Assert.True(axis.Init());
            try
            {
                axis.Reference();
                var move = Task.Factory.StartNew(() => axis.MoveToPosition(1000, 50, 50, 50), TaskCreationOptions.LongRunning);
                var watch = Stopwatch.StartNew();
                while (axis.State != AxisState.Moving && watch.ElapsedMilliseconds < 5000)
                {
                    Thread.Sleep(1);
                }
                Assert.Equal(AxisState.Moving, axis.State);

                axis.Stop();

                Assert.True(move.Wait(10000));
                Assert.Equal(AxisState.Ready, axis.State);
            }
            finally
            {
                axis.DeInit();
            }
        }

        /// <summary>
        /// Aborting the simulated traversing service during a pattern run ends the run with
        /// RunAborted, not RunFinished.
        /// </summary>
        [Fact]
        public void SimulationPositioningService_AbortDuringARunRaisesRunAborted()
        {
            var service = new SimulationPositioningService();
            service.Init(new PropertyCollection());
            var pattern = OneMove(0, 0);
            pattern.Moves[0].EndTimeMs = 1000;
            service.SetPattern(pattern);
            var started = new ManualResetEventSlim();
            var aborted = 0;
            var finished = 0;
            service.RunStarted += (s, e) => started.Set();
            service.RunAborted += (s, e) => Interlocked.Increment(ref aborted);
            service.RunFinished += (s, e) => Interlocked.Increment(ref finished);

            service.Run();
            Assert.True(started.Wait(30000));
            service.Abort();

            Assert.Equal(1, aborted);
            Assert.Equal(0, finished);
        }

        /// <summary>
        /// A positioning channel switches its service to synchronised time and then reports
        /// synchronised time as well, not local time.
        /// </summary>
        [Fact]
        public void PositioningChannel_AfterSynchronizeTime_ReportsSynchronisedTime()
        {
            var service = new SimulationPositioningService();
            var channel = new CALREFEN.Driver.PositioningChannel.PositioningChannel();
            ((IComposable)channel).AddLink(service, false);

            Assert.True(channel.SynchronizeTime());

            Assert.False(service.UseLocalTime);
            Assert.False(channel.UseLocalTime);
        }

        /// <summary>
        /// A Centaurus device on loopback answers a command with status 1 (command not
        /// implemented): the server reports the command as failed.
        /// </summary>
        [Fact]
        public void CenServer_CommandAnsweredNotImplementedFails()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var device = Task.Factory.StartNew(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var request = new byte[256];
                    stream.Read(request, 0, request.Length);
                    var reply = DeviceComProtocol.CreateFrame(request[DeviceComProtocol.OffsetSource], request[DeviceComProtocol.OffsetDestination],
                        DeviceComProtocol.CommandAnswerLookupTable[request[DeviceComProtocol.OffsetCommandClass]],
                        request[DeviceComProtocol.OffsetCommandNumber], request[DeviceComProtocol.OffsetCommandSubNumber],
                        request[DeviceComProtocol.OffsetProcessID], request[DeviceComProtocol.OffsetDeviceID], (ushort)DeviceCmdStatus.CmdNotImplemented, new byte[0]);
                    stream.Write(reply, 0, reply.Length);
                    Thread.Sleep(500);
                }
            }, TaskCreationOptions.LongRunning);
            var server = new CenServer(DeviceConnectionType.Tcp, "127.0.0.1", false, ((IPEndPoint)listener.LocalEndpoint).Port) { VerifyMacAddress = false };
            try
            {
                server.Open();
                var cmd = new SystemStateCmd { DestAddr = 0x21, MaxRetryCount = 0, TimeoutMs = 10000 };

                Assert.False(server.ExecuteCmd(cmd));
                Assert.Equal(DeviceCmdStatus.CmdNotImplemented, cmd.StatusAsEnum);
            }
            finally
            {
                server.Dispose();
                listener.Stop();
                device.Wait(2000);
            }
        }
    }
}
