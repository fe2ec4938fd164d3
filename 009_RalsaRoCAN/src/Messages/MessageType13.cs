/*
 * Pairs incoming reference-procedure requests with an outgoing reference status report. The
 * byte-array constructor picks five request flags out of the first two bytes. The other
 * constructor collects status values that GetData packs into five bytes. In data[0] the requests
 * sit on bits 0, 2, 4 and 7, while the reported flags use bits 1 and 3 and the status starts at
 * bit 5, so the two directions alternate within the byte. Properties belonging to one constructor
 * stay at their defaults when the other constructor is used.
 */
using System;
using RalsaRo.CAN.Messages.Constants;

namespace RalsaRo.CAN.Messages {
    internal class MessageType13 : IRalsaRoMessage {
        public MessageType13(
            byte[] data
        ) {
            ExternalReferenceRequest = Convert.ToBoolean(data[0] & 0b00000001);
            WhiteReferenceRequest = Convert.ToBoolean((data[0] >> 2) & 0b00000001);
            BlackReferenceRequest = Convert.ToBoolean((data[0] >> 4) & 0b00000001);
            CancelExternalReferenceProcedure = Convert.ToBoolean((data[0] >> 7) & 0b00000001);

            // Only bit 4 of data[1] is read; the rest of that byte and all later bytes are
            // ignored.
            MoistureSensorReset = Convert.ToBoolean((data[1] >> 4) & 0b00000001);
        }

        public MessageType13(
            bool prepareExternalWhiteReference,
            bool whiteDonePrepareBlack,
            referencestatus externalReferenceStatus,
            internalreferencemode internalReferenceMode,
            referencestatus internalReferenceStatus,
            uint hoursSinceLastExternalReference,
            uint freeDiskSpaceRatio
        ) {
            PrepareExternalWhiteReference = prepareExternalWhiteReference;
            WhiteDonePrepareBlack = whiteDonePrepareBlack;
            ExternalReferenceStatus = externalReferenceStatus;
            InternalReferenceMode = internalReferenceMode;
            InternalReferenceStatus = internalReferenceStatus;
            HoursSinceLastExternalReference = hoursSinceLastExternalReference;
            FreeDiskSpaceRatio = freeDiskSpaceRatio;
        }

        public bool ExternalReferenceRequest { get; }

        public bool PrepareExternalWhiteReference { get; }
        public bool WhiteReferenceRequest { get; }
        public bool WhiteDonePrepareBlack { get; }

        public bool BlackReferenceRequest { get; }

        public referencestatus ExternalReferenceStatus { get; }

        public bool CancelExternalReferenceProcedure { get; }

        public internalreferencemode InternalReferenceMode { get; }
        public referencestatus InternalReferenceStatus { get; }

        public bool MoistureSensorReset { get; }
        public uint HoursSinceLastExternalReference { get; }
        public uint FreeDiskSpaceRatio { get; }
        public RalsaRoMessageType Type => RalsaRoMessageType.Type13;

        public byte[] GetData() {
            byte[] data = new byte[5];

            data[0] |= (byte) (Convert.ToInt32(PrepareExternalWhiteReference) << 1);
            data[0] |= (byte) (Convert.ToInt32(WhiteDonePrepareBlack) << 3);
            data[0] |= (byte) ((int) ExternalReferenceStatus << 5);

            // Plain assignment works the same as OR here because the array is freshly zeroed. The
            // mode fills the low bits and the status is shifted to start at bit 2.
            data[1] = (byte) InternalReferenceMode;
            data[1] |= (byte) ((int)InternalReferenceStatus << 2);

            // The hour count is split little-endian over data[2] and data[3], so 300 h gives 0x2C
            // then 0x01. Counts above 65535 lose their upper bits.
            data[2] = (byte) (HoursSinceLastExternalReference & 0xFF);
            data[3] = (byte) (HoursSinceLastExternalReference >> 8);
            // Only the low byte of the ratio is kept, so a ratio of 256 would send 0.
            data[4] = (byte) FreeDiskSpaceRatio;
            return data;
        }

        public override string ToString() {
            return string.Format(
                "External reference request: {0} | Prepare external white: {1} | White reference request: {2} | Prepare external black: {3} | Black reference request: {4} | Cancel external reference: {5} | Reset sensor: {6} | External reference state: {7} | Internal reference state: {8} | Internal reference mode: {9} | External Reference age (h): {10} | Free diskspace ratio: {11}", 
                ExternalReferenceRequest, 
                PrepareExternalWhiteReference, 
                WhiteReferenceRequest, 
                WhiteDonePrepareBlack, 
                BlackReferenceRequest, 
                CancelExternalReferenceProcedure, 
                MoistureSensorReset, 
                ExternalReferenceStatus,
                InternalReferenceStatus, 
                InternalReferenceMode,
                HoursSinceLastExternalReference,
                FreeDiskSpaceRatio);
        }
    }
}
