/*
 * Decodes a two-bit material information field from bits 0-1 of data[0]. GetData returns five zero
 * bytes rather than re-encoding the field.
 */
using System;
using RalsaRo.CAN.Messages.Constants;
using CALREFEN;

namespace RalsaRo.CAN.Messages {
    internal class MessageType43 : IRalsaRoMessage {
        public MessageType43(byte[] data) {
            MaterialInformation = (materialinformation) Convert.ToInt32(data[0] & 0b00000011);
        }

        public materialinformation MaterialInformation { get; }

        public RalsaRoMessageType Type => RalsaRoMessageType.Type43;

        public byte[] GetData() {
            return new byte[5];
        }

        public override string ToString() {
            return string.Format("Material information: {0}", this.MaterialInformation);
        }
    }
}
