/*
 * Encodes one decimal value, a spectra ID and a temperature into five bytes.
 */
using System;
using RalsaRo.CAN.Messages.Constants;
using CALREFEN;

namespace RalsaRo.CAN.Messages {
    internal class MessageType42 : IRalsaRoMessage {
        public MessageType42(
            decimal ingredient5Value,
            uint spectraID,
            int temperatureDiodeArray
        ) {
            Ingredient5Value = ingredient5Value;
            SpectraID = spectraID;
            TemperatureDiodeArray = temperatureDiodeArray;
        }

        public decimal Ingredient5Value { get; }
        public uint SpectraID { get; }
        public int TemperatureDiodeArray { get; }

        public RalsaRoMessageType Type => RalsaRoMessageType.Type42;

        public byte[] GetData() {
            // The value is little-endian, but the spectra ID is written big-endian: 0x1234 gives
            // data[2] = 0x12 and data[3] = 0x34. The diode array temperature is offset by 100, so
            // -5 sends 95.
            return new[] {
                (byte) ((uint)(Ingredient5Value * 10) & 0xFF), (byte) ((uint)(Ingredient5Value * 10) >> 8), (byte) (SpectraID >> 8), (byte) (SpectraID & 0xFF), (byte) (TemperatureDiodeArray + 100)
            };
        }

        public override string ToString() {
            return string.Format("Value 5: {0} | Spectra ID: {1} | Module temperature: {2}", this.Ingredient5Value, this.SpectraID, this.TemperatureDiodeArray);
        }
    }
}
