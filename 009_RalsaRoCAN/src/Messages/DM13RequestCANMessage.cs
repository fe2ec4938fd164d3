/*
 * Decodes a DM13 request's two network broadcast fields and its hold signal state from fixed bit
 * positions in Data; nothing is written back on update.
 */
using RalsaRo.CAN.Messages.Constants;

namespace RalsaRo.CAN.Messages
{
    public class DM13RequestCANMessage : CANMessageBase
    {
        public DM13RequestCANMessage(byte priority, uint pgn, byte source, byte[] data)
            : base(priority, pgn, source, data)
        {
        }

        public StartStopBroadcast J1939Net1 { get; private set; }
        public StartStopBroadcast J1939Net2 { get; private set; }
        public HoldSignalState SignalState { get; private set; }

        protected override void OnParse()
        {
            // Net1 is bits 0-1 of byte 0, Net2 bits 6-7 of byte 1, and the signal state the high
            // nibble of byte 3; byte 1 = 0x40 gives Net2 value 1, and byte 3 = 0x1F gives signal
            // state 1.
            J1939Net1 = (StartStopBroadcast) (Data[0]        & 0x03);
            J1939Net2 = (StartStopBroadcast) ((Data[1] >> 6) & 0x03);
            SignalState = (HoldSignalState)((Data[3] >> 4) & 0x0F);
        }

        protected override void OnUpdate()
        {
        }

        public override string ToString()
        {
            return $"{base.ToString()} [DM13 | Network 1: {this.J1939Net1} | Network 2: {this.J1939Net2} | Signal state: {this.SignalState}]";
        }
    }
}
