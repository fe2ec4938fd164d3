/*
 * Decodes latitude and longitude from two 32-bit raw values in Data, bytes 0-3 and 4-7, read in
 * platform byte order.
 */
using System;

namespace RalsaRo.CAN.Messages
{
    public class GpsInformationCanMessage : CANMessageBase
    {
        public GpsInformationCanMessage(byte priority, uint pgn, byte source, byte[] data)
            : base(priority, pgn, source, data)
        {
        }

        protected override void OnParse()
        {
            double ToDegree(uint value)
            {
                // Raw units are 1e-7 degree with an offset of -210: raw 2,600,000,000 gives 260 -
                // 210 = 50.0 degrees, and raw 0 gives -210.
                return 0.0000001 * value - 210;
            }

            Latitude = ToDegree(BitConverter.ToUInt32(Data, 0));
            Longitude = ToDegree(BitConverter.ToUInt32(Data, 4));
        }

        protected override void OnUpdate()
        {
        }

        public double Latitude { get; private set; }

        public double Longitude { get; private set; }
    }
}
