using System;
using System.Linq;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer.Simulation.Devices;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerManagement;
using Xunit;

namespace Robotics.Tests
{
    public class SpectrometerTests
    {
        /// <summary>
        /// Stands in for a Centaurus spectrometer behind the SolvoTia transport: keeps the request
        /// frame the service sends and answers it at once with a reply frame addressed back to the
        /// sender, fed through the service's own receive path.
        /// </summary>
        private sealed class DeviceStandIn : DeviceComServiceBase
        {
            /// <summary>
            /// Holds the last frame passed to SendData, so a test can inspect its header bytes.
            /// </summary>
            public byte[] Request;
            /// <summary>
            /// Status word written into every reply; with the default 0 the first test expects
            /// DeviceCmdStatus.NoError.
            /// </summary>
            public ushort ReplyStatus;
            /// <summary>
            /// Payload copied into every reply; empty unless a test sets it.
            /// </summary>
            public byte[] ReplyData = new byte[0];

            /// <summary>
            /// Reports open and makes Open and Close succeed, so no real connection is needed.
            /// </summary>
            public override bool IsOpen => true;

            protected override bool OpenInternal(string usbNameIpAddress, int port) => true;

            public override bool Close() => true;

            public override void SendData(byte[] buffer)
            {
                Request = buffer;
                // Source and destination bytes are swapped so the reply is addressed back to the
                // sender; the command class is mapped through CommandAnswerLookupTable, and
                // number, sub number, process ID and device ID are copied so the reply matches the
                // pending request.
                var reply = DeviceComProtocol.CreateFrame(buffer[DeviceComProtocol.OffsetSource], buffer[DeviceComProtocol.OffsetDestination],
                    DeviceComProtocol.CommandAnswerLookupTable[buffer[DeviceComProtocol.OffsetCommandClass]],
                    buffer[DeviceComProtocol.OffsetCommandNumber], buffer[DeviceComProtocol.OffsetCommandSubNumber],
                    buffer[DeviceComProtocol.OffsetProcessID], buffer[DeviceComProtocol.OffsetDeviceID], ReplyStatus, ReplyData);
                // The reply is appended at the incoming pointer, the pointer advanced and
                // IncomingDataReceived told its length, the same path bytes from a device take.
                Array.Copy(reply, 0, IncomingBuffer, IncomingBufferIncomingPointer, reply.Length);
                IncomingBufferIncomingPointer += reply.Length;
                IncomingDataReceived(reply.Length);
                // Both pointers go back to zero, so each command's reply is written from the
                // buffer's start.
                IncomingBufferDataPointer = IncomingBufferIncomingPointer = 0;
            }
        }

        [Fact]
        public void CentaurusCommand_IsEncodedAndItsReplyDecoded()
        {
            // Read as little-endian 16-bit words, 03 00 is 3 and FE FF is 0xFFFE, which is -2 when
            // signed; the assertions expect these values.
            var device = new DeviceStandIn { ReplyData = new byte[] { 0x03, 0x00, 0xFE, 0xFF } };
            var cmd = new SystemStateCmd { DestAddr = 0x21 };

            Assert.True(device.ExecuteCmd(cmd));

            // DestAddr 0x21 set on the command must show up in the request's destination byte,
            // next to the class, number and sub number SystemStateCmd encodes.
            Assert.Equal(0x21, device.Request[DeviceComProtocol.OffsetDestination]);
            Assert.Equal(0x18, device.Request[DeviceComProtocol.OffsetCommandClass]);
            Assert.Equal(0xB0, device.Request[DeviceComProtocol.OffsetCommandNumber]);
            Assert.Equal(0x80, device.Request[DeviceComProtocol.OffsetCommandSubNumber]);
            Assert.Equal(3, cmd.SystemState);
            Assert.Equal(-2, cmd.ResultState);
            Assert.Equal(DeviceCmdStatus.NoError, cmd.StatusAsEnum);
        }

