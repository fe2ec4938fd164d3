// Stand-in for the LibUsbDotNet package, which is not served here. It holds only the members that
// CALREFEN's USB transport (LibUsbDeviceComService, LibUsbHelper, EquipmentControl) calls. There is
// no USB stack behind it: the device list is empty, so the program sees no USB spectrometer and
// uses its other transports or the simulation drivers.
using System.Collections.Generic;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
	/// <summary>Result of a USB transfer.</summary>
	public enum ErrorCode
	{
		None = 0,
		IoTimedOut = -7,
		DeviceNotOpen = -5,
	}

	/// <summary>A USB device handle.</summary>
	public abstract class UsbDevice
	{
		/// <summary>Every device the USB stack lists; none without a USB stack.</summary>
		public static List<UsbRegistry> AllLibUsbDevices { get; } = new List<UsbRegistry>();

		public static int LastErrorNumber { get; protected set; }

		public static string LastErrorString { get; protected set; } = string.Empty;

		public abstract UsbDeviceInfo Info { get; }

		public bool IsOpen { get; protected set; }

		public virtual bool Open()
		{
			IsOpen = true;
			return true;
		}

		public virtual bool Close()
		{
			IsOpen = false;
			return true;
		}

		public abstract UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID, int readBufferSize, EndpointType endpointType);

		public abstract UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID, EndpointType endpointType);

		/// <summary>Frees the USB stack's resources.</summary>
		public static void Exit()
		{
			AllLibUsbDevices.Clear();
		}
	}

	/// <summary>A whole USB device, whose configuration and interfaces can be chosen.</summary>
	public interface IUsbDevice
	{
		bool SetConfiguration(byte config);

		bool ClaimInterface(int interfaceID);

		bool ReleaseInterface(int interfaceID);

		bool ResetDevice();
	}

	/// <summary>Reads from an IN endpoint.</summary>
	public abstract class UsbEndpointReader
	{
		protected UsbEndpointReader(int readBufferSize)
		{
			ReadBufferSize = readBufferSize;
		}

		public int ReadBufferSize { get; }

		public abstract ErrorCode Read(byte[] buffer, int offset, int count, int timeout, out int transferLength);
	}

	/// <summary>Writes to an OUT endpoint.</summary>
	public abstract class UsbEndpointWriter
	{
		public abstract ErrorCode Write(byte[] buffer, int timeout, out int transferLength);
	}
}

namespace LibUsbDotNet.Main
{
	public enum ReadEndpointID : byte
	{
		Ep01 = 0x81,
		Ep02 = 0x82,
	}

	public enum WriteEndpointID : byte
	{
		Ep01 = 0x01,
		Ep02 = 0x02,
	}

	public enum EndpointType : byte
	{
		Control,
		Isochronous,
		Bulk,
		Interrupt,
	}

	/// <summary>Descriptive strings of a device.</summary>
	public class UsbDeviceInfo
	{
		public string ProductString { get; set; }
	}

	/// <summary>An entry of the USB stack's device list.</summary>
	public class UsbRegistry
	{
		public int Vid { get; set; }

		public int Pid { get; set; }

		/// <summary>The opened device, or null when it cannot be opened.</summary>
		public UsbDevice Device { get; set; }
	}
}
