/*
 * Parses a received frame: payload bytes 3 to 5 form a 24-bit meter rate, and byte 6 is kept as a
 * unit code.
 */
using System;

namespace RalsaRo.CAN.Messages
{
    public class MeterRateCanMessage : CANMessageBase
    {
        // Properties
        public uint MeterRate { get; private set; }
        public byte UnitOfMeasure { get; private set; }

        // Constructor
        public MeterRateCanMessage(byte priority, uint pgn, byte source, byte[] data)
            : base(priority, pgn, source, data)
        {
        }

        // Methods
        protected override void OnParse()
        {
            // A zero top byte lets BitConverter read the three bytes as a 24-bit value; on a
            // little-endian host {0x10, 0x27, 0x00} gives 10000.
            var data = new byte[] { Data[3], Data[4], Data[5], 0 };
            MeterRate = BitConverter.ToUInt32(data, 0);

            UnitOfMeasure = Data[6];
        }

        protected override void OnUpdate(){}
    }
}
