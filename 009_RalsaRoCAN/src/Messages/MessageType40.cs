/*
 * Encodes two decimal values and a temperature into five bytes; it has no decoding constructor.
 */
using System;
using CALREFEN;
using RalsaRo.CAN.Messages.Constants;

namespace RalsaRo.CAN.Messages {
    internal class MessageType40 : IRalsaRoMessage {
        public MessageType40(
            decimal ingredient1Value,
            decimal ingredient2Value,
            int temperatureSensorOnBoard
        ) {
            Ingredient1Value = ingredient1Value;
            Ingredient2Value = ingredient2Value;
            TemperatureSensorOnboard = temperatureSensorOnBoard;
        }

        public decimal Ingredient1Value { get; }
        public decimal Ingredient2Value { get; }
        public int TemperatureSensorOnboard { get; }
        public RalsaRoMessageType Type => RalsaRoMessageType.Type40;

        public byte[] GetData() {
            // Each value is multiplied by 10 and truncated to a 16-bit little-endian pair, so
            // 12.34 gives 123 = 0x7B, 0x00. A negative value makes the decimal-to-uint cast throw
            // OverflowException. The temperature is offset by 100, so 25 sends 125 and only
            // -100..155 fit.
            return new[] {
                (byte) ((uint)(Ingredient1Value * 10) & 0xFF), (byte) ((uint)(Ingredient1Value * 10) >> 8), (byte) ((uint)(Ingredient2Value * 10) & 0xFF), (byte) ((uint)(Ingredient2Value * 10) >> 8), (byte) (TemperatureSensorOnboard + 100)
            };
        }

        public override string ToString() {
            return string.Format("Value 1: {0} | Value 2: {1} | Device temperature: {2}", this.Ingredient1Value, this.Ingredient2Value, this.TemperatureSensorOnboard);
        }
    }
}
