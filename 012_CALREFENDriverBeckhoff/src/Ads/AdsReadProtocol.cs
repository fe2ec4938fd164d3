/*
 * Builds an ADS Read request from an index group, an index offset and a byte count, then copies
 * the returned data out of the response frame. GetRequestAdsData writes the three properties into
 * a 12-byte payload as 4-byte values in host byte order. ExtractAdditionalDataFromResponseFrame
 * reads the result code, then the length field, then that many data bytes. ResponseLength is
 * derived from ResponseData rather than stored, so it reflects what was actually copied.
 */
using System;

namespace CALREFEN.Driver.Beckhoff.Ads
{
    /// <summary>
    /// ADS-read-protocol
    /// </summary>
    public class AdsReadProtocol : AdsProtocolBase
    {
        #region Constructors and Destructors

        /// <inheritdoc />
        public AdsReadProtocol()
        {
            CommandId = AdsCommandId.Read;
        }

        #endregion

        #region Constants

        /// <summary>
        /// Request offsets are relative to the 12-byte payload, while response offsets are absolute
        /// positions in the whole frame.
        /// </summary>
        private const int OffsetAdsReadRequestIndexGroup = 0x00;
        private const int OffsetAdsReadRequestIndexOffset = 0x04;
        private const int OffsetAdsReadRequestLength = 0x08;
        private const int OffsetAdsReadResponseResultCode = 38;
        private const int OffsetAdsReadResponseLength = 42;
        private const int OffsetAdsReadResponseData = 46;

        #endregion

        #region Properties

        /// <summary>
        /// Index group to read from
        /// </summary>
        public AdsIdxGroup RequestIndexGroup { get; set; }

        /// <summary>
        /// Index offset to read from
        /// </summary>
        public uint RequestIndexOffset { get; set; }

        /// <summary>
        /// Number of bytes to read
        /// </summary>
        public uint RequestLength { get; set; }

        /// <summary>
        /// Result from the response
        /// </summary>
        public uint ResponseErrorCode { get; protected set; }

        /// <summary>
        /// Number of bytes read from the response
        /// </summary>
        public uint ResponseLength => ResponseData?.Length > 0 ? (uint)ResponseData.Length : 0;

        /// <summary>
        /// Response data from the read
        /// </summary>
        public byte[] ResponseData { get; protected set; }

        #endregion

        #region IProtocol implementation

        /// <inheritdoc />
        protected override byte[] GetRequestAdsData()
        {
            // Holds three 4-byte fields: the group at 0, the offset at 4 and the length at 8.
            var requestData = new byte[12];

            var indexGroupData = BitConverter.GetBytes((uint)RequestIndexGroup);
            Array.Copy(indexGroupData, 0, requestData, OffsetAdsReadRequestIndexGroup, indexGroupData.Length);
            var indexOffsetData = BitConverter.GetBytes(RequestIndexOffset);
            Array.Copy(indexOffsetData, 0, requestData, OffsetAdsReadRequestIndexOffset, indexOffsetData.Length);
            var lengthData = BitConverter.GetBytes(RequestLength);
            Array.Copy(lengthData, 0, requestData, OffsetAdsReadRequestLength, lengthData.Length);

            return requestData;
        }

        /// <inheritdoc />
        protected override void ExtractAdditionalDataFromResponseFrame(byte[] responseFrame)
        {
            // Only 42 bytes are required here, enough for the result code at bytes 38 to 41, so a
            // frame carrying just the result code still parses; the length and data are checked
            // separately below.
            if (responseFrame == null || responseFrame.Length < OffsetAdsReadResponseLength)
            {
                throw new ArgumentException("ADS-Frame too short");
            }

            ResponseErrorCode = BitConverter.ToUInt32(responseFrame, OffsetAdsReadResponseResultCode);

            // A frame shorter than 46 bytes has no complete length field, so it is treated as
            // carrying no data instead of failing.
            var length = responseFrame.Length < OffsetAdsReadResponseData ? 0 : BitConverter.ToUInt32(responseFrame, OffsetAdsReadResponseLength);
            // Reset before any return or throw, so data from an earlier response never survives
            // this call; ResponseErrorCode has already been updated even if the check below
            // throws.
            ResponseData = new byte[0];
            if (length == 0)
            {
                return;
            }

            // The sum is computed as long (int plus uint), so a huge length field cannot wrap
            // around. Example: a 50-byte frame with length 4 copies bytes 46 to 49, while length 5
            // would need 51 bytes and throws.
            if (responseFrame.Length < OffsetAdsReadResponseData + length)
            {
                throw new ArgumentException("ADS-Frame too short (response data)");
            }
            ResponseData = new byte[length];
            Array.Copy(responseFrame, OffsetAdsReadResponseData, ResponseData, 0, length);
        }

        #endregion
    }
}
