/*
 * Message that keeps its data bytes without decoding them; MessageFactory returns it for unmatched
 * PGNs and uses it for the outgoing GreenStar date/time request.
 */
namespace RalsaRo.CAN.Messages
{
    public class GenericCANMessage : CANMessageBase
    {
        public GenericCANMessage(byte priority, uint pgn, byte source, byte[] data)
            : base(priority, pgn, source, data)
        {
        }

        protected override void OnParse()
        {
        }

        protected override void OnUpdate()
        {
        }
    }
}
