/*
 * Carries a type 10 RalsaRo payload in both directions. The byte[] constructor decodes request
 * flags, protocol type and controller type from a received 5-byte payload. The other constructor
 * sets sensor status values that GetData packs into 5 bytes. The two paths set different
 * properties, so properties not set by a constructor keep their defaults.
 */
using System;
using RalsaRo.CAN.Messages.Constants;

namespace RalsaRo.CAN.Messages
{
    public class MessageType10 : IRalsaRoMessage
    {
        public MessageType10(byte[] data)
        {
            // In byte 2, bit 2 is initialization, bit 3 calibration, bit 4 periodic message
            // request and bit 7 sensor startup; bits 2-3 of byte 3 hold the protocol type, and
            // byte 4 the controller type.
            InitializationRequest = Convert.ToBoolean((data[2] >> 2) & 1);
            CalibrationRequest = Convert.ToBoolean((data[2] >> 3) & 1);
            PeriodicMessageRequest = Convert.ToBoolean((data[2] >> 4) & 1);
            SensorStartup = Convert.ToBoolean((data[2] >> 7) & 1);
            ProtocolType = (ProtocolType) (byte) ((data[3] >> 2) & 3);
            Controllertype = data[4];
        }

        public MessageType10(uint sensorSerialNumber, bool initializationResponse, lightsourcestate lampState, bool sensorStartup, SensorType sensorType, measuringwindowstatus statusMeasuringWindow)
        {
            SensorSerialNumber = sensorSerialNumber;
            LampState = lampState;
            SensorStartup = sensorStartup;
            StatusMeasuringWindow = statusMeasuringWindow;
            // The initializationResponse argument is stored in InitializationRequest, which
            // GetData writes to bit 2 of byte 2.
            InitializationRequest = initializationResponse;
            SensorType = sensorType;
        }

        public uint SensorSerialNumber { get; }
        public lightsourcestate LampState { get; }
        public bool InitializationRequest { get; }
        public bool CalibrationRequest { get; }
        public bool PeriodicMessageRequest { get; }
        public bool SensorStartup { get; }
        public measuringwindowstatus StatusMeasuringWindow { get; }
        public ProtocolType ProtocolType { get; }
        public SensorType SensorType { get; }
        public uint Controllertype { get; }

        public RalsaRoMessageType Type
        {
            get { return RalsaRoMessageType.Type10; }
        }

        public byte[] GetData()
        {
            // Bytes 0-1 hold the low 16 bits of the serial number, low byte first: 0x1234 gives
            // 0x34, 0x12, and higher bits are dropped.
            var data = new byte[] { (byte)(SensorSerialNumber & 0xFF), (byte)(SensorSerialNumber >> 8), 0, 0, 0 };
            // LampState is ORed in unshifted, so it shares byte 2 with bits 2 and 7.
            data[2] |= (byte)LampState;

            data[2] |= (byte)(Convert.ToInt32(InitializationRequest) << 2);
            data[2] |= (byte)(Convert.ToInt32(SensorStartup) << 7);

            data[3] |= (byte)StatusMeasuringWindow;
            // Sensor type is shifted into bits 4-6 and masked, so only values 0-7 survive: type 3
            // gives 0x30.
            data[3] |= (byte)(((byte) SensorType << 4) & 0x70);

            return data;
        }

        public override string ToString()
        {
            return $"Serial number: {SensorSerialNumber} | Lamp state: {LampState} | Initialization request: {InitializationRequest} | Calibration request: {CalibrationRequest} | Periodic message request: {PeriodicMessageRequest} | Sensor startup: {SensorStartup} | Measuring window state: {StatusMeasuringWindow} | Protocol type: {ProtocolType} | Sensor type: {SensorType} | Controller type: {Controllertype}";
        }
    }
}
