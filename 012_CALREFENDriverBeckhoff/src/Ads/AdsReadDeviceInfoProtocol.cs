/*
 * Builds a ReadDeviceInfo request with no command payload, and turns the response frame into an
 * error code, a major and minor version, a build number and a device name. The constructor fixes
 * CommandId. GetRequestAdsData returns an empty array. ExtractAdditionalDataFromResponseFrame
 * fills the Response* properties from fixed positions in the whole frame.
 */
using System;
using System.Text;

namespace CALREFEN.Driver.Beckhoff.Ads
{
    /// <summary>
    /// ADS-read-device-info-protocol
    /// </summary>
    public class AdsReadDeviceInfoProtocol : AdsProtocolBase
    {
        #region Constructors and Destructors

        /// <inheritdoc />
        public AdsReadDeviceInfoProtocol()
        {
            CommandId = AdsCommandId.ReadDeviceInfo;
        }

        #endregion

        #region Constants

        /// <summary>
        /// Offsets count from the first byte of the full response frame, not from the command data,
        /// so the 4-byte result code occupies bytes 38 to 41.
        /// </summary>
        private const int OffsetAdsReadDeviceInfoResponseResultCode = 38;
        private const int OffsetAdsReadDeviceInfoResponseMajorVersion = 42;
        private const int OffsetAdsReadDeviceInfoResponseMinorVersion = 43;
        private const int OffsetAdsReadDeviceInfoResponseVersionBuild = 44;
        /// <summary>
        /// The device name is a fixed 16-byte field starting here, so it ends at byte 61.
        /// </summary>
        private const int OffsetAdsReadDeviceInfoResponseDeviceName = 46;

        #endregion

        #region Properties

        /// <summary>
        /// Result from the response
        /// </summary>
        public uint ResponseErrorCode { get; protected set; }

        /// <summary>
        /// Major software version from the response
        /// </summary>
        public byte ResponseMajorVersion { get; protected set; }

        /// <summary>
        /// Minor software version from the response
        /// </summary>
        public byte ResponseMinorVersion { get; protected set; }

        /// <summary>
        /// Software version build from the response
        /// </summary>
        public ushort ResponseVersionBuild { get; protected set; }

        /// <summary>
        /// Name of the device from the response
        /// </summary>
        public string ResponseDeviceName { get; protected set; }

        #endregion

        #region IAdsProtocolBase implementation

        /// <inheritdoc />
        protected override byte[] GetRequestAdsData()
        {
            // ReadDeviceInfo carries no request parameters, so the command payload is empty.
            return new byte[0];
        }

        /// <inheritdoc />
        protected override void ExtractAdditionalDataFromResponseFrame(byte[] responseFrame)
        {
            // 62 is the device-name offset 46 plus its 16 bytes, so a frame of this length holds
            // every field read below.
            if (responseFrame == null || responseFrame.Length < 62)
            {
                throw new ArgumentException("ADS-Frame too short");
            }

            // Multi-byte fields are read with BitConverter, which uses the host byte order.
            ResponseErrorCode = BitConverter.ToUInt32(responseFrame, OffsetAdsReadDeviceInfoResponseResultCode);
            ResponseMajorVersion = responseFrame[OffsetAdsReadDeviceInfoResponseMajorVersion];
            ResponseMinorVersion = responseFrame[OffsetAdsReadDeviceInfoResponseMinorVersion];
            ResponseVersionBuild = BitConverter.ToUInt16(responseFrame, OffsetAdsReadDeviceInfoResponseVersionBuild);
            // Decodes exactly 16 bytes as ASCII and strips only trailing NUL padding, so a
            // 5-character name followed by 11 zero bytes becomes the 5-character string.
            ResponseDeviceName = Encoding.ASCII.GetString(responseFrame, OffsetAdsReadDeviceInfoResponseDeviceName, 16).TrimEnd('\0');
        }

        #endregion
    }
}
