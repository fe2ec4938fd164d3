/*
 * Provides the PCI frames on the current and the legacy acquisition library. Both report a fixed
 * direct PCI connection and load their library with type code 4 before base initialization, once
 * per class as tracked by a static flag.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Callalia
{
	/// <summary>
	/// PCI frame on the multi-process library; library init is serialized under the shared Callalia
	/// lock.
	/// </summary>
	[ComposableType(ComposableKind.SpectrometerFrame, "CALLALIA Frame PCI")]
	public class Tec5SpectrometerFramePci : Tec5SpectrometerFrameBase, IConnection
	{
		public string DeviceAddress { get; set; }

		private static bool _libraryLoaded;
		/// <summary>
		/// Static, so this wrapper and the flag above are shared by every instance of the class.
		/// The flag is passed by ref so the load step can record that loading happened.
		/// </summary>
		private static readonly CSDACQ32MP _lib = new CSDACQ32MP();

		public DeviceConnectionType ConnectionType
		{
			get { return DeviceConnectionType.PciDirect; }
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
			// The lock covers both the load and the base initialization, so other holders of the
			// shared lock cannot run between the two steps.
			lock (Tec5LockObject)
			{
				InitLibraryForType(_lib, 4, ref _libraryLoaded);
				base.PreSubcomponentsInit();
			}
		}
	}

	[ComposableType(ComposableKind.SpectrometerFrame, "CALLALIA Frame PCI Legacy")]
	public class LegacyTec5SpectrometerFramePci : LegacyTec5SpectrometerFrameBase, IConnection
	{
		public string DeviceAddress { get; set; }

		private static bool _libraryLoaded;
		private static readonly LegacyCSDACQ32MP _lib = new LegacyCSDACQ32MP();

		public DeviceConnectionType ConnectionType
		{
			get { return DeviceConnectionType.PciDirect; }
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
			InitLibraryForType(_lib, 4, ref _libraryLoaded);
			base.PreSubcomponentsInit();
		}
	}
}
