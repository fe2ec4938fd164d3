/*
 * Carries a 24-bit spectra counter as the first three bytes of a 5-byte RalsaRo payload, in
 * platform byte order.
 */
using System;
using RalsaRo.CAN.Messages.Constants;

namespace RalsaRo.CAN.Messages
{
    public class MessageType101 : IRalsaRoMessage
    {
        public MessageType101(byte[] data)
        {
            var tmpData = new byte[4];
            // The fourth byte stays zero, so the decoded counter is always between 0 and
            // 16,777,215.
            Array.Copy(data, tmpData, 3);
            SpectraCounter = BitConverter.ToInt32(tmpData, 0);
        }

        public MessageType101(int spectraCounter)
        {
            // Clamps to the 24-bit range that GetData can encode; negative input becomes 0.
            SpectraCounter = Math.Min(Math.Max(0, spectraCounter), (int)Math.Pow(2, 24) - 1);
        }

        public int SpectraCounter { get; }

        public RalsaRoMessageType Type
        {
            get { return RalsaRoMessageType.Type101; }
        }

        public byte[] GetData()
        {
            var tmpData = BitConverter.GetBytes((uint)SpectraCounter);
            var result = new byte[5];
            // Bytes 0-2 receive the counter and bytes 3-4 stay zero: 0x010203 gives 03 02 01 00 00
            // on a little-endian platform.
            Array.Copy(tmpData, result, 3);

            return result;
        }

        public override string ToString()
        {
            return $"Spectra counter: {SpectraCounter}";
        }
    }
}
