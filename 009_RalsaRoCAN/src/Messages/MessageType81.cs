/*
 * Encodes two decimal values into five bytes. Each value is multiplied by 10, truncated and
 * written little-endian, and data[4] is always 0.
 */
using System;
using RalsaRo.CAN.Messages.Constants;
using CALREFEN;

namespace RalsaRo.CAN.Messages {
    internal class MessageType81 : IRalsaRoMessage {
        public MessageType81(
            decimal ingredient8Value,
            decimal ingredient9Value
        ) {
            this.Ingredient8Value = ingredient8Value;
            this.Ingredient9Value = ingredient9Value;
        }

        public decimal Ingredient8Value { get; }
        public decimal Ingredient9Value { get; }

        public RalsaRoMessageType Type => RalsaRoMessageType.Type81;

        public byte[] GetData() {
            // Precision beyond tenths is truncated, not rounded: 1.29 sends 12 = 0x0C, 0x00.
            // Negative values make the uint cast throw OverflowException.
            return new[] {
                (byte) ((uint)(Ingredient8Value * 10) & 0xFF), (byte) ((uint)(Ingredient8Value * 10) >> 8), (byte) ((uint)(Ingredient9Value * 10) & 0xFF), (byte) ((uint)(Ingredient9Value * 10) >> 8), (byte) 0
            };
        }

        public override string ToString() {
            return string.Format("Value 8: {0} | Value 9: {1}", this.Ingredient8Value, this.Ingredient9Value);
        }
    }
}
