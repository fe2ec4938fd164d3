/*
 * Drives a BK9000 Ethernet bus coupler over ADS. At initialisation it collects the clamps linked
 * to it, checks that they are numbered 1..n, lays out their offsets in the input and output
 * process images and lists one channel entry per port. It then opens an ADS connection, writes the
 * watchdog, connection-lifetime and output-at-bus-error registers, and throws if a clamp is
 * plugged in that is not configured. Read and write calls turn a clamp number and port into a byte
 * address in the input or output image, and the ADS calls go through the shared
 * AdsCommunicationService under one lock. PreSubcomponentsInit must run before
 * PostSubcomponentsInit, because the latter uses the validated clamp count; PreSubcomponentsDeInit
 * closes and drops the connection.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver.Beckhoff.Ads;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Miscellaneous;
using System.Linq;
using System.ServiceModel.Configuration;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver.ProcessArea;

namespace CALREFEN.Driver.Beckhoff
{
    /// <summary>
    /// Clamps created by a scan in BeckhoffBk9000BasedDevice are linked to an instance of this
    /// class.
    /// </summary>
    [ComposableType(ComposableKind.BeckhoffBk9000Type, "BeckhoffBk9000Type")]
    public class BeckhoffBk9000 : ParameterizableBase, IDeviceAddressHandling, IConnection, IBeckhoffBuslink
    {
        #region LOCAL CONST

        /// <summary>
        /// Written to the LifeTimeAdsConnection register and checked again afterwards; 65535 is the
        /// largest value a ushort can hold.
        /// </summary>
        private const ushort LiveTimeAdsConnetion = 65535;

        #endregion LOCAL CONST

        #region LOCAL FIELDS

        /// <summary>
        /// Held around the ADS calls in ReadProcessData, WriteProcessData, GetClampType,
        /// PreSubcomponentsDeInit and ChangeDeviceAddress, so those calls do not interleave and the
        /// field is not set to null while one of them uses it.
        /// </summary>
        private readonly object _adsCommunicationServiceAccessLock = new object();
        /// <summary>
        /// Null before PostSubcomponentsInit and after PreSubcomponentsDeInit; ChangeDeviceAddress
        /// may put a temporary instance here and remove it again.
        /// </summary>
        private AdsCommunicationService _adsCommunicationService;
        /// <summary>
        /// Sorted by clamp number and validated as 1..n by PreSubcomponentsInit, which also fills
        /// in the InputOffset and OutputOffset values that addressing relies on.
        /// </summary>
        private List<BeckhoffClampConfig> _clampList = new List<BeckhoffClampConfig>();
        /// <summary>
        /// One entry per port of every clamp, rebuilt on each PreSubcomponentsInit.
        /// </summary>
        private readonly List<BuslinkObjectAttributes> _availableClamps = new List<BuslinkObjectAttributes>(); 

        /// <summary>
        /// Two-byte patterns compared with, and if needed written to, the OutputAtBusError
        /// register; UseWatchdogAmsAds decides which one is used.
        /// </summary>
        private readonly byte[] _outputAsIs = new byte[2]{0x27, 0x0a};
        private readonly byte[] _clearOutput = new byte[2]{0x27, 0x09};

        #endregion LOCAL FIELDS

        #region CONSTRUCTOR

        public BeckhoffBk9000()
        {
        }

        #endregion CONSTRUCTOR


        #region PROPERTIES

        [Property("IPAddress", "BeckhoffBk9000_IPAddress", "BeckhoffBk9000_Communication", "BeckhoffBk9000_IPAddress_Description", "192.168.0.80", EditorType = EditorType.BehaviorWithDecoration)]
        public string IPAddress { get; set; }

        /// <summary>
        /// Compared with the coupler's WatchdogAmsAds register during initialisation and written
        /// there when the values differ.
        /// </summary>
        [Property("WatchdogAmsAds", "BeckhoffBk9000_WatchdogAmsAds", "BeckhoffBk9000_Communication", "BeckhoffBk9000_WatchdogAmsAds_Description", (ushort)10000, (ushort)1000, (ushort)50000)]
        public ushort WatchdogAmsAds { get; set; }

        /// <summary>
        /// true selects the ClearOutput pattern and false the OutputAsIs pattern for the
        /// OutputAtBusError register during PostSubcomponentsInit.
        /// </summary>
        [Property("UseWatchdogAmsAds", "BeckhoffBk9000_UseWatchdogAmsAds", "BeckhoffBk9000_Communication", "BeckhoffBk9000_UseWatchdogAmsAds_Description", false)]
        public bool UseWatchdogAmsAds { get; set; }

        #endregion PROPERTIES

        #region IBeckhoffBuslink IMPLEMENTATION

        #region IBuslink IMPLEMENTATION

        public event EventHandler<int> BusStatusChanged;

        public LocalizableText GetBusErrorMessage(int busStatus)
        {
            // not needed for BK9000
            return null;
        }

        public bool ShouldShowErrorMessage(int busStatus)
        {
            // not needed for BK9000
            return false;
        }

        public bool CheckBusIsAvailable(int busStatus)
        {
            // Only a status of exactly 0 counts as available; every other value, negative ones
            // included, means unavailable.
            return busStatus == 0;
        }

        public override string GenericRootName { get { return "BK9000"; } }

        public IEnumerable<IBuslinkObjectAttributes> GetAvailableChannels()
        {
            // Returns the live list, so it is empty before PreSubcomponentsInit and reflects any
            // later rebuild.
            return _availableClamps;
        }

        public IBuslinkObjectAttributes GetReadWriteOperationAttributes(BusDirection direction, IComposable registeredComposable)
        {
            // Always null; this coupler supplies no per-operation attributes.
            return null;
        }

        #endregion IBuslink IMPLEMENTATION

        #region IBeckhoffBuslink IMPLEMENTATION

        public void RegisterForDataExchange(IComposable comp, uint startOffset, uint length, BusDirection direction)
        {
            // Offset-based registration is not offered; data moves per clamp and port through
            // ReadProcessData and WriteProcessData.
            throw new NotSupportedException();
        }

        #endregion IBeckhoffBuslink IMPLEMENTATION

        #endregion IBeckhoffBuslink IMPLEMENTATION


        #region LOCAL METHODS

        public override void PreSubcomponentsInit()
        {
            List<BeckhoffClampConfig> clampConfigList = new List<BeckhoffClampConfig>();

            // Takes the config of each linked component that implements IBeckhoffClamp and skips
            // all others.
            foreach (var childComposable in ParentComponents)
            {
                IBeckhoffClamp clampComposable = childComposable.Value as IBeckhoffClamp;

                if (clampComposable != null)
                {
                    clampConfigList.Add(clampComposable.BeckhoffClampConfig);
                }
            }

            // Cleared before validation, so a configuration error leaves no channels listed.
            _availableClamps.Clear();

            // Sorting lets the next loop check the numbering by position alone.
            _clampList = clampConfigList.OrderBy(clamp => clamp.Clamp).ToList();

            // Clamp numbers must be exactly 1..n. For clamps 1 and 3, index 1 holds clamp 3
            // instead of 2, so the message reports clamp 2; duplicates such as 1, 1 fail the same
            // way at index 1.
            for (int i = 0; i < _clampList.Count; i++)
            {
                if (_clampList[i].Clamp != i + 1)
                {
                    throw new ComposableException(UniqueID, string.Format("Wrong BECKHOFF clamp configuration (clamp {0} not configured).", i + 1), Name);
                }
            }

            // Separate clamps by type (digital/analog)
            List<BeckhoffClampConfig> digitalClamps = new List<BeckhoffClampConfig>();
            List<BeckhoffClampConfig> analogClamps  = new List<BeckhoffClampConfig>();
            foreach (BeckhoffClampConfig clampConfig in _clampList)
            {
                // Clamps of any other type get no offsets below, but still get port entries in the
                // channel list.
                switch (clampConfig.ClampType)
                {
                    case BusChannelType.Digital:
                        digitalClamps.Add(clampConfig);
                        break;
                    case BusChannelType.Analog:
                        analogClamps.Add(clampConfig);
                        break;
                }
            }

            //---------------------------------------------------------
            //      Set up offsets by placing all the input data
            //      next to each other and setting data offsets.
            //      Then put all output data together.
            //---------------------------------------------------------
            uint processInputSize = 0;
            // Inputs and outputs are packed into separate images, analog clamps first and then
            // digital ones, each in clamp-number order. An analog clamp with 4 input bytes
            // followed by a digital clamp with 1 input byte gets InputOffsets 0 and 4 and a total
            // input size of 5.
            uint processOutputSize = 0;


            // Analog input and output clamps
            //---------------------------------------------------------
            foreach (BeckhoffClampConfig clampConfig in analogClamps)
            {
                if (clampConfig.NumberOfInputBytes > 0)
                {
                    clampConfig.InputOffset = processInputSize;
                    processInputSize += clampConfig.NumberOfInputBytes;
                    clampConfig.ClampDirection = BusDirection.Input;
                }
                // A clamp with both input and output bytes gets both offsets, but its
                // ClampDirection ends as Output because that assignment comes last.
                if (clampConfig.NumberOfOutputBytes > 0)
                {
                    clampConfig.OutputOffset = processOutputSize;
                    processOutputSize += clampConfig.NumberOfOutputBytes;
                    clampConfig.ClampDirection = BusDirection.Output;
                }
            }

            // Digital input and output clamps
            //---------------------------------------------------------
            foreach (BeckhoffClampConfig clampConfig in digitalClamps)
            {
                if (clampConfig.NumberOfInputBytes > 0)
                {
                    clampConfig.InputOffset = processInputSize;
                    processInputSize += clampConfig.NumberOfInputBytes;
                    clampConfig.ClampDirection = BusDirection.Input;
                }
                if (clampConfig.NumberOfOutputBytes > 0)
                {
                    clampConfig.OutputOffset = processOutputSize;
                    processOutputSize += clampConfig.NumberOfOutputBytes;
                    clampConfig.ClampDirection = BusDirection.Output;
                }
            }

            // Add clamps to list
            foreach (BeckhoffClampConfig clampConfig in _clampList)
            {
                // Each port gets an entry carrying the clamp's direction and type; ByteSize counts
                // data bytes only, without status bytes. A clamp with NumberOfPorts 0 adds no
                // entry.
                for (uint port = 1; port <= clampConfig.NumberOfPorts; port++)
                {
                    _availableClamps.Add(new BeckhoffBuslinkObjectAttributes
                    {
                        Direction = clampConfig.ClampDirection,
                        ObjectType = clampConfig.ClampType,
                        ClampNumber = clampConfig.Clamp,
                        PortNumber = port,
                        ByteSize = clampConfig.NumberOfDataBytesInPort
                    });
                }
            }
        }

        public override Boolean PostSubcomponentsInit()
        {

            
            _adsCommunicationService = new AdsCommunicationService(IPAddress);
            _adsCommunicationService.Open();
            // The register setup needs the connection opened just above; each step throws if the
            // coupler does not keep the value written.
            SetTable100RegisterSettings();
            SetOutputBehaviour(UseWatchdogAmsAds ? OutputBehaviour.ClearOutput : OutputBehaviour.OutputAsIs);

            AdsReadDeviceInfoProtocol adsReadDeviceInfoProtocol;
            adsReadDeviceInfoProtocol = _adsCommunicationService.DeviceInfoRead();
            var message = "Mittels Beckhoff-Konfigurationsprogramm KS2000 die BK9000-Firmware von Version BC auf BD aktualisieren, sonst funktioniert das Lesen der DO nicht !!!";
            // A reported major version below 189 only logs the warning; initialisation carries on.
            if (adsReadDeviceInfoProtocol.ResponseMajorVersion < 189)
            {
                Logger.Warning(message);
            }

            // Probes the position just after the last configured clamp, for example position 4
            // when three clamps are configured; a true result means more hardware clamps than
            // configured, and initialisation fails.
            ushort clampNumber = (ushort)(_clampList.Count + 1);
            BusChannelType clampType;
            BusDirection clampDirection;

            if (GetClampType(clampNumber, out clampType, out clampDirection))
            {
                throw new NotInitializedException(UniqueID, "Please unplug not configured Beckhoff clamp.".Localize(), Name);
            }
            return true;
        }

        public override void PreSubcomponentsDeInit()
        {
            // Closing under the lock keeps a running read or write from using the connection while
            // it closes; the field is then nulled so later calls see no connection.
            lock (_adsCommunicationServiceAccessLock)
            {
                if (_adsCommunicationService != null)
                {
                    _adsCommunicationService.Close();
                }
                _adsCommunicationService = null;
            }
        }

        /// <summary>
        /// For Output attributes the payload goes to the port's data bytes in the output image; for
        /// any other direction one control byte is written, read back and compared.
        /// </summary>
        public void WriteProcessData(IBuslinkObjectAttributes buslinkObjectAttributes, byte[] data)
        {
            BeckhoffBuslinkObjectAttributes busObjectAttributes = buslinkObjectAttributes as BeckhoffBuslinkObjectAttributes;
            if (busObjectAttributes == null)
            {
                throw new NotSupportedException(typeof(BeckhoffBuslinkObjectAttributes).ToString());
            }

            if (!IsInitialized)
            {
                throw new NotInitializedException(UniqueID);
            }

            BeckhoffClampConfig clampConfig = GetClampConfig(busObjectAttributes.ClampNumber);
            if (clampConfig == null)
            {
                throw new ArgumentException("Wrong clamp");
            }

            // Each port takes its data bytes plus DataByteOffsetInPort leading status bytes, and a
            // clamp's ports sit back to back. With 2 data bytes and 1 status byte, port 3 starts
            // (3-1)*3 = 6 bytes into the clamp's area.
            uint dataAreaSizePerPort = clampConfig.NumberOfDataBytesInPort
                + clampConfig.DataByteOffsetInPort; // Additional byte for port state

            // PortNumber starts at 1; because the arithmetic is unsigned, 0 wraps the subtraction.
            uint addressOffset = (busObjectAttributes.PortNumber - 1) * dataAreaSizePerPort;

            if (buslinkObjectAttributes.Direction == BusDirection.Output)
            {
                // The payload length must equal the port's data size exactly.
                if (clampConfig.NumberOfDataBytesInPort != (uint) data.Length)
                {
                    throw new ArgumentException("Wrong number of data to write");
                        
                }

                // Skips the status bytes so only data is written. With OutputOffset 2 and port 2
                // of a clamp with 2 data bytes and 1 status byte, the address is 3 + 1 + 2 = 6.
                uint addressOut =  
                    addressOffset +
                    clampConfig.DataByteOffsetInPort + // Skip byte for port state
                    clampConfig.OutputOffset; // Clamp's place in terminal

                lock (_adsCommunicationServiceAccessLock)
                {
                    _adsCommunicationService.AdsWrite(AdsIdxGroup.Write, addressOut, data);
                }
            }
            else
            {
                // Directions other than Output accept exactly one byte.
                if (1 != data.Length)
                {
                    throw new ArgumentException("Wrong number of data to write");

                }
                uint addressIn = addressOffset + clampConfig.OutputOffset;
                // Write and read-back happen under a single lock hold, so the byte read back
                // belongs to this write; a mismatch raises CommunicationException.
                lock (_adsCommunicationServiceAccessLock)
                {
                    _adsCommunicationService.AdsWrite(AdsIdxGroup.Write, addressIn, data); // Set controlling byte.
                    byte[] returnArray = _adsCommunicationService.AdsRead(AdsIdxGroup.Write, addressIn, 1);
                    if (data[0] != returnArray[0])
                    {
                        throw new CommunicationException(string.Format("Error setting control byte {0:X}h", data[0]));
                    }
                }
            }
        }

        /// <summary>
        /// For Input attributes it returns the port's data and stores its status byte in Status;
        /// for other directions it reads from the same output-image address that WriteProcessData
        /// writes to and sets Status to 0.
        /// </summary>
        public byte[] ReadProcessData(IBuslinkObjectAttributes buslinkObjectAttributes)
        {
            BeckhoffBuslinkObjectAttributes busObjectAttributes = buslinkObjectAttributes as BeckhoffBuslinkObjectAttributes;
            if (busObjectAttributes == null)
            {
                throw new NotSupportedException(typeof(BeckhoffBuslinkObjectAttributes).ToString());
            }

            if (!IsInitialized)
            {
                throw new NotInitializedException(UniqueID);
            }

            BeckhoffClampConfig clampConfig = GetClampConfig(busObjectAttributes.ClampNumber);
            if (clampConfig == null)
            {
                throw new ArgumentException("Wrong clamp");
            }

            uint dataAreaSizePerPort = clampConfig.NumberOfDataBytesInPort 
                + clampConfig.DataByteOffsetInPort; // Additional byte for port state

            uint addressOffset = (busObjectAttributes.PortNumber - 1) * dataAreaSizePerPort;

            if (buslinkObjectAttributes.Direction == BusDirection.Input)
            {
                uint addressIn =
                   addressOffset +
                   clampConfig.InputOffset; // Clamp's place in terminal

                byte[] busReturnValue;
                lock (_adsCommunicationServiceAccessLock)
                {
                    // Status and data bytes come back in one request; when DataByteOffsetInPort is
                    // 0 there is no status byte and Status becomes 0.
                    busReturnValue = _adsCommunicationService.AdsRead(AdsIdxGroup.Read, addressIn, dataAreaSizePerPort);
                    buslinkObjectAttributes.Status = (clampConfig.DataByteOffsetInPort > 0) ? busReturnValue[0] : (byte)0;
                }

                byte[] returnArray = new byte[clampConfig.NumberOfDataBytesInPort];
                // Drops the leading status bytes, so the bytes [s, d0, d1] become [d0, d1].
                Array.Copy(busReturnValue, clampConfig.DataByteOffsetInPort, returnArray, 0, clampConfig.NumberOfDataBytesInPort);

                return returnArray;
            }
            else
            {
                uint addressOut =
                    addressOffset +
                    clampConfig.DataByteOffsetInPort + // Skip byte for port state
                    clampConfig.OutputOffset; // Clamp's place in terminal

                lock (_adsCommunicationServiceAccessLock)
                {
                    buslinkObjectAttributes.Status = 0;
                    // Reads only the data bytes of the port from the write index group; the status
                    // bytes are skipped.
                    byte[] busReturnValue = _adsCommunicationService.AdsRead(AdsIdxGroup.Write, addressOut, clampConfig.NumberOfDataBytesInPort);
                    return busReturnValue;
                }
            }
        }

        /// <summary>
        /// Makes three fixed RegisterWrite calls with first argument 99, then waits 50 ms. Every
        /// register write in this class to the watchdog, lifetime, output-behaviour or IP-address
        /// registers comes after a call to it.
        /// </summary>
        public void RemoveRegisterWriteProtection(AdsCommunicationService service)
        {
            service.RegisterWrite(99, 2, new byte[2] { 254, 175 });
            service.RegisterWrite(99, 1, new byte[2] { 1, 0 });
            service.RegisterWrite(99, 0, new byte[2] { 1, 1 });
            Thread.Sleep(50);
        }

        private BeckhoffClampConfig GetClampConfig(uint clampNumber)
        {
            // Null when no clamp has that number; both callers turn that into an
            // ArgumentException.
            return _clampList.Where(c => c.Clamp == clampNumber).FirstOrDefault();
        }

        #region BK9000 Register

        /// <summary>
        /// Set the table 100 registers.
        /// </summary>
        public void SetTable100RegisterSettings()
        {
            // Stays true until write protection has been lifted in this call, so protection is
            // lifted at most once for the two registers.
            bool isRemoved = true;
            if (_adsCommunicationService.RegisterRead(Bk9000Register.WatchdogAmsAds) != this.WatchdogAmsAds)
            {
                this.RemoveRegisterWriteProtection(_adsCommunicationService);
                _adsCommunicationService.RegisterWrite(Bk9000Register.WatchdogAmsAds, this.WatchdogAmsAds);
                isRemoved = false;
            }

            if (_adsCommunicationService.RegisterRead(Bk9000Register.LifeTimeAdsConnection) != BeckhoffBk9000.LiveTimeAdsConnetion)
            {
                if (isRemoved)
                {
                    this.RemoveRegisterWriteProtection(_adsCommunicationService);
                }
                _adsCommunicationService.RegisterWrite(Bk9000Register.LifeTimeAdsConnection, BeckhoffBk9000.LiveTimeAdsConnetion);
            }

            // Reads both registers again after any writes; a value the coupler did not keep throws
            // a plain Exception, which aborts PostSubcomponentsInit.
            if (_adsCommunicationService.RegisterRead(Bk9000Register.WatchdogAmsAds) != this.WatchdogAmsAds ||
                _adsCommunicationService.RegisterRead(Bk9000Register.LifeTimeAdsConnection) != BeckhoffBk9000.LiveTimeAdsConnetion)
            {
                throw new Exception("Table 100 register settings failed.");
            }
        }

        /// <summary>
        /// Sets the output behavior.
        /// </summary>
        /// <param name="output">The output.</param>
        public void SetOutputBehaviour(OutputBehaviour output)
        {
            // Any value other than OutputAsIs and ClearOutput leaves the register untouched.
            switch (output)
            {
                case OutputBehaviour.OutputAsIs:
                    this.SetAndCompareRegister(_outputAsIs);
                    break;
                case OutputBehaviour.ClearOutput:
                    this.SetAndCompareRegister(_clearOutput);
                    break;
            }
        }

        /// <summary>
        /// Sets the and compare register.
        /// </summary>
        /// <param name="outputBehaviour">The output behavior.</param>
        private void SetAndCompareRegister(byte[] outputBehaviour)
        {
            // Only the first two bytes of the register value are compared, in BitConverter order,
            // which puts the low byte first on a little-endian host.
            byte[] result = BitConverter.GetBytes(_adsCommunicationService.RegisterRead(Bk9000Register.OutputAtBusError));

            if (result[0] != outputBehaviour[0] ||
                result[1] != outputBehaviour[1])
            {
                // Writes only when the value differs, then reads it back once and throws if it
                // still differs.
                this.RemoveRegisterWriteProtection(_adsCommunicationService);
                _adsCommunicationService.RegisterWrite(Bk9000Register.OutputAtBusError, outputBehaviour);
                result = BitConverter.GetBytes(_adsCommunicationService.RegisterRead(Bk9000Register.OutputAtBusError));

                if (result[0] != outputBehaviour[0] ||
                    result[1] != outputBehaviour[1])
                {
                    throw new Exception("Table 0 register OutputAtBusError setting failed.");
                }
            }
        }
        #endregion BK9000 Register

        public bool GetClampType(ushort clampNo, out BusChannelType clampType, out BusDirection clampDirection)
        {
            lock (_adsCommunicationServiceAccessLock)
            {                
                // PostSubcomponentsInit treats a true result for the position after the last
                // configured clamp as an unconfigured clamp being present.
                return _adsCommunicationService.GetClampType(clampNo, out clampType, out clampDirection);
            }
        }

        #endregion LOCAL METHODS

        #region PARAMETERIZABLEBASE OVERRIDE

        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            IBeckhoffBuslink beckhoffBus = composable as IBeckhoffBuslink;

            if (beckhoffBus == null)
            {
                return;
            }

            // Two devices with enabled parents may not share an IP address; the strings are
            // compared exactly, and if either parent device is disabled the duplicate is accepted.
            if (this.IPAddress == beckhoffBus.IPAddress && IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
            {
                throw new DuplicateObjectException(UniqueID, composable.UniqueID, "Same IP address", Name, composable.Name);
            }
        }

        #endregion PARAMETERIZABLEBASE OVERRIDE

        #region IDeviceAddressHandling

        public string DeviceAddress 
        {
            // Same value as IPAddress; setting it only changes the stored address, not the
            // coupler.
            get { return IPAddress; }
            set { IPAddress = value; }
        }

        public DeviceConnectionType ConnectionType
        {
            get { return DeviceConnectionType.DeviceConnectionTypeEthernet; }
        }

        public bool CanScanForDeviceAddress
        {
            get { return false; }
        }

        public bool CanChangeDeviceAddress
        {
            get { return true; }
        }

        /// <summary>
        /// Writes the new address into the coupler's two address registers over the connection to
        /// the current address, then stores it in IPAddress; if any step throws, IPAddress keeps
        /// its old value.
        /// </summary>
        public void ChangeDeviceAddress(String newIpAddress)
        {
            lock (_adsCommunicationServiceAccessLock)
            {
                bool deleteService = false;
                try
                {
                    if (_adsCommunicationService == null) // Device not initialized, create temporary service
                    {
                        deleteService = true;
                        _adsCommunicationService = new AdsCommunicationService(IPAddress);
                        _adsCommunicationService.Open();
                    }

                    RemoveRegisterWriteProtection(_adsCommunicationService);

                    byte[] addrBytes = IpAddressToByteArray(newIpAddress);
                    // Each register takes two address parts. On a little-endian host, address
                    // a.b.c.d writes a + 256*b first and c + 256*d second.
                    _adsCommunicationService.RegisterWrite(Bk9000Register.IpAddress1And2, BitConverter.ToUInt16(addrBytes, 0));
                    _adsCommunicationService.RegisterWrite(Bk9000Register.IpAddress3And4, BitConverter.ToUInt16(addrBytes, 2));
                    IPAddress = newIpAddress;
                }
                finally
                {
                    // Only a service opened in this call is closed; a connection left open by
                    // initialisation stays open.
                    if (deleteService && _adsCommunicationService != null)
                    {
                        _adsCommunicationService.Close();
                        _adsCommunicationService = null;
                    }
                }
            }
        }

        public String[] GetAvailableDeviceAdresses()
        {
            throw new NotSupportedException();
        }

        private static byte[] IpAddressToByteArray(string ipAddress)
        {
            var addr = ipAddress.Split('.');

            // Anything other than exactly four dot-separated parts is rejected.
            if (addr.Length != 4)
            {
                throw new ArgumentException("Wrong IpAddress format '" + ipAddress + "'");
            }

            byte[] result = new byte[addr.Length];

            for (int i = 0; i < addr.Length; i++)
            {
                // Each part is converted through Int32 and then Byte, so a non-numeric part throws
                // FormatException and a value outside 0..255 throws OverflowException.
                result[i] = Convert.ToByte(Convert.ToInt32(addr[i]));
            }

            return result;
        }

        #endregion IDeviceAddressHandling
    }
}
