/*
 * Models a composable device whose enabled state is read from and pushed down to its initializable
 * child components. Its availability comes from pinging the address of each connection it reports.
 * UpdateAvailability gathers connections from GetConnectionsForAvailabilityCheck, rates each one,
 * and folds the results into IsAvailable. Changing or scanning addresses, copying compensations
 * and resetting are virtual hooks that do nothing or throw NotSupportedException here. Subclasses
 * that support a new address use GetDeviceToModify to pick the one scanned Ethernet device to
 * change.
 */
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Driver.Actions;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Spectrometer.HardwareScan;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using static CALREFEN.Babel.StringExtensions;

namespace CALREFEN.Driver
{
    public abstract partial class DeviceBase : InitializableComposableBase, IDevice
    {
        #region Fields

        /// <summary>
        /// Backing store for IsAvailable, written only through that property, for example by
        /// UpdateAvailability.
        /// </summary>
        private DeviceAvailableState _currentDeviceState;
        /// <summary>
        /// Both flags start false in the constructor, which matches the base ChangeDeviceAddress
        /// and GetAvailableDeviceAdresses that throw NotSupportedException; the Can properties
        /// expose them.
        /// </summary>
        protected bool _canChangeDeviceAddress;
        protected bool _canScanForDeviceAddress;

        #endregion Fields

        #region Public Properties

        [Property("DeviceInfo", "DeviceInfo", "General", "DeviceInfo_Description", IsPersisted = false, IsReadonly = true)]
        public virtual string DeviceInfo => string.Empty;

        [Property("IsAvailable", "IsAvailable", "IsAvailable", "Describes the availability of a device", IsPersisted = false, IsReadonly = true, IsVisible = false)]
        public virtual DeviceAvailableState IsAvailable
        {
            get
            {
                return _currentDeviceState;
            }
            set
            {
                _currentDeviceState = value;
            }
        }

        /// <summary>
        /// Gives true when every child is an enabled InitializableComposableBase, false when every
        /// child is a disabled one, and null otherwise. Children of other types count toward the
        /// total but toward neither tally, so one plain child next to two enabled ones (3 total, 2
        /// enabled) yields null, while no children at all yields true.
        /// </summary>
        public bool? IsAllChildsEnabled
        {
            get
            {
                int numChildsEnabled = 0;
                int numChildsDisabled = 0;

                foreach (IComposable child in GetChildComponents())
                {
                    if(child is InitializableComposableBase initializableComposableChild)
                    {
                        if (initializableComposableChild.IsEnabled)
                        {
                            numChildsEnabled++;
                        }
                        else
                        {
                            numChildsDisabled++;
                        }
                    }
                }

                if (GetChildComponents().Count == numChildsEnabled)
                {
                    return true;
                }
                else if (GetChildComponents().Count == numChildsDisabled)
                {
                    return false;
                }

                return null;
            }
            set
            {
                // Null carries no target state, so it is ignored, and children of other types are
                // left untouched.
                if (!value.HasValue) return;
                foreach (IComposable child in GetChildComponents())
                {
                    if (child is InitializableComposableBase initializableComposableChild)
                    {
                        initializableComposableChild.IsEnabled = value.Value;
                    }                
                }
            }
        }

        [Property("IsEnabled", "Enabled", "General", "Enabled_Description", IsPersisted = false, IsVisible = true)]
        public override bool IsEnabled
        {
            // All over an empty sequence is true, so a device with no initializable children
            // reports enabled; unlike IsAllChildsEnabled, children of other types are skipped
            // instead of keeping the result from being true.
            get
            {
                return GetChildComponents().OfType<InitializableComposableBase>().All(initializable => initializable.IsEnabled);
            }
            set
            {
                foreach (InitializableComposableBase initializable in GetChildComponents().OfType<InitializableComposableBase>())
                {
                    initializable.IsEnabled = value;
                }
            }
        }

