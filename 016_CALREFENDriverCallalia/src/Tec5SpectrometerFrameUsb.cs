/*
 * Provides the USB frames on the current and the legacy library. The current frame loads with type
 * code 6 under the shared lock, reports hardware trigger support, exposes its device index as its
 * address and can reopen the device under another type code. The legacy frame only loads its
 * library before base initialization.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Callalia
{
	[ComposableType(ComposableKind.SpectrometerFrame, "CALLALIA Frame USB")]
	public class Tec5SpectrometerFrameUsb : Tec5SpectrometerFrameBase, IConnection
	{

		/// <summary>
		/// The address is always the device index as text, and assigned values are discarded.
		/// </summary>
		public string DeviceAddress
		{
			get { return DeviceIndex.ToString(); }
			set { }
		}

		private static bool _libraryLoaded;
		private static readonly CSDACQ32MP _lib = new CSDACQ32MP();

		public DeviceConnectionType ConnectionType
		{
			get { return DeviceConnectionType.Usb; }
		}

		public bool CanScanForDeviceAddress
		{
			get { return false; }
		}

		public bool CanChangeDeviceAddress
		{
			get { return false; }
		}

		public override bool SupportsHardwareTrigger()
		{
			return true;
		}

		public override void PreSubcomponentsInit()
		{
			lock (Tec5LockObject)
			{
				InitLibraryForType(_lib, 6, ref _libraryLoaded);
				base.PreSubcomponentsInit();
			}
		}

		/// <summary>
		/// Returns false without touching the library when the requested type is already current.
		/// Otherwise it frees resources and clears the static flag so the next call loads the
		/// library again for the new type, then opens the device. Library error 503 becomes
		/// AlreadyInUseException, and any other failure returns false.
		/// </summary>
		protected override bool TryOpenAlternativeDeviceType(int deviceIndex, uint address, int deviceType)
		{
			lock (Tec5LockObject)
			{
				if (_deviceType == deviceType)
				{
					return false;
				}

				FreeResources();
				_libraryLoaded = false;

				InitLibraryForType(_lib, deviceType, ref _libraryLoaded);

				bool result = (LibToUse.OpenOperationElectronicsDeviceEx(0, _deviceType, deviceIndex, address, 0) == 0);

				if (!result)
				{
					CSDACQ32MP.LLErrorCode lastErrorCode = new CSDACQ32MP.LLErrorCode();
					LibToUse.GetErrorCode(ref lastErrorCode);
					if (lastErrorCode.l_errorcode == 503)
					{
						// The function name comes back padded with NUL characters, hence the trim.
						throw new AlreadyInUseException(UniqueID, lastErrorCode.str_func_name.TrimEnd('\0'), Name);
					}
				}

				return result;
			}
		}

		public override void WriteHardwareInfoToIni(IIniFileWrapper ini, string section)
		{
			base.WriteHardwareInfoToIni(ini, section);
			// Adds the device index to what the base class writes, so the section records which
			// USB device was used.
			ini.WriteIniValue(section, "DeviceIndex", DeviceIndex.ToString());
		}
	}

	[ComposableType(ComposableKind.SpectrometerFrame, "CALLALIA Frame USB Legacy")]
	public class LegacyTec5SpectrometerFrameUsb : LegacyTec5SpectrometerFrameBase, IConnection
	{
		public string DeviceAddress { get; set; }

		private static bool _libraryLoaded;
		private static readonly LegacyCSDACQ32MP _lib = new LegacyCSDACQ32MP();

		public DeviceConnectionType ConnectionType
		{
			get { return DeviceConnectionType.Usb; }
		}

		public bool CanScanForDeviceAddress
		{
			get { return false; }
		}

		public bool CanChangeDeviceAddress
		{
			get { return false; }
		}

		public override void PreSubcomponentsInit()
		{
			InitLibraryForType(_lib, 6, ref _libraryLoaded);
			base.PreSubcomponentsInit();
		}
	}
}
