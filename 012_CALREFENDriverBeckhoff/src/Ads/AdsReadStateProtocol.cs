/*
 * Sends an ADS ReadState request, which has no payload, and turns the response into a result code,
 * an ADS state and a device state. ExtractAdditionalDataFromResponseFrame reads all three from
 * fixed frame offsets after a single length check.
 */
using System;

namespace CALREFEN.Driver.Beckhoff.Ads
{
    /// <summary>
    /// ADS-read-state-protocol
    /// </summary>
    public class AdsReadStateProtocol : AdsProtocolBase
    {
        #region Constructor and destructors

        /// <inheritdoc />
        public AdsReadStateProtocol()
        {
            CommandId = AdsCommandId.ReadState;
        }

        #endregion

        #region Constants

        /// <summary>
        /// The result code uses bytes 38 to 41, the ADS state bytes 42 to 43 and the device state
        /// bytes 44 to 45.
        /// </summary>
        private const int OffsetAdsReadStateResponseResultCode = 38;
        private const int OffsetAdsReadStateResponseAdsState = 42;
        private const int OffsetAdsReadStateResponseDeviceState = 44;

        #endregion

        #region Properties

        /// <summary>
        /// Result from the response
        /// </summary>
        public uint ResponseErrorCode { get; protected set; }

        /// <summary>
        /// ADS-State from the response
        /// </summary>
        public AdsStateEnum ResponseAdsState { get; protected set; }

        /// <summary>
        /// Device-State from the response
        /// </summary>
        public ushort ResponseDeviceState { get; protected set; }

        #endregion

        #region IAdsProtocolBase implementation

        /// <inheritdoc />
        protected override byte[] GetRequestAdsData()
        {
            // ReadState sends no request parameters.
            return new byte[0];
        }

        /// <inheritdoc />
        protected override void ExtractAdditionalDataFromResponseFrame(byte[] responseFrame)
        {
            // 46 is the device-state offset 44 plus its 2 bytes, which is the last byte read
            // below.
            if (responseFrame == null || responseFrame.Length < 46)
            {
                throw new ArgumentException("ADS-Frame too short");
            }

            ResponseErrorCode = BitConverter.ToUInt32(responseFrame, OffsetAdsReadStateResponseResultCode);
            // The cast does not validate, so a value outside AdsStateEnum, such as 20, is kept as
            // its raw number.
            ResponseAdsState = (AdsStateEnum)BitConverter.ToUInt16(responseFrame, OffsetAdsReadStateResponseAdsState);
            ResponseDeviceState = BitConverter.ToUInt16(responseFrame, OffsetAdsReadStateResponseDeviceState);
        }

        #endregion
    }
}
