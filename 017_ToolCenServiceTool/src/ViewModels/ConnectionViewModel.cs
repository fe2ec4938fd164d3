/*
 * Holds the tool's single connection to a spectrometer device and the state the UI binds to:
 * connection type, hostname, CAN addresses and device ID. ToggleConnectDisconnect picks the
 * transport from the hostname and a USB scan, opens a CenServer, and on success asks
 * MainWindowViewModel to refresh. Disconnect resets the other panels and closes the server. Most
 * properties are plain auto-properties that raise no change events, so each method that changes
 * state calls OnPropertyChanged itself for the names that depend on it. ScanAddress only fills
 * Hostname and does nothing while connected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CALREFEN.Common.Logging;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;
using Tool.CenServiceTool.Commands;


namespace Tool.CenServiceTool.ViewModels
{
    /// <summary>
    /// Main ViewModel that is presenting a connection to a device.
    /// </summary>
    public sealed class ConnectionViewModel : ViewModelBase
    {
        private DelegateCommand _connectCommand;
        private DelegateCommand _refreshCommand;
        private DelegateCommand _scanAddressCommand;

        // Singleton members
        private static ConnectionViewModel _current;

        /// <summary>
        /// Hostname saved when switching to USB and put back when switching to TCP, so an IP typed
        /// in TCP mode survives a switch to USB and back.
        /// </summary>
        private string _latestIpAddress;
        private const byte DefaultDeviceId = 1;

        // Interface members

        /// <summary>
        /// The current connection object
        /// </summary>
        public CenServer CentaurusServer { get; private set; }

        /// <summary>
        /// Type of connection with the Device.
        /// </summary>
        public DeviceConnectionType ConnectionType { get; private set; }

        /// <summary>
        /// Target CAN address for commands; set from the selected CanAddresses entry or from the
        /// first address a query returns.
        /// </summary>
        public byte DeviceAddress { get; set; }

        public byte DeviceId { get; set; }

        /// <summary>
        /// Last non-empty address list from RefreshCanAddresses; a query that finds no addresses
        /// leaves it unchanged.
        /// </summary>
        public byte[] AvailableDeviceAddresses { get; private set; }

        /// <summary>
        /// False while connected, so the type cannot be changed under an open server.
        /// </summary>
        public bool CanSwitchConnectionType { get; private set; }

        /// <summary>
        /// Ethernet Device Hostname or IP Address
        /// </summary>
        public string Hostname { get; set; }


        /// <summary>
        /// In USB mode a name longer than 20 characters shows only its last 20, e.g. a 25-character
        /// name shows characters 6 to 25; TCP hostnames show in full. Writing goes straight to
        /// Hostname.
        /// </summary>
        public string ViewedHostname
        {
            get
            {
                if ((IsUsbConnection) && (!string.IsNullOrEmpty(Hostname)))
                {
                    if (Hostname.Length > 20)
                        return Hostname.Substring(Hostname.Length - 20);
                }   

                return Hostname;
            }
            set => Hostname = value; 
        }


        /// <summary>
        /// Built fresh on each read, so the view sees changes only after
        /// OnPropertyChanged("CanAddresses"); empty while disconnected. Each entry is hex plus
        /// type, e.g. 0x21 gives "21 (Device (ePC))".
        /// </summary>
        public ObservableCollection<string> CanAddresses
        {
            get
            {
                var list = new ObservableCollection<string>();

                if (ConnectionState)
                    if (AvailableDeviceAddresses != null)
                    {
                        foreach (var address in AvailableDeviceAddresses)
                            list.Add(string.Format("{0:X} ({1})", address, AddressType(address)));
                    }

                return list;
            }
        }

        public string CurrentCanAddress
        {
            get => !ConnectionState ? "" : string.Format("{0:X} ({1})", DeviceAddress, AddressType(DeviceAddress));
            // Parses the hex before the first space, so "C0 (Lamp)" sets DeviceAddress to 0xC0; an
            // empty selection leaves it unchanged.
            set
            {
                if (!string.IsNullOrEmpty(value))
                    DeviceAddress = Convert.ToByte(value.Split(' ')[0], 16);
            }
        }



        /// <summary>
        /// The address ranges below do not overlap; 0x00-0x1F, 0xA0-0xBF and 0xF0-0xFF fall in none
        /// of them.
        /// </summary>
        public static bool IsDevice(byte address)
        {
            return ((0x20 <= address) && (address <= 0x6F));
        }

        public static bool IsRouter(byte address)
        {
            return ((0x70 <= address) && (address <= 0x7F));
        }

        public static bool IsModule(byte address)
        {
            return ((0x80 <= address) && (address <= 0x8F));
        }
        public static bool IsDistance(byte address)
        {
            return ((0x90 <= address) && (address <= 0x9F));
        }

        public static bool IsLamp(byte address)
        {
            return ((0xC0 <= address) && (address <= 0xC7));
        }

        public static bool IsPeltier(byte address)
        {
            return ((0xC8 <= address) && (address <= 0xCF));
        }

        public static bool IsMultiplexer(byte address)
        {
            return ((0xD0 <= address) && (address <= 0xDF));
        }

        public static bool IsIoModule(byte address)
        {
            return ((0xE0 <= address) && (address <= 0xEF));
        }

        /// <summary>
        /// Because the ranges are disjoint, the order of the tests does not change the label; any
        /// address outside them yields "???".
        /// </summary>
        public static string AddressType(byte address)
        {
            string type;

            if (IsDevice(address))
                type = "Device (ePC)";
            else if (IsRouter(address))
                type = "Router / Converter";
            else if (IsModule(address))
                type = "Interface / Module";
            else if (IsLamp(address))
                type = "Lamp";
            else if (IsPeltier(address))
                type = "Peltier";
            else if (IsMultiplexer(address))
                type = "Multiplexer / Motor";
            else if (IsIoModule(address))
                type = "I/O-Module";
            else if (IsDistance(address))
                type = "Distance";
            else
                type = "???";
      
            return type;
        }

        /// <summary>
        /// Compares labels case-insensitively, so two addresses in the same range match, e.g. 0x20
        /// and 0x6F, and so do two unlisted ones such as 0x05 and 0xF3.
        /// </summary>
        public static bool AddressTypesMatching(byte address1, byte address2)
        {
            return (string.Compare(AddressType(address1), AddressType(address2), true) == 0);
        }

        public bool IsUsbConnection
        {
            // Every type except Tcp counts as USB here, including the RS232 and LibUsb types
            // chosen during connect.
            get => ConnectionType != DeviceConnectionType.Tcp;
            // Raises the hostname events itself, since Hostname raises none.
            set
            {
                 if (value)
                {
                   _latestIpAddress = Hostname;
                    Hostname = string.Empty;
                    ConnectionType = DeviceConnectionType.Usb;
                }
                else
                {
                    Hostname = _latestIpAddress;
                    ConnectionType = DeviceConnectionType.Tcp;
                }

                OnPropertyChanged("IsHostnameWritable");
                OnPropertyChanged("Hostname");
                OnPropertyChanged("ViewedHostname");
            }
        }

        public bool ConnectionState { get; private set; }

        /// <summary>
        /// Created on first access through the private constructor, so the tool shares one
        /// instance.
        /// </summary>
        public static ConnectionViewModel Current
        {
            get { return _current ?? (_current = new ConnectionViewModel()); }
        }

        public string BtnConnectText
        {
            get { return (!ConnectionState) ? "Connect" : "Disconnect"; }
        }

        public bool IsHostnameWritable
        {
            get { return (!ConnectionState); }
        }

        public ICommand ConnectCommand
        {
            get { return _connectCommand ?? (_connectCommand = new DelegateCommand(ToggleConnectDisconnect)); }
        }

        public ICommand ScanAddressCommand
        {
            get { return _scanAddressCommand ?? (_scanAddressCommand = new DelegateCommand(ScanAddress)); }
        }

        public ICommand RefreshCommand
        {
            get
            {
                if (_refreshCommand == null)
                    _refreshCommand = new DelegateCommand(MainWindowViewModel.Current.Refresh);

                return _refreshCommand;
            }
        }

        /// <summary>
        /// Panels are reset even when nothing is connected; closing, the state change, the message
        /// and the tab switch happen only with an open server.
        /// </summary>
        public void Disconnect()
        {
            // lock not connected actions.
            MainWindowViewModel.Current.Info.ResetControls();
            MainWindowViewModel.Current.Configuration.ResetControls();
            MainWindowViewModel.Current.Spectrometer.ResetControls();
            MainWindowViewModel.Current.DigitalIo.ResetControls();
            MainWindowViewModel.Current.Debug.ResetControls();

            if ((ConnectionState) && (CentaurusServer != null))
            {
                CentaurusServer.Close();
                ConnectionState = false;
                CentaurusServer = null;

                MainWindowViewModel.Current.Messages.AddMessage("Disconnected from '" + Hostname + "'", false);

                MainWindowViewModel.Current.SelectTabByIndex(0);

                // clear hostname on disconnect for usb Type. 
                // That is a convenience feature because otherwise when switching later to another 
                // USB device. 
                // it would be forgotten that this device exists.
                if (ConnectionType == DeviceConnectionType.Usb ||
                    ConnectionType == DeviceConnectionType.LibUsb)
                {
                    Hostname = "";
                    OnPropertyChanged("ViewedHostname");
                }
            }
        }


        /// <summary>
        /// Closes the open connection or builds a new one. connectionStateChanged gates the batch
        /// of change events at the end, and message is posted once if anything set it. Refusing the
        /// TCP subnet prompt returns early with no message and no events.
        /// </summary>
        public void ToggleConnectDisconnect()
        {
            bool connectionStateChanged = false;
            string message = "";

            if (ConnectionState)
            {
                Disconnect();
                connectionStateChanged = true;
            }
            else
            {
                if (IsUsbConnection)
                {
                    // Each USB connect starts from Usb. LibUsb is used if the scan finds any
                    // device, and a hostname starting with "COM" (e.g. "COM3") selects RS232
                    // instead.
                    ConnectionType = DeviceConnectionType.Usb;

                    var deviceName = CenServer.ScanConnections(DeviceConnectionType.LibUsb);
                    if (deviceName.Count > 0) ConnectionType = DeviceConnectionType.LibUsb;

                    if (string.IsNullOrWhiteSpace(Hostname))
                    {
                        // An empty hostname takes the first scanned LibUsb name; with no device
                        // found it stays empty.
                        Hostname = deviceName.FirstOrDefault() ?? "";
                        OnPropertyChanged("Hostname");
                        OnPropertyChanged("ViewedHostname");
                    }
                    else
                    {
                        if (Hostname.StartsWith("COM", StringComparison.InvariantCultureIgnoreCase))
                            ConnectionType = DeviceConnectionType.RS232;
                    }

                }
                else
                {
                    // Asks the user before connecting to an IP that fits no local subnet; any
                    // answer but Yes aborts.
                    if (!TcpDeviceComService.IsAvailableSubnetFitting(Hostname))
                    {
                        string tmp = string.Format("IP address {0} does not fit any subnet. Continue anyway ?", Hostname);
                        if (MessageBox.Show(MainWindowViewModel.Current.Window, tmp, "Info", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
                        {
                            return;
                        }
                    }
                }

                try
                {
                    // Only serial connections set the 921600 baud rate and call Open explicitly;
                    // other types pass true as the third argument instead.
                    if (ConnectionType == DeviceConnectionType.RS232)
                    {
                        CentaurusServer = new CenServer(ConnectionType, Hostname, false, 0)
                        {
                            BaudrateWork = 921600
                        };

                        CentaurusServer.Open();
                    }
                    else
                        CentaurusServer = new CenServer(ConnectionType, Hostname, true, 0);

                    // Device ID goes back to 1 on every connect.
                    DeviceId = 0x1;
                    ConnectionState = true;
                    message = "Connected to '" + Hostname + "'";

                    // On serial, a broadcast address query (DestAddr 0xff) checks that a device
                    // answers; on failure Disconnect runs and ConnectionState is false again.
                    if (ConnectionType == DeviceConnectionType.RS232)
                    {
                        var cmd = new GetCanAddressesCmd { DestAddr = 0xff };
                        if (!CentaurusServer.ExecuteCmd(cmd) || !Utilities.ValidateCommandStatus(cmd))
                        {
                            message = "Error communicating with COM" + Hostname;
                            Hostname = string.Empty;
                            ViewedHostname = string.Empty;
                            Disconnect();
                        }
                    }

                    connectionStateChanged = true;
                }
                catch (Exception ex)
                {
                    // Any exception while connecting leaves the view model disconnected with the
                    // server dropped, but still counts as a state change so the button text and
                    // fields refresh.
                    message = "Unable to connect to '" + Hostname + "'\nError: " + ex.Message;
                    CentaurusServer?.Close();
                    CentaurusServer = null;
                    ConnectionState = false;

                    connectionStateChanged = true;
                }
            }

            if (!string.IsNullOrEmpty(message))
                MainWindowViewModel.Current.Messages.AddMessage(message, false);
            
            if (connectionStateChanged)
            {
                // Switching type is allowed exactly when disconnected.
                CanSwitchConnectionType = !ConnectionState;
                
                OnPropertyChanged("BtnConnectText");
                OnPropertyChanged("IsHostnameWritable");
                OnPropertyChanged("ConnectionState");
                OnPropertyChanged("DeviceId");
                OnPropertyChanged("CanSwitchConnectionType");
            }

            // The main window refreshes before CanAddresses is re-read, so the list shows whatever
            // that refresh stored. Device information loads only when an address list is present.
            if (ConnectionState)
            {
                MainWindowViewModel.Current.Refresh();
                OnPropertyChanged("CanAddresses");
                OnPropertyChanged("CurrentCanAddress");
                
                if (AvailableDeviceAddresses?.Length > 0)
                {
                    MainWindowViewModel.Current.Info.LoadInformation();
                }
            }
        }

        /// <summary>
        /// Broadcasts a CAN address query and returns true only when at least one address comes
        /// back; every outcome after the connection check posts one message. DeviceAddress is kept
        /// if still listed, else the first is chosen, e.g. replies 0x21 and 0xC0 with DeviceAddress
        /// 0x30 select 0x21 and report "21h/C0h".
        /// </summary>
        public bool RefreshCanAddresses()
        {
            // Returns false with no message when disconnected.
            if (!ConnectionState)
                return false;

            string message;
            bool result = false;

            try
            {
                var cmd = new GetCanAddressesCmd() { DestAddr = 0xff };

                if (CentaurusServer.ExecuteCmd(cmd) && Utilities.ValidateCommandStatus(cmd))
                {
                    if (cmd.Addresses?.Length > 0)
                    {
                        AvailableDeviceAddresses = cmd.Addresses;

                        if (!AvailableDeviceAddresses.Contains(DeviceAddress))
                            DeviceAddress = cmd.Addresses[0];

                        message = "Info: Found CAN addresse(s) " + string.Join("/", AvailableDeviceAddresses.Select(xx => $"{xx:X02}h"));
                        result = true;
                    }
                    else
                        message = "Warn: Did not find any CAN addresses";
                }
                else
                    message = $"Err: Get CAN addresses ({cmd.StatusAsEnum})";
            }
            catch (Exception ex)
            {
                message = "Err: Unable to get CAN addresses " + ex.Message;
            }

            MainWindowViewModel.Current.Messages.AddMessage(message, false);

            return result;
        }


        /// <summary>
        /// USB mode tries LibUsb, then Usb, then RS232, stopping at the first that finds anything;
        /// a COMException from the Usb scan is logged and counts as no result. TCP mode scans only
        /// TCP. The first result becomes Hostname, or an empty string if there is none.
        /// </summary>
        public void ScanAddress()
        {
            if (ConnectionState)
                return;

            var connection = new List<string>();

            if (IsUsbConnection)
            {
                connection.AddRange(CenServer.ScanConnections(DeviceConnectionType.LibUsb));

                if (connection.Count == 0)
                {
                    try
                    {
                        connection.AddRange(CenServer.ScanConnections(DeviceConnectionType.Usb));
                    }
                    catch (System.Runtime.InteropServices.COMException e)
                    {
                        Logger.Warning(e);
                    }

                    if (connection.Count == 0)
                        connection.AddRange(CenServer.ScanConnections(DeviceConnectionType.RS232));

                }
            }
            else
                connection.AddRange(CenServer.ScanConnections(DeviceConnectionType.Tcp));

            Hostname = connection.FirstOrDefault() ?? "";
            OnPropertyChanged("Hostname");
            OnPropertyChanged("ViewedHostname");
        }

        /// <summary>
        /// Sets target address and device ID together and notifies the view of both.
        /// </summary>
        public void ChangeConnectionPara(byte address, byte deviceId)
        {
            DeviceAddress = address;
            DeviceId = deviceId;

            OnPropertyChanged("CurrentCanAddress");
            OnPropertyChanged("DeviceId");
        }

        #region Constructor

        private ConnectionViewModel()
        {
            _latestIpAddress = "192.168.0.177";
            DeviceId = 0x1;

            // Starts in USB mode; this setter also clears Hostname and raises the hostname change
            // events.
            IsUsbConnection = true;

            CanSwitchConnectionType = true;
            ConnectionState = false;
        }

        #endregion
    }
}
