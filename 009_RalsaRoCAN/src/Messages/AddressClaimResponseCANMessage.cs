/*
 * Address claim response whose Name is read from the first four data bytes in platform byte order;
 * J1939CANControllerBase uses Name to tell bus members apart.
 */
using System;

namespace RalsaRo.CAN.Messages
{
    public class AddressClaimResponseCANMessage : CANMessageBase
    {
        public AddressClaimResponseCANMessage(byte priority, uint pgn, byte source, byte[] data)
            : base(priority, pgn, source, data)
        {

        }

        protected override void OnParse()
        {
            Name = BitConverter.ToUInt32(Data, 0);
        }

        protected override void OnUpdate()
        {
        }

        public uint Name { get; private set; }

        public override string ToString()
        {
            return $"{base.ToString()} [Address claim response | Name: {Name}]";
        }
    }
}
