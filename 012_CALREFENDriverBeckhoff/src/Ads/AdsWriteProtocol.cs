/*
 * Builds an ADS Write request that sends RequestData to an index group and index offset, and reads
 * only the result code from the response. GetRequestAdsData writes three 4-byte fields in host
 * byte order (group, offset and length), followed by the data. RequestLength is computed from
 * RequestData, so the length field cannot disagree with the bytes that follow.
 */
using System;

namespace CALREFEN.Driver.Beckhoff.Ads
{
    /// <summary>
    /// ADS-write-protocol
    /// </summary>
    public class AdsWriteProtocol : AdsProtocolBase
    {
        #region Constructors and Destructors

        /// <inheritdoc />
        public AdsWriteProtocol()
        {
            CommandId = AdsCommandId.Write;
            // With an empty default, a request without data sends a 12-byte payload with length 0.
            RequestData = new byte[0];
        }

        #endregion

        #region Constants

        /// <summary>
        /// Offsets below 12 are relative to the request payload, while the result code offset is
        /// absolute in the response frame.
        /// </summary>
        private const int OffsetAdsWriteRequestIndexGroup = 0x00;
        private const int OffsetAdsWriteRequestIndexOffset = 0x04;
        private const int OffsetAdsWriteRequestLength = 0x08;
        private const int OffsetAdsWriteRequestData = 12;
        private const int OffsetAdsWriteResponseResultCode = 38;

        #endregion

        #region Properties

        /// <summary>
        /// Index group to write to
        /// </summary>
        public AdsIdxGroup RequestIndexGroup { get; set; }

        /// <summary>
        /// Index offset to write to
        /// </summary>
        public uint RequestIndexOffset { get; set; }

        /// <summary>
        /// Number of bytes to write
        /// </summary>
        public uint RequestLength => RequestData?.Length > 0 ? (uint)RequestData.Length : 0;

        /// <summary>
        /// Request data for the write-command
        /// </summary>
        public byte[] RequestData { get; set; }

        /// <summary>
        /// Result from the response
        /// </summary>
        public uint ResponseErrorCode { get; protected set; }

        #endregion

        #region IProtocol implementation

        /// <inheritdoc />
        protected override byte[] GetRequestAdsData()
        {
            // A null RequestData is replaced, and the replacement stays on the property, so
            // RequestLength and the copy below both see an empty array.
            if (RequestData == null)
            {
                RequestData = new byte[0];
            }

            // Example: writing 2 bytes to group Write at offset 5 gives 14 bytes: the group,
            // offset 5, length 2, then the 2 data bytes at 12 and 13.
            var requestData = new byte[OffsetAdsWriteRequestData + RequestData.Length];
            var indexGroupData = BitConverter.GetBytes((uint)RequestIndexGroup);
            Array.Copy(indexGroupData, 0, requestData, OffsetAdsWriteRequestIndexGroup, indexGroupData.Length);
            var indexOffsetData = BitConverter.GetBytes(RequestIndexOffset);
            Array.Copy(indexOffsetData, 0, requestData, OffsetAdsWriteRequestIndexOffset, indexOffsetData.Length);
            var lengthData = BitConverter.GetBytes(RequestLength);
            Array.Copy(lengthData, 0, requestData, OffsetAdsWriteRequestLength, lengthData.Length);
            Array.Copy(RequestData, 0, requestData, OffsetAdsWriteRequestData, RequestData.Length);

            return requestData;
        }

        /// <inheritdoc />
        protected override void ExtractAdditionalDataFromResponseFrame(byte[] responseFrame)
        {
            // Only the result code at bytes 38 to 41 is read, so 42 bytes is the minimum.
            if (responseFrame == null || responseFrame.Length < 42)
            {
                throw new ArgumentException("ADS-Frame too short");
            }

            ResponseErrorCode = BitConverter.ToUInt32(responseFrame, OffsetAdsWriteResponseResultCode);
        }

        #endregion
    }
}
