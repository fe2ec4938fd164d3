/*
 * Encodes two decimal values into five bytes. Each value is multiplied by 10, truncated and
 * written little-endian, and data[4] is always 0.
 */
using System;
using RalsaRo.CAN.Messages.Constants;

namespace RalsaRo.CAN.Messages {
    internal class MessageType80 : IRalsaRoMessage {
        public MessageType80(
            decimal ingredient6Value,
            decimal ingredient7Value
        ) {
            this.Ingredient6Value = ingredient6Value;
            this.Ingredient7Value = ingredient7Value;
        }

        public decimal Ingredient6Value { get; }
        public decimal Ingredient7Value { get; }

        public RalsaRoMessageType Type => RalsaRoMessageType.Type80;

        public byte[] GetData() {
            // 250.7 becomes 2507 = 0x09CB and is sent as 0xCB, 0x09. Negative values make the uint
            // cast throw OverflowException, and values above 6553.5 lose their upper bits.
            return new[] {
                (byte) ((uint)(Ingredient6Value * 10) & 0xFF), (byte) ((uint)(Ingredient6Value * 10) >> 8), (byte) ((uint)(Ingredient7Value * 10) & 0xFF), (byte) ((uint)(Ingredient7Value * 10) >> 8), (byte) 0
            };
        }

        public override string ToString() {
            return string.Format("Value 6: {0} | Value 7: {1}", this.Ingredient6Value, this.Ingredient7Value);
        }
    }
}
