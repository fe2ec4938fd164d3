/*
 * Builds an ADS WriteControl request that asks the device to change its ADS state and device
 * state, optionally with extra data bytes, and reads back only the result code. GetRequestAdsData
 * writes an 8-byte header followed by RequestData. RequestLength is derived from RequestData, so
 * the length field always matches the bytes appended.
 */
using System;

namespace CALREFEN.Driver.Beckhoff.Ads
{
    /// <summary>
    /// ADS-write-control-protocol
    /// </summary>
    public class AdsWriteControlProtocol : AdsProtocolBase
    {
        #region Constructors and Destructors

        /// <inheritdoc />
        public AdsWriteControlProtocol()
        {
            CommandId = AdsCommandId.WriteControl;
            // Starting with an empty array keeps RequestLength at 0 and lets a request be sent
            // without setting any data.
            RequestData = new byte[0];
        }

        #endregion

        #region Constants

        /// <summary>
        /// Request offsets are relative to the payload: a 2-byte ADS state, a 2-byte device state,
        /// a 4-byte length, then the data from byte 8.
        /// </summary>
        private const int OffsetAdsWriteControlRequestAdsState = 0;
        private const int OffsetAdsWriteControlRequestDeviceState = 2;
        private const int OffsetAdsWriteControlRequestLength = 4;
        private const int OffsetAdsWriteControlRequestData = 8;
        private const int OffsetAdsWriteResponseResultCode = 38;

        #endregion

        #region Properties

        /// <summary>
        /// ADS-State for the request
        /// </summary>
        public AdsStateEnum RequestAdsState { get; set; }

        /// <summary>
        /// Device-State for the request
        /// </summary>
        public ushort RequestDeviceState { get; set; }

        /// <summary>
        /// Number of bytes to write
        /// </summary>
        public uint RequestLength => RequestData?.Length > 0 ? (uint)RequestData.Length : 0;

        /// <summary>
        /// Request data for the write-control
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
            // A null RequestData is replaced, and the replacement stays on the property, so later
            // reads see an empty array rather than null.
            if (RequestData == null)
            {
                RequestData = new byte[0];
            }

            // Example: 3 data bytes give an 11-byte payload with length field 3 and the data at
            // bytes 8 to 10.
            var requestData = new byte[OffsetAdsWriteControlRequestData + RequestData.Length];
            // The enum is narrowed to its ushort value so that exactly 2 bytes are written.
            var adsStateData = BitConverter.GetBytes((ushort)RequestAdsState);
            Array.Copy(adsStateData, 0, requestData, OffsetAdsWriteControlRequestAdsState, adsStateData.Length);
            var deviceStateData = BitConverter.GetBytes(RequestDeviceState);
            Array.Copy(deviceStateData, 0, requestData, OffsetAdsWriteControlRequestDeviceState, deviceStateData.Length);
            var lengthData = BitConverter.GetBytes(RequestLength);
            Array.Copy(lengthData, 0, requestData, OffsetAdsWriteControlRequestLength, lengthData.Length);
            Array.Copy(RequestData, 0, requestData, OffsetAdsWriteControlRequestData, RequestData.Length);

            return requestData;
        }

        /// <inheritdoc />
        protected override void ExtractAdditionalDataFromResponseFrame(byte[] responseFrame)
        {
            // 42 bytes cover the result code at bytes 38 to 41, the only field this response
            // yields.
            if (responseFrame == null || responseFrame.Length < 42)
            {
                throw new ArgumentException("ADS-Frame too short");
            }
            ResponseErrorCode = BitConverter.ToUInt32(responseFrame, OffsetAdsWriteResponseResultCode);
        }

        #endregion
    }
}
