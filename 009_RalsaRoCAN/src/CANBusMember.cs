/*
 * Holds a bus member's one-byte source address and 32-bit name, set only by the constructor.
 */
using System;

namespace RalsaRo.CAN
{
    class CANBusMember
    {
        internal CANBusMember(byte sourceAddress, UInt32 name)
        {
            SourceAddress = sourceAddress;
            Name = name;
        }

        internal byte SourceAddress { get; private set; }

        internal UInt32 Name { get; private set; }
    }
}
