// Stand-in for the PCAN-Basic CAN adapter API (not served). No adapter is attached: a channel
// cannot be opened and nothing is ever received.
namespace Peak.Can.Basic
{
	public enum TPCANStatus
	{
		PCAN_ERROR_OK,
		PCAN_ERROR_ILLHW,
		PCAN_ERROR_INITIALIZE
	}

	public enum TPCANBaudrate
	{
		PCAN_BAUD_250K
	}

	/// <summary>
	/// One CAN frame: identifier, payload length and up to eight payload bytes.
	/// </summary>
	public struct TPCANMsg
	{
		public uint ID;
		public byte LEN;
		public byte[] DATA;
	}

	public struct TPCANTimestamp
	{
	}

	public static class PCANBasic
	{
		public static TPCANStatus Initialize(ushort channel, TPCANBaudrate baudrate)
		{
			return TPCANStatus.PCAN_ERROR_ILLHW;
		}

		public static TPCANStatus Uninitialize(ushort channel)
		{
			return TPCANStatus.PCAN_ERROR_INITIALIZE;
		}

		public static TPCANStatus Read(ushort channel, out TPCANMsg message, out TPCANTimestamp timestamp)
		{
			message = new TPCANMsg { DATA = new byte[8] };
			timestamp = default(TPCANTimestamp);
			return TPCANStatus.PCAN_ERROR_INITIALIZE;
		}
	}
}