        [Property("IsEnabledMultiple", "Enabled", "General", "Enabled_Description", IsPersisted = false, IsVisible = false)]
        public virtual bool? IsEnabledMultiple
        {
            get
            {
                return IsAllChildsEnabled;
            }
            set
            {
                // Unlike the IsAllChildsEnabled setter, which ignores null, a null here disables
                // every initializable child.
                if (!value.HasValue)
                {
                    IsAllChildsEnabled = false;
                    return;
                }

                IsAllChildsEnabled = value;
            }
        }

        #endregion

        #region Action Functions

        /// <summary>
        /// Operational controller action to trigger conversion of device to simulation device
        /// </summary>
        [ComposableAction("ConvertToSimulation", "://L/SConvert to simulation", null)]
        public ComposableActionResult ConvertToSimulation()
        {
            return ConvertToSimulationContext.ConvertToSimulation(this);
        }

        #endregion

        #region Constructors

        protected DeviceBase()
        {
            _canChangeDeviceAddress = false;
            _canScanForDeviceAddress = false;
            // ConnectionType starts as Unknown, so the default availability check rates Undefined
            // until a subclass sets Tcp.
            ConnectionType = DeviceConnectionType.Unknown;
        }

        #endregion

        /// <summary>
        /// Update the availablity of the device (check connection ...)
        /// </summary>
        public void UpdateAvailability()
        {
            // Only TCP connections are pinged, and every other type rates Undefined. The fold
            // below lets Undefined win over NotAvailable and NotAvailable over Available, so
            // {Available, NotAvailable} gives NotAvailable, {Available, Undefined} gives
            // Undefined, and an empty list gives Undefined.
            DeviceAvailableState GetConnectionAvailability(IConnection connection)
            {
                if (connection.ConnectionType == DeviceConnectionType.Tcp)
                {
                    return UpdateEthernetAvailability(connection.DeviceAddress);
                }

                return DeviceAvailableState.Undefined;
            }

            // Check availability for the connection
            List<DeviceAvailableState> availabilities = GetConnectionsForAvailabilityCheck().Select(GetConnectionAvailability).ToList();

            // Update property according to integrated connections
            this.IsAvailable = availabilities.Count == 0 || availabilities.Contains(DeviceAvailableState.Undefined) ? DeviceAvailableState.Undefined :
                availabilities.Contains(DeviceAvailableState.NotAvailable) ? DeviceAvailableState.NotAvailable : DeviceAvailableState.Available;
        }

        /// <summary>
        /// By default the device itself is the only connection checked; an override can return
        /// several, and each is rated and folded by UpdateAvailability.
        /// </summary>
        protected virtual IList<IConnection> GetConnectionsForAvailabilityCheck()
        {
            return new IConnection[] { this };
        }

        public virtual void ImportCompensationFromDevice(IDevice device)
        {
            // Importing from itself is a no-op; a null source throws, and any other source goes to
            // CopyCompensations with ignoreComposableType set to true.
            if (this == device)
            {
                return;
            }

            if (device == null)
            {
                throw new ComposableException(UniqueID, "No compatible Device found".Localize(), Name);
            }

            CopyCompensations(device, true);
        }

        /// <summary>
        /// Copies the compensation data of src into this device; a device without compensations has nothing to copy.
        /// </summary>
        public virtual void CopyCompensations(IDevice src, bool ignoreComposableType)
        {
        }

        #region Public Virtual Methods

        public virtual void Reset()
        {
        }

        /// <summary>
        /// The base has no address: both accessors throw NotSupportedException, so callers such as
        /// GetDeviceToModify depend on a subclass override.
        /// </summary>
        public virtual string DeviceAddress
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public virtual bool CanChangeDeviceAddress
        {
            get { return _canChangeDeviceAddress; }
        }

        public DeviceConnectionType ConnectionType { get; set; }

        public virtual bool CanScanForDeviceAddress
        {
            get { return _canScanForDeviceAddress; }
        }

