using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using CALREFEN.Driver.Spectrometer.Centaurus.Frames;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Descriptor;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Download;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl;
using Xunit;

namespace Robotics.Tests
{
    public class CentaurusCommunicationFaultTests
    {
        /// <summary>
        /// Stands in for a Centaurus spectrometer: answers each request at once with the given
        /// reply frames (command class and data), fed through the service's own receive path.
        /// </summary>
        private sealed class DeviceStandIn : DeviceComServiceBase
        {
            /// <summary>
            /// Each entry is a command class byte and the reply data; all entries are sent, in list
            /// order, in answer to every request, so a test holding several replies gets all of
            /// them for one command.
            /// </summary>
            public readonly List<Tuple<byte, byte[]>> Replies = new List<Tuple<byte, byte[]>>();

            public override bool IsOpen => true;

            protected override bool OpenInternal(string usbNameIpAddress, int port) => true;

            public override bool Close() => true;

            public override void SendData(byte[] buffer)
            {
                foreach (var r in Replies)
                {
                    // The reply reuses the request's source, destination, command number, sub
                    // number, process ID and device ID bytes, with the given command class and
                    // data, and passes 0 before the data.
                    var reply = DeviceComProtocol.CreateFrame(buffer[DeviceComProtocol.OffsetSource], buffer[DeviceComProtocol.OffsetDestination], r.Item1,
                        buffer[DeviceComProtocol.OffsetCommandNumber], buffer[DeviceComProtocol.OffsetCommandSubNumber],
                        buffer[DeviceComProtocol.OffsetProcessID], buffer[DeviceComProtocol.OffsetDeviceID], 0, r.Item2);
                    // The reply is placed at the current incoming pointer and the pointer is moved
                    // past it before IncomingDataReceived is called with the reply length, so the
                    // base service sees one complete frame.
                    Array.Copy(reply, 0, IncomingBuffer, IncomingBufferIncomingPointer, reply.Length);
                    IncomingBufferIncomingPointer += reply.Length;
                    IncomingDataReceived(reply.Length);
                    // Both pointers go back to 0 once the frame is handled, so the next reply is
                    // again written at the start of IncomingBuffer.
                    IncomingBufferDataPointer = IncomingBufferIncomingPointer = 0;
                }
            }
        }

        [Fact]
        public void ReadDescriptors_WithOneEntryThatFailsToDecode_EndsWithoutTimeout()
        {
            // A 300 ms timeout keeps the test short: if the bad entry stalled the read, ExecuteCmd
            // would wait out the timeout instead of returning true.
            var device = new DeviceStandIn { TimeoutMs = 300 };
            // Entry 1 is a string "A"; entry 2 has an unknown data format; the closing frame expects 2.
            device.Replies.Add(Tuple.Create((byte)0x05, new byte[] { 0x00, 0x01, 0x00, 0x00, 0x00, 0x01, 0x01, (byte)'A' }));
            device.Replies.Add(Tuple.Create((byte)0x05, new byte[] { 0x00, 0x01, 0x00, 0x00, 0x00, 0x02, 0xEE, 0x00 }));
            device.Replies.Add(Tuple.Create((byte)0x09, new byte[] { 0x00, 0x02 }));
            var cmd = new ReadDescriptorCmd { DescriptorId = ReadDescriptorCmd.BroadcastDescriptorId, EntryNumber = ReadDescriptorCmd.BroadcastEntryNumber, TimeoutMs = 300 };

            // One entry decodes and one is counted as invalid, and the command still succeeds.
            Assert.True(device.ExecuteCmd(cmd));
            Assert.Equal(1, cmd.Descriptors.Count);
            Assert.Equal(1, cmd.InvalidDescriptorCount);
        }

        [Fact]
        public void CheckFlashSector_DeviceReportsError_StatusIsTheReplysErrorWord()
        {
            var device = new DeviceStandIn();
            // Reply: the sector address 0x00010000 as sent, then the status word 0x0001.
            device.Replies.Add(Tuple.Create(DeviceComProtocol.CommandAnswerLookupTable[0x19], new byte[] { 0x00, 0x01, 0x00, 0x00, 0x01, 0x00 }));
            var cmd = new CheckFlashSectorCmd { SectorAddress = 0x00010000, CheckSum = new byte[4] };

            Assert.True(device.ExecuteCmd(cmd));
            // Status comes from the reply's status word, while SectorAddress keeps the value that
            // was sent.
            Assert.Equal(1, (int)cmd.Status);
            Assert.Equal(0x00010000u, cmd.SectorAddress);
        }

