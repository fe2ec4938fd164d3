/*
 * Encodes one decimal value as a tenths count in data[0..1], little-endian, followed by three zero
 * bytes.
 */
using System;
using CALREFEN;
using RalsaRo.CAN.Messages.Constants;

namespace RalsaRo.CAN.Messages {
    internal class MessageType82 : IRalsaRoMessage {
        public MessageType82(
            decimal ingredient10Value
        ) {
            this.Ingredient10Value = ingredient10Value;
        }

        public decimal Ingredient10Value { get; }

        public RalsaRoMessageType Type => RalsaRoMessageType.Type82;

        public byte[] GetData() {
            // 99.99 scales to 999.9, truncates to 999 = 0x03E7 and is sent as 0xE7, 0x03.
            return new[] {
                (byte) ((uint)(Ingredient10Value * 10) & 0xFF), (byte) ((uint)(Ingredient10Value * 10) >> 8), (byte) 0, (byte) 0, (byte) 0
            };
        }

        public override string ToString() {
            return string.Format("Value 10: {0}", this.Ingredient10Value);
        }
    }
}
