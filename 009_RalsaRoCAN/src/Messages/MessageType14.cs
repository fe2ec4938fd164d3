/*
 * The constructor turns two hour readings into 12-minute counts, and GetData sends each count as a
 * 16-bit little-endian value in an eight-byte payload whose last four bytes are zero.
 */
using RalsaRo.CAN.Messages.Constants;

namespace RalsaRo.CAN.Messages {
    internal class MessageType14 : IRalsaRoMessage {
        public MessageType14(
            decimal hourMeterLightSource, 
            decimal hourMeterSensor) {
            // (h * 60) / 12 is h * 5, and the cast truncates the fraction: 10.5 h gives 52. The
            // stored properties, and ToString, therefore show counts, not hours.
            HourMeterLightSource = (uint) ((hourMeterLightSource * 60) / 12);
            HourMeterSensor = (uint) ((hourMeterSensor * 60) / 12);
        }

        public uint HourMeterLightSource { get; }
        public uint HourMeterSensor { get; }

        public RalsaRoMessageType Type => RalsaRoMessageType.Type14;

        public byte[] GetData() {
            return new byte[] {
                (byte) (HourMeterLightSource & 0xFF), (byte) (HourMeterLightSource >> 8), (byte) (HourMeterSensor & 0xFF), (byte) (HourMeterSensor >> 8), 0x00, 0x00, 0x00,
                0x00
            };
        }

        public override string ToString() {
            return string.Format("Sensor hours: {0} | Lamp hours: {1}", this.HourMeterSensor, this.HourMeterLightSource);
        }
    }
}