        [Fact]
        public void CentaurusCommand_ReplyTooShortFailsTheCommand()
        {
            // Two payload bytes, half of what the first test decodes, so ExecuteCmd returns false.
            var device = new DeviceStandIn { ReplyData = new byte[] { 0x03, 0x00 } };

            Assert.False(device.ExecuteCmd(new SystemStateCmd()));
        }

        [Fact]
        public void CentaurusCommand_NotImplementedStatusEndsWithoutData()
        {
            // With this status and the empty default payload, ExecuteCmd still succeeds, reports
            // the status and leaves SystemState at 0.
            var device = new DeviceStandIn { ReplyStatus = (ushort)DeviceCmdStatus.CmdNotImplemented };
            var cmd = new SystemStateCmd();

            Assert.True(device.ExecuteCmd(cmd));
            Assert.Equal(DeviceCmdStatus.CmdNotImplemented, cmd.StatusAsEnum);
            Assert.Equal(0, cmd.SystemState);
        }

        [Fact]
        public void SimulatedSpectrometer_InitApplyAndReadGivesSpectra()
        {
            var device = SimCoronaVisNirSingleBeamDevice.CreateInstance();
            device.Init();
            var unit = device.MeasurementUnits.OfType<ISpectralMeasurementUnit>().First();

            unit.ApplyParameter();
            // A dark read comes first and its result is not kept; only the following sample read
            // is checked.
            unit.OperationBehaviour = CALREFEN.Common.Constants.SpectralOperationBehavior.DarkMeasurementBehaviour;
            unit.Read();
            unit.OperationBehaviour = CALREFEN.Common.Constants.SpectralOperationBehavior.SampleMeasurementBehaviour;
            var channels = unit.Read().GetSpectralChannelDataArray();

            Assert.NotEmpty(channels);
            // Every returned channel must carry data, not only the first.
            Assert.All(channels, c => Assert.NotEmpty(c.Data.Data));
        }

        /// <summary>
        /// The programs create a device from its stored type name and add it to an equipment, which
        /// creates its children; the external maximum reference is one of the behaviours its unit offers.
        /// </summary>
        [Fact]
        public void SimulatedSpectrometer_CreatedFromItsTypeNameInAnEquipment_MeasuresReferenceAndSample()
        {
            // The framework is initialized before ComposableTypeProvider resolves the device from
            // its stored type name.
            CALREFEN.Framework.Initialize();
            var type = new CALREFEN.Composables.ComposableTypeProvider().GetType(CALREFEN.Composables.ComposableKind.Device, DriverComposableFactory.SimCoronaVisNirSingleBeamType);
            var device = (IDevice)type.Create();
            var equipment = new Equipment();
            Equipment.AddDevice(equipment, device, true);
            device.Init();
            // The device joins the equipment before Init, and its unit is then looked up among its
            // child components.
            var unit = device.GetChildComponents().OfType<ISpectralMeasurementUnit>().First();

            unit.ApplyParameter();
            unit.OperationBehaviour = CALREFEN.Common.Constants.SpectralOperationBehavior.DarkMeasurementBehaviour;
            // Each read takes the behaviour set just before it: dark, then external maximum
            // reference, then sample.
            var dark = unit.Read().GetSpectralChannelDataArray();
            unit.OperationBehaviour = CALREFEN.Common.Constants.SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour;
            var reference = unit.Read().GetSpectralChannelDataArray();
            unit.OperationBehaviour = CALREFEN.Common.Constants.SpectralOperationBehavior.SampleMeasurementBehaviour;
            var sample = unit.Read().GetSpectralChannelDataArray();

            Assert.IsType<SimCoronaVisNirSingleBeamDevice>(device);
            Assert.Contains(device, equipment.Devices);
            // Dark and sample reads must give the same number of channels.
            Assert.Equal(dark.Length, sample.Length);
            // The simulated module answers the external maximum reference with its full level, so
            // the dark compensated reference lies above the dark compensated sample.
            Assert.True(reference[0].Data.Data[0].Average() > sample[0].Data.Data[0].Average());
        }
    }
}
