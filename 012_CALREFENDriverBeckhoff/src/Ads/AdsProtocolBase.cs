using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace CALREFEN.Driver.Beckhoff.Ads
{
    /// <summary>
    /// Base class for Ads-protocols.
    /// </summary>
    public abstract class AdsProtocolBase
    {
        #region Properties
        /// <summary>
        /// The maximum size of an Ads-frame.
        /// </summary>
        public static int MaxAdsFrameLength = 1062;

        #endregion

        #region Constants

        /// <summary>
        /// Offset of Ams-TCP-Header length.
        /// </summary>
        protected const int OffsetAmsTcpHeaderLength = 2;

        /// <summary>
        /// Offset of AmsTargetNetId.
        /// </summary>
        protected const int OffsetAmsTargetNetId = 6;

        /// <summary>
        /// Offset of AmsTargetPort.
        /// </summary>
        protected const int OffsetAmsTargetPort = 12;

        /// <summary>
        /// Offset of AmsSourceNetId.
        /// </summary>
        protected const int OffsetAmsSourceNetId = 14;

        /// <summary>
        /// Offset of AmsSourcePort.
        /// </summary>
        protected const int OffsetAmsSourcePort = 20;

        /// <summary>
        /// Offset of CmdId.
        /// </summary>
        protected const int OffsetCmdId = 22;

        /// <summary>
        /// Offset of StateFlags.
        /// </summary>
        protected const int OffsetStateFlags = 24;

        /// <summary>
        /// Offset of CbData.
        /// </summary>
        protected const int OffsetCbData = 26;

        /// <summary>
        /// Offset of ErrorCode.
        /// </summary>
        protected const int OffsetErrorCode = 30;

        /// <summary>
        /// Offset of InvokeId.
        /// </summary>
        protected const int OffsetInvokeId = 34;

        /// <summary>
        /// Offset of Ads-data.
        /// </summary>
        protected const int OffsetAdsData = 38;

        /// <summary>
        /// Ads-Header length.
        /// </summary>
        protected const int HeaderLength = 38;

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes the AdsProtocol.
        /// </summary>
        protected AdsProtocolBase()
        {
            // Every frame starts as an ADS command with error 0 and invoke id 1; the id is the
            // same for all requests, so replies are matched only by order.
            StateFlags = StateFlagsEnum.AdsCommand;
            ErrorCode = 0;
            InvokeId = 1;
        }

        /// <summary>
        /// Gets an Ams/Ads-Frame based on the current protocol settings
        /// </summary>
        /// <returns>The Ams/Ads-Frame</returns>
        public byte[] GetFrame()
        {
            var requestAdsData = GetRequestAdsData();
            if (requestAdsData == null)
                throw new InvalidDataException("Can not create request frame.");

            var result = new byte[HeaderLength + requestAdsData.Length];

            // Fill AmsTcpHeader
            result[0] = 0;
            result[1] = 0;
            // The AMS/TCP length counts everything after the 6-byte TCP header, which is the whole
            // frame minus 6.
            var length = BitConverter.GetBytes((uint)(result.Length - OffsetAmsTargetNetId));
            Array.Copy(length, 0, result, OffsetAmsTcpHeaderLength, length.Length);

            // Fill Ams-Header
            var amsTargetNetId = NetIdToByteArray(AmsTargetNetId);
            Array.Copy(amsTargetNetId, 0, result, OffsetAmsTargetNetId, amsTargetNetId.Length);
            // BitConverter follows host byte order, so this layout is little-endian only on
            // little-endian machines.
            var amsTargetPort = BitConverter.GetBytes((ushort)AmsTargetPort);
            Array.Copy(amsTargetPort, 0, result, OffsetAmsTargetPort, amsTargetPort.Length);
            var amsSourceNetId = NetIdToByteArray(AmsSourceNetId);
            Array.Copy(amsSourceNetId, 0, result, OffsetAmsSourceNetId, amsSourceNetId.Length);
            var amsSourcePort = BitConverter.GetBytes((ushort)AmsSourcePort);
            Array.Copy(amsSourcePort, 0, result, OffsetAmsSourcePort, amsSourcePort.Length);

            // Fill Ads-header
            var cmdIdBytes = BitConverter.GetBytes((ushort)CommandId);
            Array.Copy(cmdIdBytes, 0, result, OffsetCmdId, cmdIdBytes.Length);
            var stateFlagBytes = BitConverter.GetBytes((ushort)StateFlags);
            Array.Copy(stateFlagBytes, 0, result, OffsetStateFlags, stateFlagBytes.Length);
            var cbDataBytes = BitConverter.GetBytes((uint)(requestAdsData.Length));
            Array.Copy(cbDataBytes, 0, result, OffsetCbData, 4);
            var errorCodeBytes = BitConverter.GetBytes(ErrorCode);
            Array.Copy(errorCodeBytes, 0, result, OffsetErrorCode, errorCodeBytes.Length);
            var invokeIdBytes = BitConverter.GetBytes(InvokeId);
            Array.Copy(invokeIdBytes, 0, result, OffsetInvokeId, invokeIdBytes.Length);

            Array.Copy(requestAdsData, 0, result, OffsetAdsData, requestAdsData.Length);
            return result;
        }

        /// <summary>
        /// Extracts an Ads-protocol from an Ams/Ads-Frame
        /// </summary>
        /// <param name="frame">The Ams/Ads Frame</param>
        /// <param name="size">The size of the Frame. This allows to use a frame buffer with a bigger size than the actual frame size.</param>
        /// <returns>The extracted Ads-protocol</returns>
        public static AdsProtocolBase CreateFromFrame(byte[] frame, int size)
        {
            // Copies only the received bytes so that stale bytes left in a larger buffer are not
            // parsed.
            var responseFrame = new byte[size];
            Array.Copy(frame, 0, responseFrame, 0, size);
            return CreateFromFrame(responseFrame);
        }

        /// <summary>
        /// Extracts an Ads-protocol from an Ams/Ads-Frame
        /// </summary>
        /// <param name="frame">The Ams/Ads Frame</param>
        /// <returns>The extracted Ads-protocol</returns>
        public static AdsProtocolBase CreateFromFrame(byte[] frame)
        {
            // Anything shorter than the 38-byte header cannot be parsed; anything over 1062 bytes
            // is refused.
            if (frame == null || frame.Length < HeaderLength)
                throw new ArgumentException("ADS-Frame too short");
            if (frame.Length > MaxAdsFrameLength)
                throw new ArgumentException("ADS-Frame too long");

            AdsProtocolBase result;

            var cmdId = (AdsCommandId)BitConverter.ToUInt16(frame, OffsetCmdId);
            var stateFlags = (StateFlagsEnum)BitConverter.ToUInt16(frame, OffsetStateFlags);

            switch (cmdId)
            {
                case AdsCommandId.ReadDeviceInfo:
                    result = new AdsReadDeviceInfoProtocol();
                    break;
                case AdsCommandId.Read:
                    result = new AdsReadProtocol();
                    break;
                case AdsCommandId.Write:
                    result = new AdsWriteProtocol();
                    break;
                case AdsCommandId.ReadState:
                    result = new AdsReadStateProtocol();
                    break;
                case AdsCommandId.WriteControl:
                    result = new AdsWriteControlProtocol();
                    break;
                default:
                    throw new NotSupportedException("Command ID '" + cmdId + "' not supported");
            }

            result.AmsTargetNetId = ByteArrayToNetId(frame, OffsetAmsTargetNetId);
            result.AmsTargetPort = (AmsPort)BitConverter.ToUInt16(frame, OffsetAmsTargetPort);
            result.AmsSourceNetId = ByteArrayToNetId(frame, OffsetAmsSourceNetId);
            result.AmsSourcePort = (AmsPort)BitConverter.ToUInt16(frame, OffsetAmsSourcePort);
            result.CommandId = cmdId;
            result.StateFlags = stateFlags;
            result.CbData = BitConverter.ToUInt32(frame, OffsetCbData);
            result.ErrorCode = BitConverter.ToUInt32(frame, OffsetErrorCode);
            result.InvokeId = BitConverter.ToUInt32(frame, OffsetInvokeId);
            // Length checks for the command-specific payload are left to each subclass.
            result.ExtractAdditionalDataFromResponseFrame(frame);
            return result;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Abstract member to get the Ads-data.
        /// </summary>
        /// <returns>Ads-data.</returns>
        abstract protected byte[] GetRequestAdsData();

        /// <summary>
        /// Abstract memebr to extrakt additional data from the response frame.
        /// </summary>
        /// <param name="responseFrame">The response frame.</param>
        abstract protected void ExtractAdditionalDataFromResponseFrame(byte[] responseFrame);

        #endregion

        #region Properties
        /// <summary>
        /// AmsTargetNetId.
        /// </summary>
        public string AmsTargetNetId { get; set; }

        /// <summary>
        /// AmsTargetPort.
        /// </summary>
        public AmsPort AmsTargetPort { get; set; }

        /// <summary>
        /// AmsSourceNetId.
        /// </summary>
        public string AmsSourceNetId { get; set; }

        /// <summary>
        /// AmsSourcePort
        /// </summary>
        public AmsPort AmsSourcePort { get; set; }

        /// <summary>
        /// Ads command id.
        /// </summary>
        public AdsCommandId CommandId { get; protected set; }

        /// <summary>
        /// State flags.
        /// </summary>
        public StateFlagsEnum StateFlags { get; set; }

        /// <summary>
        /// Command data size.
        /// </summary>
        public uint CbData { get; protected set; }


        /// <summary>
        /// Error code.
        /// </summary>
        public uint ErrorCode { get; set; }

        /// <summary>
        /// InvokeId.
        /// </summary>
        public uint InvokeId { get; set; }
        #endregion

        #region Private Methods

        /// <summary>
        /// Exactly six dotted parts, each 0-255; anything else throws.
        /// </summary>
        private static byte[] NetIdToByteArray(string netId)
        {
            var netIdPart = netId.Split('.');
            if (netIdPart.Length != 6)
                throw new ArgumentException("Wrong NetId format '" + netId + "'");
            var result = new byte[netIdPart.Length];
            for (var i = 0; i < netIdPart.Length; i++)
                result[i] = Convert.ToByte(Convert.ToInt32(netIdPart[i]));
            return result;
        }
        private static string ByteArrayToNetId(byte[] byteArray, int offset)
        {
            if (byteArray.Length < offset + 6)
                throw new ArgumentException("Wrong length of byteArray");
            var result = new StringBuilder();
            for (var i = offset; i < offset + 6; i++)
            {
                if (i > offset)
                    result.Append(".");
                result.Append(byteArray[i].ToString(CultureInfo.InvariantCulture));
            }

            return result.ToString();
        }
        #endregion
    }
}
