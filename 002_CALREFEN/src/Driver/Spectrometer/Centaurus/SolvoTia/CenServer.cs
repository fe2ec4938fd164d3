/*
 * Manages one connection to a Centaurus device and sends it device commands. The connection can
 * run over USB, LibUsb, TCP or a serial port. The constructor picks the transport and fills in a
 * missing COM port, and `Open` creates the matching `IDeviceComService` and registers the instance
 * in static maps. Those maps and `MapsLock` are shared by all instances, so a connection string
 * and port pair can be held by only one open instance at a time. `ExecuteCmd` runs each command
 * with retries and turns the device status byte into success or failure. The property, descriptor,
 * reconnect and connection-check helpers are all built on top of it.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Descriptor;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants;
using CALREFEN.Driver.Spectrometer.HardwareScan;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia {
    /// <summary>
    /// Every public operation except the static scanners needs a successful `Open` first. Until
    /// then `ComService` is null, so `ExecuteCmd` returns false and the timeout and
    /// transmission-unit properties read 0.
    /// </summary>
    public sealed class CenServer : ICenServer, IDisposable
    {
        private static readonly Dictionary<string, CenServer> USBMap = new Dictionary<string, CenServer>();
        private static readonly Dictionary<string, CenServer> LibUsbMap = new Dictionary<string, CenServer>();
        private static readonly Dictionary<string, CenServer> TcpMap = new Dictionary<string, CenServer>();
        private static readonly Dictionary<string, CenServer> MacMap = new Dictionary<string, CenServer>();
        private static readonly Dictionary<string, CenServer> LibRs232Map = new Dictionary<string, CenServer>();
        /// <summary>
        /// This lock guards all five static maps. `Open` and `Close` hold it for their whole check,
        /// open and register sequence, so a connection cannot be half-registered.
        /// </summary>
        private static readonly object MapsLock = new object();
        public const int DefaultUsbPortNumber = 0x4000;
        public const int DefaultTcpPortNumber = 5200;

        /// <summary>
        /// get mac address for a specific ip address
        /// </summary>
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        public static extern UInt32 SendARP(UInt32 destIp, UInt32 srcIp, [Out] byte[] pMacAddr, ref int phyAddrLen);



        /// <summary>
        /// Enable or disable MAC address check during connection
        /// </summary>
        public bool VerifyMacAddress { get; set; } = true;
        
        /// <summary>
        /// Unsupported connection types are rejected before any state is set. With `open` left
        /// true, the constructor opens the connection at once and any failure from `Open` escapes
        /// the constructor. Pass false to set `VerifyMacAddress`, the baud rates or the timeout
        /// first.
        /// </summary>
        public CenServer(DeviceConnectionType connectionType, string connectionString, bool open = true, int portNumber = 0) {
            if (connectionType != DeviceConnectionType.Tcp &&
                connectionType != DeviceConnectionType.RS232 &&
                connectionType != DeviceConnectionType.SolvoTiaRS232 &&
                connectionType != DeviceConnectionType.Usb &&
                connectionType != DeviceConnectionType.LibUsb) {
                throw new ArgumentException("Connection type not supported".Localize());
            }

            // A USB connection string that `LibUsbHelper` can resolve is switched to LibUsb. From
            // then on the instance uses the LibUsb map and transport, not the helper-provided USB
            // service.
            if (connectionType == DeviceConnectionType.Usb) {
                if (IsDeviceLibUsb(connectionString)) {
                    connectionType = DeviceConnectionType.LibUsb;
                }
            }

            ConnectionType = connectionType;
            ConnectionString = connectionString;
            // Both baud rates start at 115200. They only reach the plain RS232 transport, which
            // copies them when `Open` builds it, so change them before opening.
            BaudrateInitial = 115200;
            BaudrateWork = 115200;

            //
            // check for serial connection
            //
            if (string.IsNullOrEmpty(ConnectionString)) {
                // With no connection string, a serial connection takes the first port found by the
                // matching scanner. If the scan finds nothing, the constructor throws. Non-serial
                // types keep the empty string, and a TCP connection will then fail in `Open`.
                if (connectionType == DeviceConnectionType.SolvoTiaRS232 || connectionType == DeviceConnectionType.RS232) {
                    if (connectionType == DeviceConnectionType.SolvoTiaRS232) {
                        ConnectionString = ScanRs232Connections().FirstOrDefault();
                    }
                    else {
                        ConnectionString = Rs232DeviceComService.ScanConnections().FirstOrDefault();
                    }

                    if (string.IsNullOrEmpty(ConnectionString)) {
                        throw new NotInitializedException("Unknown COM port");
                    }
                }
            }

            // For serial types whose connection string is longer than three characters, the port
            // number is parsed from everything after the first three characters. For example,
            // "COM12" gives 12 and the `portNumber` argument is ignored. Every other case keeps
            // the argument as given.
            PortNumber = connectionType is not DeviceConnectionType.SolvoTiaRS232 and not DeviceConnectionType.RS232 || ((ConnectionString?.Length ?? 0) <= 3) ? portNumber : Convert.ToInt32(ConnectionString.Substring(3));

            if (open) {
                Open();
            }
        }


        /// <summary>
        /// Any exception from the lookup counts as "not a LibUsb device", so detection never stops
        /// construction.
        /// </summary>
        private bool IsDeviceLibUsb(string connectionString) {
            try {
                return LibUsbHelper.FindDevice(connectionString) != null;
            }
            catch (Exception) {
                return false;
            }
        }


        public DeviceConnectionType ConnectionType { get; private set; }

        public string ConnectionString { get; private set; }

        public string MacAddr { get; private set; }

        public int PortNumber { get; private set; }

        public IDeviceComService ComService { get; private set; }

        /// <summary>
        /// This passes straight through to the transport. Before `Open`, or after `Close`, reads
        /// return 0 and writes are silently dropped.
        /// </summary>
        public int TimeoutMs {
            get => this.ComService?.TimeoutMs ?? 0;
            set {
                if (this.ComService != null) {
                    this.ComService.TimeoutMs = value;
                }
            }
        }

        /// <summary>
        /// Like `TimeoutMs`, this applies only while a transport exists. A value set before `Open`
        /// is lost.
        /// </summary>
        public int MaximumTransmissionUnit {
            get => this.ComService?.MaximumTransmissionUnit ?? 0;
            set {
                if (this.ComService != null) {
                    this.ComService.MaximumTransmissionUnit = value;
                }
            }
        }

        public int BaudrateInitial { get; set; }
        public int BaudrateWork { get; set; }

        public bool IsOpen => this.ComService?.IsOpen ?? false;


        /// <summary>
        /// This throws `AlreadyInUseException` if the key is already registered,
        /// `CommunicationException` if the transport cannot open, and `CommunicationException` on a
        /// MAC conflict. The instance is added to a map only after the transport's `Open` returns
        /// true, so a failed attempt leaves the maps untouched and can be retried.
        /// </summary>
        public void Open() {
            // lock here to prevent race condition with same port is opening in anotehr thread.
            // resulting in double entry in static MAP collections.
            lock (MapsLock) {
                switch (this.ConnectionType) {
                    case DeviceConnectionType.Usb: {
                        // The in-use check builds its key from the port number as it is at this
                        // point, before a zero port is replaced with the default.
                        if (USBMap.ContainsKey(this.ConnectionString + PortNumber)) {
                            throw new AlreadyInUseException("Connection already in use".Localize());
                        }
                        else {
                            // Port 0 means "not given" and is replaced with 0x4000 (16384). The
                            // map entry added later uses this replaced value.
                            if (this.PortNumber == 0) {
                                this.PortNumber = DefaultUsbPortNumber;
                            }

                            // Plain USB and SolvoTia serial transports come from the
                            // `ICenServerHelper` service that the framework resolves. TCP, LibUsb
                            // and plain RS232 transports are built directly.
                            this.ComService = Framework.Create<ICenServerHelper>().GetUsbConnection();
                        }

                        break;
                    }
                    case DeviceConnectionType.Tcp: {
                        if (string.IsNullOrEmpty(this.ConnectionString)) {
                            throw new CommunicationException("IP address not specified".Localize());
                        }
                        else {
                            if (TcpMap.ContainsKey(this.ConnectionString + PortNumber)) {
                                throw new AlreadyInUseException("Connection already in use".Localize());
                            }
                            else {
                                if (this.PortNumber == 0) {
                                    this.PortNumber = DefaultTcpPortNumber;
                                }

                                // check MAC address to check for double usage
                                if (this.VerifyMacAddress && CheckMacAddress(this.ConnectionString, out bool _, out string macAddr)) {
                                    this.MacAddr = macAddr;

                                    if (macAddr != null) // remark 01.02.2019: Not sure if this check is really needed
                                    {
                                        // Reopening the same instance is allowed, because a
                                        // conflict is raised only when the MAC-and-port key
                                        // belongs to a different `CenServer`. If the ARP lookup
                                        // fails or verification is off, this check is skipped and
                                        // only a warning is logged.
                                        if (MacMap.ContainsKey(macAddr + PortNumber)) {
                                            if (MacMap[macAddr + PortNumber] != this)
                                            {
                                                throw new CommunicationException("MAC address conflict".Localize());
                                            }
                                        }
                                    }
                                }
                                else {
                                    Logger.Warning("Didn't determine MAC address of '" + this.ConnectionString + "'");
                                }

                                // This is a fresh transport on each `Open`. `Close` disposes the
                                // previous one, so transports are never reused.
                                this.ComService = new TcpDeviceComService();
                            }
                        }

                        break;
                    }
                    case DeviceConnectionType.LibUsb: {
                        if (LibUsbMap.ContainsKey(this.ConnectionString + this.PortNumber)) {
                            throw new AlreadyInUseException("Connection already in use".Localize());
                        }
                        else {
                            if (this.PortNumber == 0) {
                                this.PortNumber = DefaultUsbPortNumber;
                            }

                            this.ComService = new LibUsbDeviceComService();
                        }

                        break;
                    }
                    case DeviceConnectionType.RS232:
                    case DeviceConnectionType.SolvoTiaRS232: {
                        if (LibRs232Map.ContainsKey(this.ConnectionString + PortNumber)) {
                            throw new AlreadyInUseException("Connection already in use".Localize());
                        }
                        else {
                            if (this.ConnectionType == DeviceConnectionType.SolvoTiaRS232) {
                                this.ComService = Framework.Create<ICenServerHelper>().GetRs232Connection();
                            }
                            else {
                                this.ComService = new Rs232DeviceComService {
                                    BaudrateInitial = BaudrateInitial,
                                    BaudrateWork = BaudrateWork
                                };
                            }
                        }

                        break;
                    }
                    default:
                        throw new CommunicationException(string.Format("Connection type {0} not supported".Localize(), this.ConnectionType));
                }

                // The transport receives the possibly defaulted port. On failure the transport is
                // dropped, and serial errors show the port modulo 100. For example, port 12 is
                // reported as "COM12".
                if (this.ComService.Open(this.ConnectionString, this.PortNumber) == false) {
                    this.ComService = null;
                    if (this.ConnectionType == DeviceConnectionType.RS232 ||
                        this.ConnectionType == DeviceConnectionType.SolvoTiaRS232) {
                        throw new CommunicationException(string.Format("Cannot connect to COM{0}".Localize(), this.PortNumber % 100));
                    }
                    else {
                        throw new CommunicationException(string.Format("Cannot connect to the device '{0}' with port {1:X}h".Localize(),
                            this.ConnectionString,
                            this.PortNumber));
                    }
                }

                // put into maps
                switch (this.ConnectionType) {
                    case DeviceConnectionType.Usb:
                        USBMap.Add(this.ConnectionString + PortNumber, this);
                        break;

                    case DeviceConnectionType.Tcp:
                        // A TCP connection is registered twice, by connection string and by MAC
                        // address, when a MAC address is known. `Close` removes both entries.
                        TcpMap.Add(this.ConnectionString + PortNumber, this);

                        // remark 01.02.2019: Not sure if this check is really needed
                        if (!string.IsNullOrEmpty(this.MacAddr)) {
                            MacMap.Add(this.MacAddr + PortNumber, this);
                        }

                        break;

                    case DeviceConnectionType.RS232:
                    case DeviceConnectionType.SolvoTiaRS232:
                        LibRs232Map.Add(this.ConnectionString + PortNumber, this);
                        break;

                    case DeviceConnectionType.LibUsb:
                        LibUsbMap.Add(this.ConnectionString + PortNumber, this);
                        break;
                }
            }
        }


        /// <summary>
        /// This unregisters the instance, then clears `ConnectionType`, `ConnectionString` and
        /// `PortNumber`. The cleared values mean a later `Open` on this instance fails unless they
        /// are restored, which is what `Reconnect` does. It returns false when no transport was
        /// open, so calling it again, for example from `Dispose`, returns false.
        /// </summary>
        public bool Close() {
            lock (MapsLock) {
                // remove from maps
                switch (this.ConnectionType) {
                    case DeviceConnectionType.Usb: {
                        USBMap.Remove(this.ConnectionString + PortNumber);
                        break;
                    }
                    case DeviceConnectionType.Tcp: {
                        TcpMap.Remove(this.ConnectionString + PortNumber);

                        // remark 01.02.2019: Not sure if this check is really needed
                        if (!string.IsNullOrEmpty(this.MacAddr)) {
                            MacMap.Remove(this.MacAddr + PortNumber);
                        }

                        break;
                    }
                    case DeviceConnectionType.RS232:
                    case DeviceConnectionType.SolvoTiaRS232: {
                        LibRs232Map.Remove(this.ConnectionString + PortNumber);
                        break;
                    }
                    case DeviceConnectionType.LibUsb: {
                        LibUsbMap.Remove(this.ConnectionString + PortNumber);
                        break;
                    }
                }

                // close connection
                this.ConnectionType = DeviceConnectionType.Unknown;
                // The map keys above were built before these fields were cleared. Doing it in the
                // other order would make the `Remove` calls miss.
                this.ConnectionString = string.Empty;
                this.PortNumber = 0;

                // When there is no transport, the map entries and connection fields are still
                // cleared.
                if (this.ComService == null) {
                    return false;
                }
                this.ComService.Close();
                (this.ComService as IDisposable)?.Dispose();
                this.ComService = null;
            }

            return true;
        }

        /// <summary>
        /// This is a blocking reconnect. It sleeps first, closes, restores the saved connection
        /// parameters and retries `Open` once per second until it succeeds or `timeoutReconnectMs`
        /// has elapsed. Outside bootloader mode, 3000 ms are added to the initial wait. For
        /// example, `waitTimeBeforeReconnectMs` = 2000 gives a 5000 ms sleep, and a negative total
        /// is clamped to 0. The reconnect timeout counts only from after that wait.
        /// </summary>
        public bool Reconnect(int timeoutReconnectMs, bool checkConnectionAfter, bool reconnectInBootloaderMode, int waitTimeBeforeReconnectMs) {
            // wait (if not probe) to give the device time to reboot.
            // note: timeout will be added afterwards
            Thread.Sleep(System.Math.Max(reconnectInBootloaderMode ? waitTimeBeforeReconnectMs : waitTimeBeforeReconnectMs + 3000, 0));

            // keep values
            var connectionType = this.ConnectionType;
            // The saved values have to be read before `Close`, because `Close` wipes them.
            var connectionString = this.ConnectionString;
            var portNumber = this.PortNumber;

            // The extra 500 ms pause happens only when a live transport was actually closed.
            bool wasClosed = Close();

            if (wasClosed) {
                Thread.Sleep(500);
            }

            // restore connection parameters before opening connection
            this.ConnectionType = connectionType;
            this.ConnectionString = connectionString;
            this.PortNumber = portNumber;

            // The stopwatch starts after the close and pause, so `timeoutReconnectMs` bounds only
            // the `Open` attempts.
            var sw = new Stopwatch();
            sw.Start();

            // reconnect
            bool success = false;
            var i = 0;
            // This is a do-while loop, so at least one attempt is made even with a zero timeout.
            // Each attempt is preceded by a 1000 ms sleep, and every failure is logged with its
            // attempt index and elapsed time.
            do {
                Thread.Sleep(1000);
                try {
                    Open();
                    success = true;
                }
                catch (Exception ex) {
                    Logger.Warning($"Reconnect try {i}: {ex.Message}, {this.ConnectionString}, elapsed time: {sw.ElapsedMilliseconds} ms");
                }
                finally {
                    i++;
                }
            }
            while (!success && (sw.ElapsedMilliseconds < timeoutReconnectMs));

            // log
            if (success) {
                Logger.Information("Reconnection done successfully " + this.ConnectionString, true);
            }
            else {
                Logger.Warning($"Error reconnect {this.ConnectionString} ({timeoutReconnectMs} ms)");
            }

            // check communication
            if (success & checkConnectionAfter) {
                // The connection check reuses the reconnect timeout as its own budget, so the
                // worst case is about twice `timeoutReconnectMs`.
                success = CheckConnection(timeoutReconnectMs);
            }

            return success;
        }




        /// <summary>
        /// This polls the device with `GetCanAddressesCmd` (destination 0xFF) until it reports at
        /// least one address or the timeout elapses. It waits 500 ms between attempts. An executed
        /// command with an empty address list counts as a failure. Any exception ends the check at
        /// once with false.
        /// </summary>
        public bool CheckConnection(int timeoutReconnectMs) {
            var cmd = new GetCanAddressesCmd { DestAddr = 0xFF };
            bool success = false;
            bool executed = false;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            // `executed` keeps the result of the last attempt only. It selects which warning is
            // logged below, and only the "not executed" warning includes the command status.
            do {
                try {
                    executed = ExecuteCmd(cmd);
                    success = executed;
                    if (success) {
                        if (cmd.Addresses == null || cmd.Addresses.Length == 0) {
                            success = false;
                        }
                    }

                    if (!success) {
                        Thread.Sleep(500);
                    }
                }
                catch (Exception ex) {
                    Logger.Warning("Error finding components after reconnect " + this.ConnectionString + " (" + ex.Message + ")");
                    return false;
                }
            }
            while (!success && (sw.ElapsedMilliseconds < timeoutReconnectMs));

            // log
            if (success) {
                // The addresses are sorted in place and logged as two-digit hex values joined by
                // "/". For example, 2 and 10 appear as "02h/0Ah".
                cmd.Addresses.Sort();
                Logger.Information($"Found components after reconnect: {string.Join("/", cmd.Addresses.Select(xx => $"{xx:X02}h"))} ({this.ConnectionString})", true);
            }
            else {
                if (executed) {
                    Logger.Warning($"Error finding components after reconnect {this.ConnectionString} ({timeoutReconnectMs} ms)");
                }
                else {
                    Logger.Warning($"Error finding components after reconnect {cmd.StatusAsEnum} {this.ConnectionString} ({timeoutReconnectMs} ms)");
                }
            }

            return success;
        }

        /// <summary>
        /// Execute command.
        /// </summary>
        /// <param name="cmd">The command to execute.</param>
        /// <returns>True if command succeeded. False otherwise (timeout). No exception is thrown if timeout is reached.</returns>
        public bool ExecuteCmd(Commands.IDeviceCmd cmd) {

            // With no open transport, the command is not sent and false is returned without
            // logging.
            if (ComService == null) {
                return false;
            }
            uint retry = 0;
            bool isSuccess;
            int status;

            // Each attempt calls `PreExecution` before sending and `PostExecution` after.
            // `PostExecution` receives `isSuccess` by reference and the attempt number, so it can
            // overrule the transport result and with it the retry decision. At most
            // `MaxRetryCount` + 1 attempts are made. For example, `MaxRetryCount` = 3 allows tries
            // 1 to 4, matching the "try n of 4" log.
            do {
                cmd.PreExecution();

                try {
                    isSuccess = ComService.ExecuteCmd(cmd);
                }
                catch (NullReferenceException) {
                    // A `NullReferenceException` from the transport, such as when the connection
                    // is closed during the call, ends the command with false and no further
                    // retries.
                    return false;
                }

                retry += 1;

                // error case
                if (!isSuccess) {
                    string message = $"Timeout ({cmd.TimeoutMs} ms) during command '{cmd}' (CmdNr 0x{cmd.CmdNr:X2}, CmdSubNr 0x{cmd.CmdSubNr:X2}, Addr 0x{cmd.DestAddr:x}, DevId {cmd.DeviceId}), IF: {this.ConnectionString}";

                    // The "try n of m" suffix is added only when more than one retry is
                    // configured.
                    if (cmd.MaxRetryCount > 1u) {
                        message += $" -> try {retry} of {cmd.MaxRetryCount + 1u}";
                    }

                    Logger.Warning(message);
                    (cmd as DeviceCmdBase).Status = (int)DeviceCmdBase.Status_Internal.DeviceStatus_ProtocolTimout;
                }
                // success case
                else if (retry > 1u) {
                    Logger.Information($"Retry {retry} of {cmd.MaxRetryCount + 1u} without timeout for command '{cmd}' (CmdNr 0x{cmd.CmdNr:X2}, CmdSubNr 0x{cmd.CmdSubNr:X2}, Addr 0x{cmd.DestAddr:x}, DevId {cmd.DeviceId}), IF: {this.ConnectionString}", true);
                }

                // Failed attempts have already set the status to the protocol-timeout value before
                // this call, so `PostExecution` sees that status.
                cmd.PostExecution(ref isSuccess, retry);
            }
            while (!isSuccess && (retry <= cmd.MaxRetryCount));

            // check for device error code
            status = cmd.Status & 255;
            // Only the low byte of the status is checked here, and only after a successful
            // transfer, because a timeout already returns false.
            if (isSuccess && status != 0) {
                // Codes 1 and 127 make the command fail. Any other nonzero code is treated as
                // informational unless the grave-error bits are set.
                bool infoMessage = (status != 1) && (status != 127); // not general error and not busy
                if (infoMessage) {
                    // 61440 is 0xF000, the top four bits of a 16-bit status. For example, status
                    // 0x0005 stays successful and is logged as information, while 0x1005 is turned
                    // into a failure and logged as a warning.
                    isSuccess = (cmd.Status & 61440) == 0;  // grave errors, perform actions concerning (sensor offline, hardware error, version unsupported)
                }
                else {
                    isSuccess = false;
                }
                var message = $"Error 0x{cmd.Status:X} ({cmd.StatusAsEnum}) during command {cmd} (CmdNr 0x{cmd.CmdNr:x}, CmdSubNr 0x{cmd.CmdSubNr:x}, Addr 0x{cmd.DestAddr:x}, DevId {cmd.DeviceId}), IF: {this.ConnectionString}";

                if (isSuccess && infoMessage) {
                    Logger.Information(message, false);
                }
                else {
                    Logger.Warning(message);
                }
            }

            return isSuccess;
        }


        /// <summary>
        /// This returns the connection strings found for one transport type. An unsupported type
        /// throws `ArgumentException`. USB and SolvoTia serial scan failures are logged and yield
        /// an empty list, while the Ethernet scan has no such catch.
        /// </summary>
        public static List<string> ScanConnections(DeviceConnectionType deviceConnectionType) {
            List<string> lstDevices;

            switch (deviceConnectionType) {
                case DeviceConnectionType.Usb:
                    lstDevices = ScanUsbConnections();
                    if (lstDevices.Count > 0) {
                        // The pause happens only when USB devices were found. It is 5000 ms on
                        // machines with two or fewer processors and 1000 ms otherwise.
                        Thread.Sleep(Environment.ProcessorCount <= 2 ? 5000 : 1000);
                    }
                    break;
                case DeviceConnectionType.Tcp:
                    lstDevices = ScanEthernetConnections();
                    break;
                case DeviceConnectionType.LibUsb:
                    lstDevices = LibUsbDeviceComService.ScanConnections();
                    break;
                case DeviceConnectionType.RS232:
                    lstDevices = Rs232DeviceComService.ScanConnections();
                    break;
                case DeviceConnectionType.SolvoTiaRS232:
                    lstDevices = ScanRs232Connections();
                    break;
                default:
                    throw new ArgumentException("Device connection type not supported".Localize());
            }
            return lstDevices;
        }

        /// <summary>
        /// The file is written only when the profile contains data. Otherwise nothing is saved and
        /// false is returned.
        /// </summary>
        public bool GetDeviceProfileAsOscx(byte addr, string path) {
            bool success = false;

            var profile = GetDeviceProfile(addr);

            if (NamedByteData.HasData(profile)) {
                profile.Save(path);
                success = true;
            }

            return success;
        }

        /// <summary>
        /// This reads the device-profile entry from the calibration-data service at the given
        /// address. It returns the first returned property's value as `NamedByteData`. The result
        /// is null if the command fails, returns nothing, or the value is of another type.
        /// </summary>
        public NamedByteData GetDeviceProfile(byte addr) {
            var cmd = new DevicePropertyCmd();
            cmd.DestAddr = addr;
            cmd.DeviceId = 0;
            cmd.ServiceID = DevicePropertyDefinitions.ServiceIds.CalibrationData;
            cmd.EntryNumber = DevicePropertyDefinitions.CalibrationDataDefinitions.Entry.DeviceProfile;

            if (ExecuteCmd(cmd)) {
                var props = cmd.DeviceProperties;

                if (props != null && props.Count > 0) {
                    return props[0].Value as NamedByteData;
                }
            }

            return null;
        }

        /// <summary>
        /// This reads every descriptor in one broadcast request with a 10 s timeout, and returns a
        /// clone so later changes do not affect the command's collection. The result of
        /// `ExecuteCmd` is not checked, so whatever descriptors the command collected are used. The
        /// method returns null when there are none, and the count output then stays 0.
        /// </summary>
        public PropertyCollection LoadCopyOfDescriptors(byte address, out int countMissingAndInvalidDescriptors, out List<string> namesOfInvalidDescriptors) {
            countMissingAndInvalidDescriptors = 0;

            var cmd = new ReadDescriptorCmd {
                DestAddr = address,
                DeviceId = 0,
                DescriptorId = ReadDescriptorCmd.BroadcastDescriptorId,
                EntryNumber = ReadDescriptorCmd.BroadcastEntryNumber,
                TimeoutMs = 10000
            };

            ExecuteCmd(cmd);

            namesOfInvalidDescriptors = cmd.NamesOfInvalidDescriptors;

            if (cmd.Descriptors != null && cmd.Descriptors.Count > 0) {
                // Invalid descriptors count as missing along with those never received. For
                // example, 20 expected, 18 received and 1 invalid gives 3.
                var missingDescriptorCount = cmd.ExpectedDescriptorCount - cmd.Descriptors.Count + cmd.InvalidDescriptorCount;
                countMissingAndInvalidDescriptors = missingDescriptorCount;

                return cmd.Descriptors.Clone();
            }

            return null;
        }

        /// <summary>
        /// This broadcasts a read of all entries of one service with a 10 s timeout. It returns a
        /// clone of the collected properties, or null when the command collected none, whatever
        /// `ExecuteCmd` returned.
        /// </summary>
        public PropertyCollection LoadCopyOfDeviceProperties(byte address, ushort serviceId) {
            var cmd = new DevicePropertyCmd {
                DestAddr = address,
                DeviceId = 0,
                ServiceID = serviceId,
                IsSetCmd = false,
                EntryNumber = DevicePropertyDefinitions.CalibrationDataDefinitions.Entry.BroadcastAllEntryNumber,
                TimeoutMs = 10000
            };

            // The success flag is ignored, and the outcome is judged only by the collected
            // properties.
            ExecuteCmd(cmd);

            if (cmd.DeviceProperties != null && cmd.DeviceProperties.Count > 0) {
                return cmd.DeviceProperties.Clone();
            }
            return null;
        }

        /// <summary>
        /// This writes properties in three commands: lock the service, write the properties, then
        /// commit them with an update command. Any failure is raised as a `DataServiceException`
        /// whose message shows the low status byte in hex.
        /// </summary>
        public void UpdateDeviceProperties(byte address, ushort serviceId, PropertyCollection updatedProperties) {
            // lock access to properties of current device 
            var devicePropertyLockCmd = new DevicePropertyLockCmd {
                DestAddr = address,
                IsSetCmd = true,
                ServiceID = serviceId,
                Lock = 1,
                MaxRetryCount = 3
            };

            // If locking fails, the method throws before the try block, so no unlock is sent.
            if (!ExecuteCmd(devicePropertyLockCmd)) {
                throw new DataServiceException(string.Format("Error locking device properties: {0:X}", devicePropertyLockCmd.Status & 255));
            }

            // Once the lock is held, the finally block always sends an unlock, whether the write
            // and update succeed or fail. The unlock's own result is ignored.
            try {
                var devicePropertyCmd = new DevicePropertyCmd {
                    DestAddr = address,
                    IsSetCmd = true,
                    ServiceID = serviceId,
                    DeviceProperties = updatedProperties
                };

                if (!ExecuteCmd(devicePropertyCmd)) {
                    throw new DataServiceException(string.Format("Error writing device properties: {0:X}", devicePropertyCmd.Status & 255));
                }

                var devicePropertyUpdateCmd = new DevicePropertyUpdateCmd {
                    DestAddr = address,
                    IsSetCmd = true,
                    ServiceID = serviceId
                };

                if (!ExecuteCmd(devicePropertyUpdateCmd)) {
                    throw new DataServiceException(string.Format("Error updating device properties: {0:X}", devicePropertyUpdateCmd.Status & 255));
                }
            }
            catch (Exception ex) {
                // Other exception types are wrapped so callers see only `DataServiceException`. An
                // existing one is rethrown unchanged to keep its status message.
                if (!(ex is DataServiceException)) {
                    throw new DataServiceException("Error writing device properties".Localize(), default, ex);
                }

                throw;
            }
            finally {
                // unlock
                devicePropertyLockCmd.IsSetCmd = true;
                devicePropertyLockCmd.Lock = 0;

                ExecuteCmd(devicePropertyLockCmd);
            }
        }






        /// <summary>
        /// This bundles one IP address to probe with the list that collects found devices. The list
        /// is stored by reference, so entries added through it are visible to whoever passed it in.
        /// </summary>
        internal class WorkerArg {
            /// <summary>
			/// The IP to check
			/// </summary>
			internal uint Ip2Check { get; set; }

            /// <summary>
			/// List of IP addresses to scan
			/// </summary>
			internal List<DeviceEntity> IpAddresses { get; set; }

            /// <summary>
			/// ctor here to prevent missing default ctor error
			/// </summary>
			internal WorkerArg(ref List<DeviceEntity> ipAddresses, UInt32 ip) {
                // Although the parameter is passed by `ref`, only the list reference is kept, and
                // the constructor does not reassign the caller's variable.
                this.IpAddresses = ipAddresses;
                this.Ip2Check = ip;
            }
        }

        /// <summary>
        /// used to collect information about found devices
        /// </summary>
        internal class DeviceEntity {
            /// <summary>
            /// Current IP address of device.
            /// </summary>
            internal uint IpAddress { get; set; }

            /// <summary>
            /// MAC address of device.
            /// </summary>
            internal byte[] MacAddress { get; set; }

            /// <summary>
            /// This holds a discovered device's IP address as a packed `uint` and its raw MAC
            /// bytes.
            /// </summary>
            internal DeviceEntity(uint ipAddress, byte[] macAddress) {
                this.IpAddress = ipAddress;
                this.MacAddress = macAddress;
            }

            /// <summary>
            /// This formats the IP address, a tab, and the first six MAC bytes as dash-separated
            /// hex. It needs `MacAddress` to hold at least six bytes.
            /// </summary>
            internal string ToString() {
                System.Net.IPAddress addresses = new System.Net.IPAddress(this.IpAddress);
                return addresses?.ToString() + "\t (" + System.BitConverter.ToString(this.MacAddress, 0, 6) + ")";
            }

            /// <summary>
            /// This orders entries by the numeric value of the packed IP address. The order follows
            /// the `uint`'s byte layout, which is not necessarily dotted-decimal order.
            /// </summary>
            internal static int Comparison(DeviceEntity x, DeviceEntity y) {
                return x.IpAddress.CompareTo(y.IpAddress);
            }
        }

        /// <summary>
        /// Exceptions from the helper service are logged and turned into an empty list, so scanning
        /// never throws for USB.
        /// </summary>
        private static List<string> ScanUsbConnections() {
            try {
                return Framework.Create<ICenServerHelper>().UsbConnections();
            }
            catch (Exception ex) {
                Logger.Warning(ex.Message);
                return new List<string>();
            }
        }

        /// <summary>
        /// This has the same error handling as the USB scan, applied to the SolvoTia serial ports.
        /// </summary>
        private static List<string> ScanRs232Connections() {
            try {
                return Framework.Create<ICenServerHelper>().Rs232Connections();
            }
            catch (Exception ex) {
                Logger.Warning(ex.Message);
                return new List<string>();
            }
        }

        /// <summary>
        /// Only devices whose hardware ID matches the MCS600 pattern are returned, and the result
        /// is reduced to their IP address strings. Exceptions from the scan propagate.
        /// </summary>
        private static List<string> ScanEthernetConnections() {
            return HardwareAutoScan.ScanInterfaces(SpectrometerDeviceBase.HardwareUidPatternMcs600, false).Select(dev => dev.DeviceIPAddress).ToList();
        }

        /// <summary>
        /// This returns the text between the first "[" and the next "]". For example, "Device [ABC]
        /// x" has "[" at index 7, the search starts at 8, "]" is found 3 characters later, and the
        /// result is "ABC". It returns an empty string when either bracket is missing.
        /// </summary>
        public static string GetShortName(string name) {
            string shortName = string.Empty;
            int start = name.IndexOf('[');
            if (start >= 0) {
                start++;
                // `end` is relative to `start`, which is why it can be used directly as the
                // substring length.
                var end = name.Substring(start).IndexOf(']');
                if (end >= 0) {
                    shortName = name.Substring(start, end);
                }
            }

            return shortName;
        }

        /// <summary>
        /// `Dispose` only closes the connection. Repeated calls are harmless, and every call after
        /// the first returns false from `Close`.
        /// </summary>
        public void Dispose() {
            Close();
        }

        /// <summary>
        /// Verify if IP address is persent and check MAC address for Centaurus devices.
        /// </summary>
        /// <param name="ipAddress">The IP address to verify.</param>
        /// <param name="isCentaurus">Output Set to true if target device is a Centaurus device.</param>
        /// <param name="macAddr">Output MAC address.</param>
        /// <returns>True if successfull. False otherwise.</returns>
        private static bool CheckMacAddress(string ipAddress, out bool isCentaurus, out string macAddr) {
            // An unparseable address throws here, before the try block, so it reaches the caller
            // instead of being swallowed.
            uint destIp = ConvertIpStringToIpNumber(ipAddress);
            var success = false;
            isCentaurus = false;
            macAddr = null;

            try {
                var macAddress = new byte[6];
                var len = macAddress.Length;

                // `SendARP` returns 0 (NO_ERROR) when it resolves the address. `len` tells it how
                // many bytes the buffer holds.
                success = (SendARP(destIp, 0, macAddress, ref len) == 0);
                if (success) {
                    // Centaurus devices uses the mac address 00-20-0d-fb:xx:xx
                    if (macAddress[0] == 0x00 && macAddress[1] == 0x20 && macAddress[2] == 0x0d && macAddress[3] == 0xfb) {
                        isCentaurus = true;
                    }
                    // The MAC address is formatted as six uppercase hex pairs joined by dashes.
                    // This string, plus the port, forms the `MacMap` key.
                    macAddr = BitConverter.ToString(macAddress);
                }
            }
            catch { }
            // Any exception from the native call or the formatting is swallowed, and `success`
            // then keeps whatever value it last had.
            return success;
        }

        /// <summary>
        /// The address bytes are taken in their network order and packed into a `uint`, so its
        /// in-memory layout keeps the octets in the order `SendARP` receives them. Invalid text
        /// throws `ArgumentException`.
        /// </summary>
        public static uint ConvertIpStringToIpNumber(string ipString) {
            if (!IPAddress.TryParse(ipString, out var addr)) {
                throw new ArgumentException("Invalid IPAddress.");
            }
            return BitConverter.ToUInt32(addr.GetAddressBytes(), 0);
        }
    }
}
