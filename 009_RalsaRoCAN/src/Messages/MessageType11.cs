/*
 * Type 11 RalsaRo payload. Received frames yield a load counter from byte 2 and a GPS date state
 * from bits 0-1 of byte 3. Outgoing ones carry only a software number, which GetData writes as its
 * low 16 bits, low byte first, followed by three zero bytes.
 */
using System;
using RalsaRo.CAN.Messages.Constants;

namespace RalsaRo.CAN.Messages
{
    internal class MessageType11 : IRalsaRoMessage
    {
        public MessageType11(byte[] data)
        {
            SpectraLoadCounter = data[2];
            GPSDate = (gpsdate) Convert.ToUInt32(data[3] & 0x03);
        }

        public MessageType11(uint softwareNumber)
        {
            SoftwareNumber = softwareNumber;
        }

        public uint SoftwareNumber { get; }
        public byte SpectraLoadCounter { get; }
        public gpsdate GPSDate { get; }
       
        public RalsaRoMessageType Type
        {
            get { return RalsaRoMessageType.Type11; }
        }

        public byte[] GetData()
        {
            return new byte[]{(byte) (SoftwareNumber & 0xFF), (byte)(SoftwareNumber >> 8), 0, 0, 0 };
        }

        public override string ToString()
        {
            return $"Software number: {SoftwareNumber} | Load counter: {SpectraLoadCounter} | GPS date: {GPSDate}";
        }
    }
}
