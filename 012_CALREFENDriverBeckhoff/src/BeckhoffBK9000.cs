/*
 * Drives a Beckhoff BK9000 bus coupler over ADS. PreSubcomponentsInit collects the clamp configs
 * of the parent components, checks their numbering, assigns byte offsets in the input and output
 * process images and builds one channel entry per clamp port. PostSubcomponentsInit then opens the
 * ADS service at IPAddress, rewrites the watchdog, connection lifetime and output-at-bus-error
 * registers when they differ, and fails if the coupler reports one more clamp than is configured.
 * ReadProcessData and WriteProcessData map a clamp and port to an address in those images and
 * share the service under one lock, and PreSubcomponentsDeInit closes it. The device address
 * members rewrite the coupler's IP registers.
 */
using CALREFEN.Babel;
using CALREFEN.Babel.Errors;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Conversion;
using CALREFEN.Driver.Beckhoff.Ads;
using CALREFEN.Driver.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace CALREFEN.Driver.Beckhoff
{
    [ComposableType(ComposableKind.Component, "BeckhoffBk9000Type")]
    public class BeckhoffBk9000 : ParameterizableBase, IDeviceAddressHandling, IBeckhoffBuslink
    {
        /// <summary>
        /// Created and opened in PostSubcomponentsInit, then closed and set to null in
        /// PreSubcomponentsDeInit; while it is null, ChangeDeviceAddress opens a temporary one.
        /// </summary>
        private AdsCommunicationService _adsCommunicationService;
        /// <summary>
        /// Serializes use of _adsCommunicationService in the read, write, clamp query, deinit and
        /// address change paths, so only one of these requests reaches the coupler at a time.
        /// </summary>
        private readonly object _adsCommunicationServiceAccessLock = new object();
        /// <summary>
        /// Clamp configs sorted by clamp number and rebuilt on each PreSubcomponentsInit;
        /// GetClampConfig looks clamps up here by number.
        /// </summary>
        private List<BeckhoffClampConfig> _clampList = new List<BeckhoffClampConfig>();
        /// <summary>
        /// Holds one entry per clamp port, filled by PreSubcomponentsInit and returned by
        /// GetAvailableChannels; it stays empty until that method has run.
        /// </summary>
        private readonly List<BuslinkObjectAttributes> _availableClamps = new List<BuslinkObjectAttributes>();
        private readonly byte[] _outputAsIs = { 0x27, 0x0A };          // 'Output as-is
        private readonly byte[] _clearOutput = { 0x27, 0x09 };          // Clear the outputs
        /// <summary>
        /// 65535 is the largest ushort value; SetTable100RegisterSettings writes it to the
        /// LifeTimeAdsConnection register and checks it back.
        /// </summary>
        private const ushort LiveTimeAdsConnetion = 65535;             //  Must be kept as long as possible to be significant. 

        [Property("IPAddress", "BeckhoffBk9000_IPAddress", "BeckhoffBk9000_Communication", "BeckhoffBk9000_IPAddress_Description", "192.168.0.80", EditorType = EditorType.IPAddress)]
        public string IPAddress { get; set; }

        /// <summary>
        /// Written to the WatchdogAmsAds register by SetTable100RegisterSettings whenever the
        /// coupler holds a different value.
        /// </summary>
        [Property("WatchdogAmsAds", "BeckhoffBk9000_WatchdogAmsAds", "BeckhoffBk9000_Communication", "BeckhoffBk9000_WatchdogAmsAds_Description", (ushort)10000, (ushort)1000, (ushort)50000)]
        public ushort WatchdogAmsAds { get; set; }

        /// <summary>
        /// Selects the output behaviour on bus error in PostSubcomponentsInit: true selects
        /// ClearOutput and false selects OutputAsIs.
        /// </summary>
        [Property("UseWatchdogAmsAds", "BeckhoffBk9000_UseWatchdogAmsAds", "BeckhoffBk9000_Communication", "BeckhoffBk9000_UseWatchdogAmsAds_Description", false)]
        public bool UseWatchdogAmsAds { get; set; }

        #region BusStatus

        /// <summary>
        /// Raised through OnBusStatusChanged, which passes the new status value.
        /// </summary>
        public event EventHandler<int> BusStatusChanged;

        public LocalizableText GetBusErrorMessage(int busStatus)
        {
            return null;
        }

        public bool ShouldShowErrorMessage(int busStatus)
        {
            return false;
        }

        public bool CheckBusIsAvailable(int busStatus)
        {
            // Only a status of zero counts as available; any other value, positive or negative,
            // means the bus is unavailable.
            return busStatus == 0;
        }


        public override string GenericRootName => "BK9000";

        public IEnumerable<IBuslinkObjectAttributes> GetAvailableChannels()
        {
            return _availableClamps;
        }

        public IBuslinkObjectAttributes GetReadWriteOperationAttributes(BusDirection direction,
                                                                        IComposable registeredComposable)
        {
            return null;
        }

        public void RegisterForDataExchange(IComposable comp, uint startOffset, uint length, BusDirection direction)
        {
            throw new NotSupportedException();
        }

        public BeckhoffBk9000()
        {
        }

        #region IComposable Members

        public override void PreSubcomponentsInit()
        {
            var clamps = new List<BeckhoffClampConfig>();

            foreach (var component in ParentComponents)
            {
                var beckhoffClamp = component.Value as IBeckhoffClamp;
                if (beckhoffClamp != null)
                {
                    clamps.Add(beckhoffClamp.BeckhoffClampConfig);
                }
            }

            // Cleared before it is rebuilt, so a repeated init does not append a second set of
            // channel entries.
            _availableClamps.Clear();

            _clampList = clamps.OrderBy(clamp => clamp.Clamp).ToList();

            // After sorting, the clamp at index i must have number i+1, so numbers must run from 1
            // to n with no gap or duplicate: {1,2,4} fails at index 2 and {1,1} fails at index 1.
            // An empty list passes.
            for (var i = 0; i < _clampList.Count; i++)
            {
                if (_clampList[i].Clamp != i + 1)
                {
                    throw new ComposableException(UniqueID,
                        string.Format("Wrong BECKHOFF clamp configuration (clamp {0} not configured).", i + 1), Name);
                }
            }

            var sclamps = new List<BeckhoffClampConfig>();
            var oclamps = new List<BeckhoffClampConfig>();

            // Only Signal and Continuous clamps are sorted into groups; clamps of any other type
            // get no offsets here but still get channel entries below.
            foreach (var beckhoffClampConfig in _clampList)
            {
                switch (beckhoffClampConfig.ClampType)
                {
                    case BusChannelType.Signal:
                        sclamps.Add(beckhoffClampConfig);
                        break;
                    case BusChannelType.Continuous:
                        oclamps.Add(beckhoffClampConfig);
                        break;
                }
            }

            // Running byte counters for the input and output images; each clamp's offset is the
            // counter value before its own bytes are added.
            var inputByteNumber = 0u;
            var outputByteNumber = 0u;

            // Continuous clamps are placed first, then Signal clamps, each group in clamp-number
            // order. Example: clamp 1 is Signal with 1 input byte and clamp 2 is Continuous with 4
            // input bytes, so clamp 2 gets InputOffset 0 and clamp 1 gets InputOffset 4.
            foreach (var clamp in oclamps)
            {
                if (clamp.NumberOfInputBytes > 0)
                {
                    clamp.InputOffset = inputByteNumber;
                    inputByteNumber += clamp.NumberOfInputBytes;
                    clamp.ClampDirection = BusDirection.Input;
                }

                if (clamp.NumberOfOutputBytes > 0)
                {
                    clamp.OutputOffset = outputByteNumber;
                    outputByteNumber += clamp.NumberOfOutputBytes;
                    // When a clamp has both input and output bytes, this second assignment leaves
                    // its direction as Output.
                    clamp.ClampDirection = BusDirection.Output;
                }
            }

            foreach (var clamp in sclamps)
            {
                if (clamp.NumberOfInputBytes > 0)
                {
                    clamp.InputOffset = inputByteNumber;
                    inputByteNumber += clamp.NumberOfInputBytes;
                    clamp.ClampDirection = BusDirection.Input;
                }

                if (clamp.NumberOfOutputBytes > 0)
                {
                    clamp.OutputOffset = outputByteNumber;
                    outputByteNumber += clamp.NumberOfOutputBytes;
                    clamp.ClampDirection = BusDirection.Output;
                }
            }

            // Channel entries follow clamp-number order, with one entry per port numbered from 1;
            // a clamp with NumberOfPorts 0 adds no entry.
            foreach (var clamp in _clampList)
            {
                for (uint port = 1; port <= clamp.NumberOfPorts; port++)
                {
                    var attrib = new BeckhoffBuslinkObjectAttributes();

                    attrib.Direction = clamp.ClampDirection;
                    attrib.ObjectType = clamp.ClampType;
                    attrib.ClampNumber = clamp.Clamp;
                    attrib.PortNumber = port;
                    attrib.ByteSize = clamp.NumberOfDataBytesInPort;

                    _availableClamps.Add(attrib);
                }
            }
        }

        public override bool PostSubcomponentsInit()
        {
            // Connects to the coupler at IPAddress; the register setup below needs this open
            // service.
            _adsCommunicationService = new AdsCommunicationService(IPAddress);
            _adsCommunicationService.Open();
            // Each register step reads the value back after writing it and throws if it still
            // differs, which aborts init.
            SetTable100RegisterSettings();
            SetOutputBehaviour(UseWatchdogAmsAds ? OutputBehaviour.ClearOutput : OutputBehaviour.OutputAsIs);

            // Logs a warning, without failing init, when the reported major version is below 0xBD.
            var read = _adsCommunicationService.DeviceInfoRead();
            var msg = string.Format("Mittels Beckhoff-Konfigurationsprogramm KS2000 die BK9000-Firmware von Version BC auf BD aktualisieren, sonst funktioniert das Lesen der DO nicht !!!");
            if (read.ResponseMajorVersion < 0xBD)
            {
                Logger.Warning(msg);
            }

            // After PreSubcomponentsInit the clamps are numbered 1 to n, so n+1 is the first
            // number with no config; with three configured clamps, clamp 4 is probed.
            var firstNotConfiguredPort = (ushort)(this._clampList.Count + 1);

            BusChannelType type;
            BusDirection dir;
            var result = GetClampType(firstNotConfiguredPort, out type, out dir);
            

            // Init fails when GetClampType returns true for that position, which the message
            // treats as a clamp that is plugged in but not configured.
            if (result)   
            {
                throw new NotInitializedException(UniqueID, "Please unplug not configured Beckhoff clamp.".Localize(), Name);
            }
        
            return true;
        }

        public override void PreSubcomponentsDeInit()
        {
            // Closes inside the lock so that no read or write is in the middle of a request; the
            // null field then makes ChangeDeviceAddress open its own temporary connection.
            lock (_adsCommunicationServiceAccessLock)
            {
                if (_adsCommunicationService != null)
                {
                    _adsCommunicationService.Close();
                }
                _adsCommunicationService = null;
            }
        }

        public void WriteProcessData(IBuslinkObjectAttributes buslinkObjectAttributes, byte[] data)
        {
            var att = buslinkObjectAttributes as BeckhoffBuslinkObjectAttributes;

            if (att == null)
            {
                throw new NotSupportedException(typeof(BeckhoffBuslinkObjectAttributes).ToString());
            }

            if (!IsInitialized)
            {
                throw new NotInitializedException(UniqueID);
            }

            var c = GetClampConfig(att.ClampNumber);

            if (c == null)
            {
                throw new ArgumentException("Wrong clamp");
            }

            // Each port holds its leading offset bytes followed by its data bytes. Example:
            // NumberOfDataBytesInPort 3 and DataByteOffsetInPort 1 give 4 bytes per port, so port
            // 2 starts at 4.
            var byteSizeOfClampPort = c.NumberOfDataBytesInPort + c.DataByteOffsetInPort;
            var start = (att.PortNumber - 1) * byteSizeOfClampPort;

            // Output channels write the data bytes past the port's offset bytes into the output
            // image, and data must be exactly one port's data length. In the example above,
            // OutputOffset 10 gives address 4 + 1 + 10 = 15.
            if (buslinkObjectAttributes.Direction == BusDirection.Output)
            {
                if (c.NumberOfDataBytesInPort != data.Length)
                {
                    throw new ArgumentException("Wrong number of data to write");
                }

                var address = start + c.DataByteOffsetInPort + c.OutputOffset;

                lock (_adsCommunicationServiceAccessLock)
                {
                    _adsCommunicationService.AdsWrite(AdsIdxGroup.Write, address, data);
                }
            }
            else
            {
                // Other channels take a single byte written at the start of the port in the output
                // image, which the error text calls the control byte. It is read back under the
                // same lock, and a mismatch throws CommunicationException.
                if (1 != data.Length)
                {
                    throw new ArgumentException("Wrong number of data to write");
                }

                var address = start + c.OutputOffset;

                lock (_adsCommunicationServiceAccessLock)
                {
                    _adsCommunicationService.AdsWrite(AdsIdxGroup.Write, address, data);
                    var controlByteData = _adsCommunicationService.AdsRead(AdsIdxGroup.Write, address, 1);

                    if (data[0] != controlByteData[0])
                    {
                        throw new CommunicationException(string.Format("Error setting control byte {0:X}h", data[0]));
                    }
                }
            }
        }

        public byte[] ReadProcessData(IBuslinkObjectAttributes buslinkObjectAttributes)
        {
            var att = buslinkObjectAttributes as BeckhoffBuslinkObjectAttributes;

            if (att == null)
            {
                throw new NotSupportedException(typeof(BeckhoffBuslinkObjectAttributes).ToString());
            }

            if (!IsInitialized)
            {
                throw new NotInitializedException(UniqueID);
            }

            var c = GetClampConfig(att.ClampNumber);

            if (c == null)
            {
                throw new ArgumentException("Wrong clamp");
            }

            // Uses the same port layout as WriteProcessData: leading offset bytes, then data
            // bytes, for each port.
            var byteSizeOfClampPort = c.NumberOfDataBytesInPort + c.DataByteOffsetInPort;
            var clampPortStart = (att.PortNumber - 1) * byteSizeOfClampPort;

            // read status + D0 data
            // read D0 data

            if (buslinkObjectAttributes.Direction == BusDirection.Input)
            {
                // Reads the whole port from the input image. When the port has offset bytes, the
                // first byte is reported as Status, otherwise Status is 0. Example: offset 1 and 3
                // data bytes read 4 bytes, data[0] becomes the status and bytes 1 to 3 are
                // returned.
                var address = clampPortStart + c.InputOffset;

                lock (_adsCommunicationServiceAccessLock)
                {
                    var data = _adsCommunicationService.AdsRead(AdsIdxGroup.Read, address, byteSizeOfClampPort);
                    buslinkObjectAttributes.Status = c.DataByteOffsetInPort > 0 ? data[0] : (byte)0;
                    var hlp = new byte[c.NumberOfDataBytesInPort];
                    Array.Copy(data, c.DataByteOffsetInPort, hlp, 0, c.NumberOfDataBytesInPort);
                    return hlp;
                }
            }
            else
            {
                // Non-input channels read back the data bytes last written to the output image,
                // skipping the offset bytes, and set Status to 0.
                var address = clampPortStart + c.DataByteOffsetInPort + c.OutputOffset;

                lock (_adsCommunicationServiceAccessLock)
                {
                    buslinkObjectAttributes.Status = 0;
                    return _adsCommunicationService.AdsRead(AdsIdxGroup.Write, address, c.NumberOfDataBytesInPort);
                }
            }
        }

        /// <summary>
        /// Writes a fixed three-step sequence through RegisterWrite with first argument 0x63.
        /// SetTable100RegisterSettings, SetAndCompareRegister and ChangeDeviceAddress call it
        /// before their register writes.
        /// </summary>
        public void RemoveRegisterWriteProtection(AdsCommunicationService service)
        {
            // Remove write protection
            service.RegisterWrite(0x63, 0x0002, new byte[] { 0xFE, 0xAF });
            service.RegisterWrite(0x63, 0x0001, new byte[] { 0x01, 0x00 });
            service.RegisterWrite(0x63, 0x0000, new byte[] { 0x01, 0x01 });

            // Pauses 50 ms after the sequence, before the caller goes on to write registers.
            Thread.Sleep(50);
        }

        /// <summary>
        /// Returns null when no clamp has that number; both process data methods turn this into an
        /// ArgumentException.
        /// </summary>
        private BeckhoffClampConfig GetClampConfig(uint clampNumber)
        {
            return _clampList.Where(c => c.Clamp == clampNumber).FirstOrDefault();
        }

        public void SetTable100RegisterSettings()
        {
            // Tracks whether the write protection still has to be removed, so the removal sequence
            // runs at most once per call even when both registers need rewriting.
            var needRegisterWriteProtection = true;

            if(_adsCommunicationService.RegisterRead(Bk9000Register.WatchdogAmsAds) != WatchdogAmsAds)
            {
                RemoveRegisterWriteProtection(_adsCommunicationService);
                _adsCommunicationService.RegisterWrite(Bk9000Register.WatchdogAmsAds, WatchdogAmsAds);
                needRegisterWriteProtection = false;
            }
            if(_adsCommunicationService.RegisterRead(Bk9000Register.LifeTimeAdsConnection) != LiveTimeAdsConnetion)
            {
                if (needRegisterWriteProtection) RemoveRegisterWriteProtection(_adsCommunicationService);
                _adsCommunicationService.RegisterWrite(Bk9000Register.LifeTimeAdsConnection, LiveTimeAdsConnetion);
            }
            // Both registers are read back whether or not anything was written, and a mismatch in
            // either one throws.
            if (_adsCommunicationService.RegisterRead(Bk9000Register.WatchdogAmsAds) != WatchdogAmsAds ||
                _adsCommunicationService.RegisterRead(Bk9000Register.LifeTimeAdsConnection) != LiveTimeAdsConnetion)
                throw new Exception("Table 100 register settings failed.");
        }

        public void SetOutputBehaviour(OutputBehaviour output)
        {
            // Any value outside the two handled cases leaves the register unchanged.
            switch (output)                     //  Set output behavior
            {
                case OutputBehaviour.OutputAsIs:
                    SetAndCompareRegister(_outputAsIs);
                    break;
                case OutputBehaviour.ClearOutput:
                    SetAndCompareRegister(_clearOutput);
                    break;
                default:
                    break;
            }
        }

        private void SetAndCompareRegister(byte[] outputBehaviour)
        {
            // The register value is converted to bytes in machine byte order, and its first two
            // bytes are compared with the pattern; the write and the read-back check happen only
            // when they differ.
            var data = BitConverter.GetBytes(_adsCommunicationService.RegisterRead(Bk9000Register.OutputAtBusError));
            if (data[0] != outputBehaviour[0] || data[1] != outputBehaviour[1])
            {
                RemoveRegisterWriteProtection(_adsCommunicationService);
                _adsCommunicationService.RegisterWrite(Bk9000Register.OutputAtBusError, outputBehaviour);
                data = BitConverter.GetBytes(_adsCommunicationService.RegisterRead(Bk9000Register.OutputAtBusError));
                if (data[0] != outputBehaviour[0] || data[1] != outputBehaviour[1])
                    throw new Exception("Table 0 register OutputAtBusError setting failed.");
            }
        }

        public bool GetClampType(ushort clampNo, out BusChannelType clampType, out BusDirection clampDirection)
        {
            // Takes the lock so the clamp query cannot interleave with process data reads or
            // writes.
            lock (_adsCommunicationServiceAccessLock)
            {
                return _adsCommunicationService.GetClampType(clampNo, out clampType, out clampDirection);
            }
        }

        #endregion

        #region IComposable Member

        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            var otherComp = composable as IBeckhoffBuslink;
            if (otherComp == null) return;

            // Two buslinks with the same IP address conflict only when both parent devices are
            // enabled, so a disabled device may share an address.
            if (IPAddress == otherComp.IPAddress && IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
            {
                throw new DuplicateObjectException(UniqueID, composable.UniqueID, "Same IP address", Name, composable.Name);
            }
        }

        #endregion

        public string DeviceAddress
        {
            get
            {
                return IPAddress;
            }
            set
            {
                IPAddress = value;
            }
        }

        public DeviceConnectionType ConnectionType
        {
            get
            {
                return DeviceConnectionType.Ethernet;
            }
        }

        public bool CanScanForDeviceAddress
        {
            get
            {
                return false;
            }
        }

        public bool CanChangeDeviceAddress
        {
            get
            {
                return true;
            }
        }

        // pass 4 octets as string. ex: 192.168.0.139
        public void ChangeDeviceAddress(string newIpAddress)
        {
            // Holds the lock for the whole change, so no process data request runs against the
            // coupler while its address registers are rewritten.
            lock (_adsCommunicationServiceAccessLock)
            {
                var createCommServ = false;
                try
                {
                    // is ecommunication service is null it is because we are changing
                    // backward devices address currently (and it was not possible to connect
                    // earlier) - we will create new service to continue with address change
                    if (_adsCommunicationService == null)
                    {
                        createCommServ = true;
                        // The temporary service connects at the current IPAddress; the finally
                        // block closes it and sets the field back to null.
                        _adsCommunicationService = new AdsCommunicationService(IPAddress);
                        _adsCommunicationService.Open();
                    }

                    RemoveRegisterWriteProtection(_adsCommunicationService);
                    // Each pair of octets is packed into one ushort in machine byte order. On a
                    // little-endian machine, octets 10, 20, 30 and 40 give 5130 (10 + 20*256) and
                    // 10270 (30 + 40*256).
                    var ipParts = IpAddressToByteArray(newIpAddress);
                    _adsCommunicationService.RegisterWrite(Bk9000Register.IpAddress1And2, BitConverter.ToUInt16(ipParts, 0));
                    _adsCommunicationService.RegisterWrite(Bk9000Register.IpAddress3And4, BitConverter.ToUInt16(ipParts, 2));
                    // IPAddress changes only after both register writes return; if either write
                    // throws, it keeps its old value.
                    IPAddress = newIpAddress;
                }
                finally
                {
                    if (createCommServ && _adsCommunicationService != null)
                    {
                        _adsCommunicationService.Close();
                        _adsCommunicationService = null;
                    }
                }
            }
        }

        public string[] GetAvailableDeviceAdresses()
        {
            throw new NotSupportedException();
        }

        // pass 4 octets as string. ex: 192.168.0.139
        private static byte[] IpAddressToByteArray(string ipAddress)
        {
            // Needs exactly four dot-separated parts. Convert.ToInt32 throws FormatException for a
            // non-numeric part, and Convert.ToByte throws OverflowException for a value outside 0
            // to 255.
            var parts = ipAddress.Split('.');
            if (parts.Length != 4)
            {
                throw new ArgumentException("Wrong IpAddress format '" + ipAddress + "'");
            }

            var bytes = new byte[parts.Length];
            for (var i = 0; i < parts.Length; i++)
            {
                bytes[i] = Convert.ToByte(Convert.ToInt32(parts[i]));
            }
            return bytes;
        }

        protected virtual void OnBusStatusChanged(int e)
        {
            // With no subscribers, the null-conditional call does nothing.
            BusStatusChanged?.Invoke(this, e);
        }
        #endregion
    }
}