        [Fact]
        public void LampGetInactivityTime_DeviceReportsMinutes_TimeInSecondsHoldsSeconds()
        {
            var device = new DeviceStandIn();
            // Reply: an inactivity time of 5 minutes.
            device.Replies.Add(Tuple.Create(DeviceComProtocol.CommandAnswerLookupTable[0x18], new byte[] { 0x05, 0x00, 0x00, 0x00 }));
            var cmd = new LampGetInactivityTimeCmd();

            Assert.True(device.ExecuteCmd(cmd));
            // The device reports 5 minutes, so TimeInSeconds must be 5 × 60 = 300.
            Assert.Equal(300u, cmd.TimeInSeconds);
        }

        [Fact]
        public void TcpOpen_ConnectionRefused_Throws()
        {
            // Port 0 lets the system choose a free port; stopping the listener right away leaves
            // that port with nothing listening, so the connection is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var service = new TcpDeviceComService();
            try
            {
                Assert.ThrowsAny<Exception>(() => service.Open("127.0.0.1", port));
                Assert.False(service.IsOpen);
            }
            finally
            {
                // Close runs in finally, so it is also called after Open has thrown.
                service.Close();
            }
        }

        /// <summary>
        /// A module taken as initialised, so a start reaches its frame without a device init.
        /// </summary>
        private sealed class InitializedModule : CenSpectrometerModule
        {
            /// <summary>
            /// Forcing IsInitialized to true lets StartMeasurement reach the frame without a device
            /// init.
            /// </summary>
            public override bool IsInitialized => true;
        }

        [Fact]
        public void StartMeasurement_StreamStartCommandFails_NextStartTriesTheDeviceAgain()
        {
            // An interface with no connection fails every command.
            var frame = new CenSpectrometerFrame { Interfaces = new ComposableCollection<ICenInterface>(new CenSpectrometerInterfaceEthernet()) };
            var module = new InitializedModule { Frames = new ComposableCollection<ICenFrame>(frame) };

            Assert.Throws<DataServiceException>(() => module.StartMeasurement(Guid.Empty));
            // The second start must throw again rather than succeed on state left by the first
            // failed start.
            Assert.Throws<DataServiceException>(() => module.StartMeasurement(Guid.Empty));
        }

        [Fact]
        public void NormalizationChannelPart_BypassGridButNoBypassSpectrum_GivesTheSampleFlags()
        {
            var part = new NormalizationChannelPart(new[] { 400.0, 500.0 }, new[] { 400.0, 500.0 })
            {
                Sample = new Spectrum(new[] { 0.5, 0.25 }, new[] { 400.0, 500.0 }) { ExtendedInfo = new SpectrumInformation(CalrefenDateTime.UtcNow) }
            };

            var flags = part.StatusFlags;

            // With a bypass grid but no bypass spectrum, the part's flags must be exactly the
            // sample's own status flags.
            Assert.Equal(part.Sample.ExtendedInfo.StatusFlags, flags);
        }

        /// <summary>
        /// NoInlining keeps the created services inside this method's frame, so no reference to
        /// them survives in the caller and the garbage collector can reclaim them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CreateAndDropServices(int count)
        {
            for (var i = 0; i < count; i++)
            {
                new DeviceStandIn();
            }
        }

        /// <summary>
        /// Services dropped without Close give their process IDs back once collected, so more than
        /// the 240 IDs can be made in turn.
        /// </summary>
        [Fact]
        public void DeviceComService_CreatedAndDroppedMoreThan240Times_StillGetsAProcessId()
        {
            // Three rounds of 100 make 300 services, more than the 240 process IDs; collecting and
            // waiting for pending finalizers after each round lets collected services give their
            // IDs back before the next round.
            for (var round = 0; round < 3; round++)
            {
                CreateAndDropServices(100);
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            var device = new DeviceStandIn();
            device.Replies.Add(Tuple.Create(DeviceComProtocol.CommandAnswerLookupTable[0x18], new byte[] { 0x05, 0x00, 0x00, 0x00 }));

            // The service created after those 300 must still get a process ID and complete a
            // command.
            Assert.True(device.ExecuteCmd(new LampGetInactivityTimeCmd()));
        }

        /// <summary>
        /// A stored handheld NIR device is created by its kind and name; only the handheld device
        /// class answers to them.
        /// </summary>
        [Fact]
        public void AuraHandheldNir_CreatedByItsKindAndName_IsTheOneHandheldDevice()
        {
            CALREFEN.Framework.Initialize();
            var provider = new ComposableTypeProvider();

            // Assert.Single fails if no type or more than one type is registered under the
            // handheld NIR type name.
            var type = Assert.Single(provider.GetTypes(DriverComposableFactory.AuraHandheldNirType));

            // Creating by kind Device and that name must give an AuraHandheldNirDevice, and the
            // single type found must be that same class.
            Assert.IsType<AuraHandheldNirDevice>(provider.GetType(ComposableKind.Device, DriverComposableFactory.AuraHandheldNirType).Create());
            Assert.Equal(typeof(AuraHandheldNirDevice), type.Type);
        }
    }
}
