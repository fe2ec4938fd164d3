// Stand-in for the CZCAN server COM library (CZCANSRVLib, not available): the port class the
// legacy Centaurus USB/RS232 service derives from. No CAN adapter is attached: no USB device or
// serial port is found, a port cannot be opened and no message is answered.
namespace CZCANSRVLib
{
	/// <summary>
	/// Kind of a message the server hands to its client.
	/// </summary>
	public enum CZCom_MessageType
	{
		DEVICE_COMMAND_ANS
	}

	/// <summary>
	/// Error codes the server reports to its client.
	/// </summary>
	public enum CZCom_Error
	{
	}

	/// <summary>
	/// One port of the CZCAN server (USB adapter or RS232 port).
	/// </summary>
	public class PortClass
	{
		/// <summary>
		/// Numbers of the RS232 ports an adapter can be reached on; none here.
		/// </summary>
		public object EnumerateRS232Ports
		{
			get { return new int[0]; }
		}

		/// <summary>
		/// Searches the attached USB adapters and returns their count; none here.
		/// </summary>
		public int SearchUSBDevices()
		{
			return 0;
		}

		/// <summary>
		/// Reads type, description and serial number of the USB adapter found at the index.
		/// </summary>
		public bool GetUSBDeviceProperties(int index, ref short typeID, ref string description, ref string serialNumber)
		{
			return false;
		}

		/// <summary>
		/// Opens the USB adapter with the description, or the first one if it is null.
		/// </summary>
		public bool OpenUSB(string description)
		{
			return false;
		}

		/// <summary>
		/// Opens the adapter on the RS232 port with the number.
		/// </summary>
		public bool OpenRS232(int port)
		{
			return false;
		}

		/// <summary>
		/// Closes the open port.
		/// </summary>
		public void ClosePort()
		{
		}

		/// <summary>
		/// Sends a CAN message with a 29-bit identifier and waits for its answer.
		/// </summary>
		public bool SendReadCan29Msg(short dest, short source, short cmdCls, short cmdNbr, short cmdSubNbr, object data, ref object rxData, short processID, int timeoutMs)
		{
			return false;
		}
	}
}
