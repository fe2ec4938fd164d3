/*
 * Ethernet variant of the frame. Before base initialization it initializes its own static library
 * instance with device type 7 and converts the configured IPv4 string into the numeric Address. It
 * also reports a hardware trigger and rejects a second enabled Ethernet frame with the same IP
 * address.
 */
using System;
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Callalia
{
    [ComposableType(ComposableKind.SpectrometerFrame, "CALLALIA Frame Ethernet")]
    public class Tec5SpectrometerFrameEthernet : Tec5SpectrometerFrameBase,
        IConnection
    {
        /// <summary>
        /// Shared by all Ethernet frames and passed by reference so library initialization can mark
        /// it done once.
        /// </summary>
        private static bool _libraryLoaded = false;
        private static readonly CSDACQ32MP _lib = new CSDACQ32MP();

        #region Overrides of Tec5SpectrometerFrameBase

        /// <inheritdoc />
        public override void PreSubcomponentsInit()
        {
            lock (Tec5LockObject) // to avoid multithreaded access from framework
            {
                InitLibraryForType(_lib, 7, ref _libraryLoaded);

                if (!System.Net.IPAddress.TryParse(IpAddress, out var ipAddress))
                    throw new ArgumentException("Invalid IPAddress.");
                byte[] addr = ipAddress.GetAddressBytes().Reverse().ToArray();
                Address = BitConverter.ToUInt32(addr, 0);

                base.PreSubcomponentsInit();
            }
        }

        #endregion

        #region IConnection implementation

        [PropertyAttribute("ipaddress", "IP address", "Hardware Reference",
            "IP adress of the interface", "192.168.0.10", SortOrder = 20)]
        public string IpAddress { get; set; }

        public string DeviceAddress
        {
            get => IpAddress;
            set => IpAddress = value;
        }

        public DeviceConnectionType ConnectionType => DeviceConnectionType.Ethernet;

        public bool CanScanForDeviceAddress => false;

        public bool CanChangeDeviceAddress => false;

        #endregion

        #region Overrides of ComposableBase

        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            base.AdvertiseAndCheckInternal(composable);
            // The base device-index check runs first. The IP comparison then applies only between
            // Ethernet frames whose parent devices are both enabled.
            if (!(composable is Tec5SpectrometerFrameEthernet callalia))
                return;

            if (IpAddress == callalia.IpAddress && IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
                throw new DuplicateObjectException(UniqueID, composable.UniqueID, "Same IP address",
                    Name, composable.Name);
        }

        #endregion

        #region Overrides of SpectralFrameBase

        /// <inheritdoc />
        public override bool SupportsHardwareTrigger() => true;

        #endregion
    }
}
