/*
 * Encodes and decodes ADS frames. A frame is a 6-byte AMS/TCP header (two zero bytes and the
 * length of the rest), then a 32-byte AMS header, then command-specific data. GetFrame lays out
 * the header from the properties and appends the bytes a subclass supplies through
 * GetRequestAdsData. CreateFromFrame reads the command ID of a received frame, creates the
 * matching subclass, fills the header properties and then lets the subclass parse the rest through
 * ExtractAdditionalDataFromResponseFrame. Multi-byte fields go through BitConverter, so they use
 * machine byte order.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace CALREFEN.Driver.Beckhoff.Ads
{
	public abstract class AdsProtocolBase
	{
		/// <summary>
		/// These are byte offsets into the whole frame, AMS/TCP header included. Each one follows
		/// from the size of the field before it, so HeaderLength is 38 = 6 + 32.
		/// </summary>
		protected const int OffsetAmsTcpHeaderLength = 2;
		protected const int OffsetAmsTargetNetId = 6;
		protected const int OffsetAmsTargetPort = 12;
		protected const int OffsetAmsSourceNetId = 14;
		protected const int OffsetAmsSourcePort = 20;
		protected const int OffsetCmdId = 22;
		protected const int OffsetStateFlags = 24;
		protected const int OffsetCbData = 26;
		protected const int OffsetErrorCode = 30;
		protected const int OffsetInvokeId = 34;
		protected const int OffsetAdsData = 38;
		protected const int HeaderLength = OffsetAdsData;

		protected abstract byte[] GetRequestAdsData();

		protected abstract void ExtractAdditionalDataFromResponseFrame(byte[] responseFrame);

		public string AmsTargetNetId { get; set; }

		public AmsPort AmsTargetPort { get; set; }

		public string AmsSourceNetId { get; set; }

		public AmsPort AmsSourcePort { get; set; }

		public AdsCommandId CommandId { get; protected set; }

		public StateFlagsEnum StateFlags { get; set; }

		public uint CbData { get; protected set; }

		public uint ErrorCode { get; set; }

		public uint InvokeId { get; set; }

		/// <summary>
		/// Every new object starts with the ADS command flag, error code 0 and invoke ID 1; nothing
		/// in this class changes InvokeId between requests.
		/// </summary>
		protected AdsProtocolBase()
		{
			StateFlags = StateFlagsEnum.AdsCommand;
			ErrorCode = 0;
			InvokeId = 1;
		}

		public byte[] GetFrame()
		{
			var requestAdsData = GetRequestAdsData();

			// A null payload stops frame creation instead of producing a header-only frame.
			if (requestAdsData == null)
			{
				throw new InvalidDataException("Can not create request frame.");
			}

			var frame = new byte[HeaderLength + requestAdsData.Length];
			frame[0] = 0;
			frame[1] = 0;

			// The length field counts everything after the AMS/TCP header. With 12 data bytes the
			// frame is 50 long, this field is 44, and CbData below is 12.
			var arrayLength = BitConverter.GetBytes((uint)frame.Length - 6);
			Array.Copy(arrayLength, 0, frame, 2, arrayLength.Length);

			// Throws unless the NetId has six dot-separated parts, each in the range 0 to 255.
			var arrAmsTargetNetId = NetIdToByteArray(AmsTargetNetId);
			Array.Copy(arrAmsTargetNetId, 0, frame, OffsetAmsTargetNetId, arrAmsTargetNetId.Length);

			var arrAmsTargetPort = BitConverter.GetBytes((ushort)AmsTargetPort);
			Array.Copy(arrAmsTargetPort, 0, frame, OffsetAmsTargetPort, arrAmsTargetPort.Length);

			var arrAmsSourceNetId = NetIdToByteArray(AmsSourceNetId);
			Array.Copy(arrAmsSourceNetId, 0, frame, OffsetAmsSourceNetId, arrAmsSourceNetId.Length);

			var arrAmsSourcePort = BitConverter.GetBytes((ushort)AmsSourcePort);
			Array.Copy(arrAmsSourcePort, 0, frame, OffsetAmsSourcePort, arrAmsSourcePort.Length);

			var arrCmdId = BitConverter.GetBytes((ushort)CommandId);
			Array.Copy(arrCmdId, 0, frame, OffsetCmdId, arrCmdId.Length);

			var arrStateFlags = BitConverter.GetBytes((ushort)StateFlags);
			Array.Copy(arrStateFlags, 0, frame, OffsetStateFlags, arrStateFlags.Length);

			var arrLength = BitConverter.GetBytes((uint)requestAdsData.Length);
			Array.Copy(arrLength, 0, frame, OffsetCbData, 4);

			var arrErrorCode = BitConverter.GetBytes(ErrorCode);
			Array.Copy(arrErrorCode, 0, frame, OffsetErrorCode, arrErrorCode.Length);

			var arrInvokeId = BitConverter.GetBytes(InvokeId);
			Array.Copy(arrInvokeId, 0, frame, OffsetInvokeId, arrInvokeId.Length);

			Array.Copy(requestAdsData, 0, frame, OffsetAdsData, requestAdsData.Length);

			return frame;
		}

		/// <summary>
		/// Largest frame accepted: 38 header bytes plus 1024 data bytes. It also sets the size of
		/// the receive buffer in AdsCommunicationService.
		/// </summary>
		public static int MaxAdsFrameLength = 38 + 1024;

		/// <summary>
		/// Copies only the first size bytes out of a reused buffer, so the length checks and the
		/// subclass see just this reply. A size larger than the buffer makes Array.Copy throw.
		/// </summary>
		public static AdsProtocolBase CreateFromFrame(byte[] frame, int size)
		{
			var adsFrame = new byte[size];
			Array.Copy(frame, 0, adsFrame, 0, size);
			return CreateFromFrame(adsFrame);
		}

		public static AdsProtocolBase CreateFromFrame(byte[] frame)
		{
			if (frame == null || frame.Length < 38)
			{
				throw new ArgumentException("ADS-Frame too short");
			}

			if (frame.Length > MaxAdsFrameLength)
			{
				throw new ArgumentException("ADS-Frame too long");
			}

			// The command ID is read first because it decides which subclass parses the data.
			var commandId = (AdsCommandId)BitConverter.ToUInt16(frame, OffsetCmdId);
			var stateFlags = (StateFlagsEnum)BitConverter.ToUInt16(frame, OffsetStateFlags);

			AdsProtocolBase adsProtocol;

			switch (commandId)
			{
				case AdsCommandId.ReadDeviceInfo:
				{
					adsProtocol = new AdsReadDeviceInfoProtocol();
				}
				break;

				case AdsCommandId.Read:
				{
					adsProtocol = new AdsReadProtocol();
				}
				break;

				case AdsCommandId.Write:
				{
					adsProtocol = new AdsWriteProtocol();
				}
				break;

				case AdsCommandId.ReadState:
				{
					adsProtocol = new AdsReadStateProtocol();
				}
				break;

				case AdsCommandId.WriteControl:
				{
					adsProtocol = new AdsWriteControlProtocol();
				}
				break;

				default:
				{
					// Commands other than these five are rejected here and not parsed.
					throw new NotSupportedException("Command ID '" + commandId + "' not supported");
				}
			}

			adsProtocol.AmsTargetNetId = ByteArrayToNetId(frame, OffsetAmsTargetNetId);
			adsProtocol.AmsTargetPort = (AmsPort)BitConverter.ToUInt16(frame, OffsetAmsTargetPort);
			adsProtocol.AmsSourceNetId = ByteArrayToNetId(frame, OffsetAmsSourceNetId);
			adsProtocol.AmsSourcePort = (AmsPort)BitConverter.ToUInt16(frame, OffsetAmsSourcePort);
			adsProtocol.CommandId = commandId;
			adsProtocol.StateFlags = stateFlags;
			adsProtocol.CbData = BitConverter.ToUInt32(frame, OffsetCbData);
			adsProtocol.ErrorCode = BitConverter.ToUInt32(frame, OffsetErrorCode);
			adsProtocol.InvokeId = BitConverter.ToUInt32(frame, OffsetInvokeId);

			// Called only after every header property has been set from the frame.
			adsProtocol.ExtractAdditionalDataFromResponseFrame(frame);

			return adsProtocol;
		}

		private static byte[] NetIdToByteArray(string netId)
		{
			var bytes = netId.Split('.');

			if (bytes.Length != 6)
			{
				throw new ArgumentException("Wrong NetId format '" + netId + "'");
			}

			var rval = new byte[6];

			for (var i = 0; i < bytes.Length; i++)
			{
				// Each part is parsed as decimal: a non-number throws FormatException, and a value
				// over 255 throws OverflowException.
				rval[i] = Convert.ToByte(Convert.ToInt32(bytes[i]));
			}

			return rval;
		}

		/// <summary>
		/// Reverse of NetIdToByteArray: it turns six bytes starting at offset into dotted decimal,
		/// so bytes 0,0,0,0,1,1 give "0.0.0.0.1.1".
		/// </summary>
		private static string ByteArrayToNetId(byte[] byteArray, int offset)
		{
			if (byteArray.Length < offset + 6)
			{
				throw new ArgumentException("Wrong length of byteArray");
			}

			var sb = new StringBuilder();

			for (var i = offset; i < (offset + 6); i++)
			{
				if (i > offset)
				{
					sb.Append(".");
				}

				sb.Append(byteArray[i].ToString(CultureInfo.InvariantCulture));
			}

			return sb.ToString();
		}
	}
}
