/*
 * Converts between raw CAN frames and typed message objects, and builds the outgoing messages the
 * controller sends. Outgoing messages get the configured default priority and source address;
 * CreateMessage(ICANMessage) then calls UpdateData and packs priority, PGN, source and data into
 * one byte array. CreateMessage(byte[]) reads the same layout back and picks a message class by
 * comparing the PGN with configured values in a fixed order, falling back to GenericCANMessage.
 */
using System;
using RalsaRo.CAN.Data;

namespace RalsaRo.CAN.Messages
{
    public class MessageFactory
    {
        /// <summary>
        /// Source address of the claim request, which goes out before this node holds an address.
        /// </summary>
        private const byte MessageSourceNoAddress = 0xFF;

        private readonly MessageFactoryConfiguration _configuration;
        private readonly uint _pgn;
        private readonly byte _priority;
        private readonly byte _sourceAddress;

        public MessageFactory(MessageFactoryConfiguration configuration)
        {
            _configuration = configuration;

            _priority      = (byte)configuration.DefaultMessagePriority;
            _pgn           = (uint)configuration.DefaultMessagePGN;
            _sourceAddress = (byte)configuration.DefaultMessageSourceAddress;
        }

        public ICANMessage CreateAddressClaimResponseMessage(byte[] data)
        {
            return new AddressClaimResponseCANMessage(_priority, (uint) _configuration.AddressClaimResponsePGN,
                _sourceAddress, data);
        }

        public ICANMessage CreateAddressClaimRequestMessage()
        {
            return new AddressClaimRequestCANMessage(_priority, (uint) _configuration.AddressClaimRequestPGN,
                MessageSourceNoAddress, (byte[])_configuration.AddressClaimRequestData);
        }

        public ICANMessage CreateGreenStarDateTimeRequestMessage()
        {
            return new GenericCANMessage(_priority, (uint) _configuration.GreenStarDateTimeRequestMessagePGN,
                _sourceAddress, (byte[])_configuration.GreenStarDateTimeRequestMessageData);
        }

        public byte[] CreateMessage(ICANMessage message)
        {
            message.UpdateData();

            return CreateMessage(message.Priority, message.PGN, message.Source, message.Data);
        }

        public ICANMessage CreateTLAResponseMessage()
        {
            return new TLAResponseCANMessage(_priority, (uint)_configuration.TLAResponsePGN, 
                _sourceAddress, (byte[])_configuration.TLAResponseData);
        }

        public RalsaRoCANMessage CreateRalsaRoMessage(IRalsaRoMessage message)
        {
            // Uses the configured default PGN; the RalsaRo payload is written into Data later, by
            // UpdateData.
            return new RalsaRoCANMessage(_priority, _pgn, _sourceAddress, message);
        }

        private static byte[] CreateMessage(byte prio, uint pgn, byte src, byte[] data)
        {
            // BitConverter uses platform byte order; on a little-endian platform the four bytes
            // come out as priority, PGN bits 8-15, PGN bits 0-7, then source, which is the order
            // CreateMessage(byte[]) reads back.
            var nodeConfiguration = BitConverter.GetBytes(BuildIdentifier(prio, pgn, src));
            // Frame layout is 4 identifier bytes, 2 zero bytes, then the data, so an 8-byte
            // payload gives a 14-byte frame.
            var message = new byte[nodeConfiguration.Length + 2 + data.Length];

            Array.Copy(nodeConfiguration, 0, message, 0, nodeConfiguration.Length);

            message[nodeConfiguration.Length] = 0;
            message[nodeConfiguration.Length + 1] = 0;

            Array.Copy(data, 0, message, nodeConfiguration.Length + 2, data.Length);

            return message;
        }

        private static uint BuildIdentifier(byte prio, uint pgn, byte src)
        {
            var identifier = new byte[] {prio, 0, 0, 0};
            var pgnData = BitConverter.GetBytes(pgn);

            // Only the low 16 bits of the PGN are kept: PGN 0x1234 puts 0x12 in byte 1 and 0x34 in
            // byte 2.
            identifier[1] = pgnData[1];
            identifier[2] = pgnData[0];
            identifier[3] = src;

            return BitConverter.ToUInt32(identifier, 0);
        }

        public ICANMessage CreateMessage(byte[] message)
        {
            // Six bytes is the smallest frame with a full header; J1939CANControllerBase drops
            // shorter frames before calling this.
            if (message == null || message.Length < 6)
            {
                throw new ArgumentException("CAN frame is shorter than its header.", nameof(message));
            }

            var priority = message[0];

            // Bytes 4 and 5 are skipped; the data starts at byte 6.
            var pgn = (uint)(message[1] << 8) + message[2];
            var source = message[3];
            // Data is always 8 bytes, so the message parsers can index bytes 0-7: a shorter
            // payload is zero-padded and bytes beyond 8 are dropped.
            var data = new byte[8];

            Array.Copy(message, 6, data, 0, Math.Min(message.Length - 6, data.Length));

            // The checks run in this order and the first match wins, so if two configured PGNs
            // were equal the earlier type would be chosen.
            if (pgn == (uint)_configuration.DateTimeMessagePGN)
            {
                return new DateTimeCANMessage(priority, pgn, source, data, (byte)_configuration.StarFireMessageSourceAddress, (byte)_configuration.GreenStarMessageSourceAddress);
            }

            if (pgn == (uint) _configuration.GpsInformationMessagePgn)
            {
                return new GpsInformationCanMessage(priority, pgn, source, data);
            }

            // On the controller PGN only frames with both marker bytes become RalsaRo messages;
            // the rest fall through to the later checks.
            if (pgn == (uint)_configuration.ControllerMessagePGN && data[0] == RalsaRoCANMessage.CommandByte && data[1] == RalsaRoCANMessage.TypeByte)
            {
                return new RalsaRoCANMessage(priority, pgn, source, data);
            }

            if (pgn == (uint)_configuration.MeterRateMessagePgn)
            {
                return new MeterRateCanMessage(priority, pgn, source, data);
            }

            if (pgn == (uint) _configuration.AddressClaimResponsePGN)
            {
                return new AddressClaimResponseCANMessage(priority, pgn, source, data);
            }

            if (pgn == (uint) _configuration.AddressClaimRequestPGN)
            {
                return new AddressClaimRequestCANMessage(
                    priority,
                    pgn,
                    source,
                    data,
                    (byte[])_configuration.AddressClaimRequestData);
            }

            if (pgn == (uint) _configuration.DM13RequestPGN)
            {
                return new DM13RequestCANMessage(priority, pgn, source, data);
            }
       
            // Matches only the TLA request PGN plus this node's own source address: a base of
            // 0x1200 with source 0x34 matches 0x1234.
            if (pgn == (uint)_configuration.TLARequestPGN + _sourceAddress)
            {
                return new TLARequestCANMessage(priority, pgn, source, data, (byte[])_configuration.TLARequestData);
            }
            
            return new GenericCANMessage(priority, pgn, source, data);
        }
    }
}