        public virtual void ChangeDeviceAddress(string newIpAddress)
        {
            throw new NotSupportedException();
        }

        public virtual string[] GetAvailableDeviceAdresses()
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Protected Functions

        /// <summary>
        /// Picks which scanned Ethernet device to give a new address. A single entry is taken
        /// without comparing addresses. With several entries, exactly one whose parsed
        /// DeviceIPAddress equals this device's DeviceAddress must exist, and zero or multiple
        /// matches throw. It returns null when the chosen device already has newIpAddress, so the
        /// caller has nothing to change.
        /// </summary>
        protected EthDevice GetDeviceToModify(IList<EthDevice> devices, string oldIpAddress, string newIpAddress)
        {
            if (devices == null || devices.Count == 0)
            {
                throw new ComposableException(UniqueID, "No compatible Device found".Localize(), Name);
            }

            EthDevice deviceToModify = devices[0];

            if (devices.Count > 1)
            {
                IPAddress currentIPAddress;
                // If the configured address does not parse, currentIPAddress stays null and
                // IPAddress.Equals(null) is false, so no device matches and the zero-match
                // exception is thrown.
                IPAddress.TryParse(DeviceAddress, out currentIPAddress);

                //search for the correct device
                int numFoundDevices = 0;
                foreach (EthDevice device in devices)
                {
                    IPAddress devicesCurrentIPAddress;

                    if (IPAddress.TryParse(device.DeviceIPAddress, out devicesCurrentIPAddress))
                    {
                        // The loop keeps going after a hit so that duplicates are counted, and
                        // deviceToModify ends up as the last match.
                        if (devicesCurrentIPAddress.Equals(currentIPAddress))
                        {
                            numFoundDevices++;
                            deviceToModify = device;
                        }
                    }
                }

                if (numFoundDevices == 0)
                {
                    throw new ComposableException(UniqueID, string.Format("All found devices do not match configured old IP address {0}".Localize(), DeviceAddress), Name);
                }
                else if (numFoundDevices > 1)
                {
                    throw new ComposableException(UniqueID, string.Format("Too much devices with old IP address {0}".Localize(), DeviceAddress), Name);
                }
            }

            //#998: Check first, whether device is already configured with desired IP-address
            //-> if so: Skip setting at all
            IPAddress deviceIPAddress, newIPAddress;
            IPAddress.TryParse(deviceToModify.DeviceIPAddress, out deviceIPAddress);
            IPAddress.TryParse(newIpAddress, out newIPAddress);

            if (deviceIPAddress.Equals(newIPAddress))
            {
                return null;
            }

            return deviceToModify;
        }

        #endregion

        #region Public Virtual Functions

        /// <summary>
        /// Each concrete device builds its own children, which the enabled-state properties above
        /// then aggregate.
        /// </summary>
        public abstract void CreateChildComponents();

        public override void PreSubcomponentsInit()
        {
        }

        public override bool PostSubcomponentsInit()
        {
            return true;
        }

        public override void PreSubcomponentsDeInit()
        {
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Rates one address with a single ICMP ping and a 500 ms timeout. Text that does not
        /// parse, or any exception, gives Undefined; a Success reply gives Available; any other
        /// reply status gives NotAvailable.
        /// </summary>
        protected static DeviceAvailableState UpdateEthernetAvailability(string deviceAddress)
        {
            try
            {
                if (!IPAddress.TryParse(deviceAddress, out var ipAddress))
                {
                    return DeviceAvailableState.Undefined;
                }

                using (Ping ping = new Ping())
                {
                    PingReply pingReply = ping.Send(ipAddress, 500);

                    if (pingReply != null && pingReply.Status == IPStatus.Success)
                    {
                        return DeviceAvailableState.Available;
                    }
                }
            }
            catch (Exception)
            {
                return DeviceAvailableState.Undefined;
            }

            return DeviceAvailableState.NotAvailable;
        }

        #endregion
    }
}
