/*
 * Response frame with no fields of its own: parsing and updating do nothing, and ToString appends
 * a fixed label to the base text.
 */
namespace RalsaRo.CAN.Messages
{
    public class TLAResponseCANMessage : CANMessageBase
    {
        // Constructor
        public TLAResponseCANMessage(byte priority, uint pgn, byte source, byte[] data)
            : base(priority, pgn, source, data)
        {
        }

        // Methods
        protected override void OnParse()
        {
        }

        protected override void OnUpdate() {}

        public override string ToString()
        {
            return string.Format("{0} [TLA response]", base.ToString());
        }
    }
}
