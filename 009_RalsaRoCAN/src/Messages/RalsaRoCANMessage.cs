/*
 * Wraps a RalsaRo payload in an 8-byte J1939 frame: byte 0 is CommandByte, byte 1 TypeByte, byte 2
 * the payload type, and bytes 3-7 the 5-byte payload. Received frames are parsed into a typed
 * IRalsaRoMessage chosen by the type byte. Outgoing ones start from an empty buffer that OnUpdate
 * fills from the wrapped message when MessageFactory serializes it.
 */
using System;
using RalsaRo.CAN.Messages.Constants;

namespace RalsaRo.CAN.Messages
{
    public class RalsaRoCANMessage : CANMessageBase
    {
        /// <summary>
        /// MessageFactory builds this class only from controller-PGN frames whose bytes 0 and 1
        /// equal these two values.
        /// </summary>
        public const byte CommandByte = 0xF2;
        public const byte TypeByte = 9;

        public RalsaRoCANMessage(byte priority, uint pgn, byte source, byte[] data)
            : base(priority, pgn, source, data)
        {

        }

        /// <summary>
        /// This base constructor skips OnParse, so Type is taken from the message instead.
        /// </summary>
        public RalsaRoCANMessage(byte priority, uint pgn, byte source, IRalsaRoMessage message)
            : base(priority, pgn, source)
        {
            Message = message;
            Type = Message.Type;
        }

        protected override void OnParse()
        {
            Type = (RalsaRoMessageType)Data[2];
            var messageData = new byte[5];
            // Data is 8 bytes when built by MessageFactory, so bytes 3-7 exist.
            Array.Copy(Data, 3, messageData, 0, 5);

            switch (Type)
            {
                case RalsaRoMessageType.Type10:
                    Message = new MessageType10(messageData);
                    break;
                case RalsaRoMessageType.Type11:
                    Message = new MessageType11(messageData);
                    break;
                case RalsaRoMessageType.Type12:
                    Message = new MessageType12(messageData);
                    break;
                case RalsaRoMessageType.Type13:
                    Message = new MessageType13(messageData);
                    break;
                case RalsaRoMessageType.Type16:
                    Message = new MessageType16(messageData);
                    break;
                case RalsaRoMessageType.Type43:
                    Message = new MessageType43(messageData);
                    break;
                case RalsaRoMessageType.Type44:
                    Message = new MessageType44(messageData);
                    break;
                case RalsaRoMessageType.Type50:
                    Message = new MessageType50(messageData);
                    break;
                case RalsaRoMessageType.Type14:
                case RalsaRoMessageType.Type15:
                    // Types 14 and 15, and any type not listed, leave Message null, so callers
                    // must check it before use.
                    return;
            }
        }

        protected override void OnUpdate()
        {
            Data[0] = CommandByte;
            Data[1] = TypeByte;
            Data[2] = (byte) Message.Type;

            // GetData has to return at least 5 bytes; MessageType10, MessageType11 and
            // MessageType101 each return exactly 5.
            Array.Copy(Message.GetData(), 0, Data, 3, 5);
        }

        public RalsaRoMessageType Type { get; private set; }

        public IRalsaRoMessage Message { get; private set; }

        public override string ToString()
        {
            return $"{base.ToString()} [RalsaRo | Type: {this.Type}] [{this.Message}]";
        }
    }
}
