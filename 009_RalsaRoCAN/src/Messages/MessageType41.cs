/*
 * Encodes two decimal values and a spectra ratio into five bytes, using the same tenths-based
 * little-endian layout for the values as the neighbouring value messages.
 */
using System;
using CALREFEN;
using RalsaRo.CAN.Messages.Constants;

namespace RalsaRo.CAN.Messages {
    internal class MessageType41 : IRalsaRoMessage {
        public MessageType41(
            decimal ingredient3Value,
            decimal ingredient4Value,
            uint spectraRatio
        ) {
            this.Ingredient3Value = ingredient3Value;
            this.Ingredient4Value = ingredient4Value;
            this.SpectraRatio = spectraRatio;
        }

        public decimal Ingredient3Value { get; }
        public decimal Ingredient4Value { get; }
        public uint SpectraRatio { get; }

        public RalsaRoMessageType Type => RalsaRoMessageType.Type41;

        public byte[] GetData() {
            // Values are scaled by 10 and truncated before they are split into bytes. The ratio is
            // doubled into data[4], so 40 sends 80. Only ratios 0..127 fit, because the byte cast
            // keeps just the low eight bits.
            return new[] {
                (byte) ((uint)(Ingredient3Value * 10) & 0xFF), (byte) ((uint)(Ingredient3Value * 10) >> 8), (byte) ((uint)(Ingredient4Value * 10) & 0xFF), (byte) ((uint)(Ingredient4Value * 10) >> 8), (byte) (SpectraRatio * 2)
            };
        }
        
        public override string ToString() {
            return string.Format("Value 3: {0} | Value 4: {1} | Spectra ratio: {2}", this.Ingredient3Value, this.Ingredient4Value, this.SpectraRatio);
        }
    }
}
