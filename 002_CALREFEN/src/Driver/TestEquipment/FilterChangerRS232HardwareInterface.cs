/*
 * Drives a filter changer over an RS232 serial link, opening the port during initialisation and
 * proving the connection with a status query. PreSubcomponentsInit checks that a port is
 * configured and, outside simulation, present on the system. PostSubcomponentsInit then opens it
 * through InitInterface, or scans all system ports when none is named. ExecuteCommand sends
 * address-prefixed lines and reads one reply under a lock, and GetAndResetStatus builds on it.
 * PreSubcomponentsDeInit releases the port, and IsSimulated replaces port opening and the command
 * methods with fixed answers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Utility; 
using CALREFEN.Composables;
using CALREFEN.IO.COM;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.TestEquipment
{
    [ComposableType(ComposableKind.HardwareInterface, "Filter Changer RS232")]
    public class FilterChangerRS232HardwareInterface : ParameterizableBase, IFilterChangerHardwareInterface
    {
        /// <summary>
        /// Shared by InitInterface, ExecuteCommand and PreSubcomponentsDeInit; it stays null until
        /// a port has answered the status query, and is reset to null when opening or the query
        /// fails.
        /// </summary>
        private SerialPort _comPort;
        private readonly object _communicationLockObject = new object();
        /// <summary>
        /// Used as both read and write timeout, so a device that does not reply makes ReadLine
        /// throw after 2000 ms, which ExecuteCommand turns into a false result.
        /// </summary>
        private const int LinkTimeoutMs = 2000;

        [Property("MuxComPort", "COM Port", group: "Hardware Reference", description: "Defines the COM port used for communication with the device.", IsVisible = true, AvailableValues = new object[] { }, EditorType = EditorType.ComboList)]
        public string SerialPort { get; set; }

        [Property("MuxBaudRate", "Baud rate", group: "Hardware Reference", description: "Defines the baud rate used for communication with the device.", defaultValue: 9600, IsVisible = true, IsReadonly = true, AvailableValues = new object[] { 2400, 4800, 9600, 19200, 28800, 57600, 115200 }, EditorType = EditorType.ComboList)]
        public int MuxBaudRate { get; set; }

        [Property("IsSimulated", "Mux_Simulated", group: "General", description: "", defaultValue: false, IsVisible = false)]
        public bool IsSimulated { get; set; }


        /// <summary>
        /// Address index prefixed to the status query that is sent while probing ports at
        /// initialisation.
        /// </summary>
        public uint AddressIndexForInit { get; set; }

        public override bool PostSubcomponentsInit()
        {
            if (!IsSimulated)
            {
                uint addrIndex = AddressIndexForInit;
                if (!string.IsNullOrEmpty(this.SerialPort))
                {
                    if (!InitInterface(this.SerialPort, addrIndex))
                    {
                        throw new NotInitializedException(this.UniqueID, $"Error handling status command. Maybe {this.SerialPort} or address index {addrIndex} does not match.", this.Name);
                    }
                }
                else
                {
                    // With no port named, each system port is tried in turn; Any stops at the
                    // first one whose status query succeeds, leaving _comPort open on it, and that
                    // port's name is then stored in SerialPort.
                    if (!System.IO.Ports.SerialPort.GetPortNames().Any(serialPort => InitInterface(serialPort, addrIndex)))
                    {
                        throw new NotInitializedException(this.UniqueID, "Does not find any matching serial port.", this.Name);
                    }
                    this.SerialPort = _comPort.PortName;
                }
            }

            return true;
        }

        public override void PreSubcomponentsDeInit()
        {
            // The null check means a second call, or a call after a failed initialisation, does
            // nothing.
            if (_comPort != null)
            {
                _comPort.Close();
                _comPort.Dispose();
                System.Threading.Thread.Sleep(500);
                _comPort = null;
            }
        }

        public override void PreSubcomponentsInit()
        {
            if (string.IsNullOrEmpty(this.SerialPort))
            {
                throw new NotInitializedException(this.UniqueID, "Serial port not configured".Localize(), this.Name);
            }
            List<string> availablePorts = System.IO.Ports.SerialPort.GetPortNames().ToList();
            // In simulation the configured port need not exist, but a name must still be set
            // because the empty check above applies in every mode.
            if (!this.IsSimulated && !availablePorts.Contains(this.SerialPort))
            {
                throw new NotInitializedException(this.UniqueID, "Serial port " + this.SerialPort + " not available", this.Name);
            }
        }

        private bool InitInterface(string serialPort, uint addrIndex)
        {
            if (IsSimulated)
            {
                return true;
            }
            try
            {
                // Eight data bits, no parity and one stop bit at MuxBaudRate; NewLine below makes
                // both WriteLine and ReadLine use CR LF.
                _comPort = new SerialPort(
                    portName: serialPort,
                    baudRate: MuxBaudRate,
                    parity: Parity.None,
                    dataBits: 8,
                    stopBits: StopBits.One);

                _comPort.RtsEnable = false;
                _comPort.DtrEnable = false;
                _comPort.ReadTimeout = LinkTimeoutMs;
                _comPort.WriteTimeout = LinkTimeoutMs;
                _comPort.RtsEnable = false;
                _comPort.NewLine = "\r\n";
                _comPort.Open();

                // Clears bytes already held in the buffers so the reply read next belongs to the
                // status query that follows.
                _comPort.DiscardOutBuffer();
                _comPort.DiscardInBuffer();
                
                // A failed status query closes the port and clears the field, so the next
                // candidate in a scan starts from a fresh port; the status value itself is not
                // used here.
                if (!GetAndResetStatus(addrIndex, out var status))
                {
                    _comPort.Close();
                    _comPort = null;
                    return false;
                }
            }
            catch (Exception)
            {
                _comPort = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Send a command to the filter changer.
        /// </summary>
        /// <param name="addrIndex">Address index of the device.</param>
        /// <param name="command">The command to send.</param>
        /// <param name="readAfterMs">Delay in ms before the answer is read.</param>
        /// <param name="answer">The answer received from the device.</param>
        /// <returns>True if a valid answer was received.</returns>
        public bool ExecuteCommand(uint addrIndex, string command, int readAfterMs, out string answer)
        {
            // The lock keeps each write, optional wait and read together, so concurrent callers
            // cannot take each other's replies.
            lock (_communicationLockObject)
            {
                answer = null;
                // Example: address index 2 and command "gs" send the line "2gs" followed by CR LF.
                string cmdLine = $"{addrIndex}{command}";
                if (IsSimulated)
                {
                    // Simulation echoes the command line as the answer, for example "2gs".
                    answer = cmdLine;
                    return true;
                }
                _comPort.WriteLine(cmdLine);
                if (readAfterMs > 0)
                {
                    System.Threading.Thread.Sleep(readAfterMs);
                }

                try
                {
                    answer = _comPort.ReadLine();
                    // A reply counts as valid only with at least three characters, which
                    // GetAndResetStatus relies on before reading characters 1 and 2.
                    return (answer.Length >= 3);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Get and reset the error status of the filter changer
        /// </summary>
        /// <param name="addrIndex">Address index of the device.</param>
        /// <param name="status">The status read from the device.</param> 
        /// <returns>True if the status was read successfully.</returns>
        public bool GetAndResetStatus(uint addrIndex, out int status)
        {
            if (IsSimulated)
            {
                status = 0;
                return true;
            }
            // 255 is the status reported when the query fails.
            status = 255;
            
            bool ret = ExecuteCommand(addrIndex, "gs", 0, out string answer);
            if (ret)
            {
                // Characters 1 and 2 of the reply must read "GS"; the first character is not
                // checked.
                if (answer.Substring(1, 2).CompareTo("GS") != 0)
                {
                    return false;
                }
                // The remainder is parsed as hexadecimal, e.g. reply "2GS0A" gives status 10; if
                // parsing fails, TryParse leaves status 0 while the method still returns true.
                int.TryParse(answer.Substring(3), NumberStyles.HexNumber, null, out status);
            }
            return ret;
        }

        /// <inheritdoc />
        public override bool RefreshConfigurationProperties()
        {
            base.RefreshConfigurationProperties();

            var properties = ComposableProperties;

            ShowConfigurationProperty(properties, nameof(this.IsSimulated), ServiceMode);

            // Single throws unless exactly one property is named MuxComPort.
            var docProperty = properties.Single(x => x.Name == "MuxComPort");
            var availablePorts = System.IO.Ports.SerialPort.GetPortNames().ToList();

            // The configured port is appended even when the system does not list it, so the
            // selection still shows it; a null port becomes an empty entry.
            if (!availablePorts.Contains(SerialPort))
            {
                availablePorts.Add(SerialPort ?? string.Empty);
            }

            // AvailableValues is replaced only when its entry count differs from the current port
            // list.
            if (docProperty.AvailableValues.Length != availablePorts.Count)
            {
                docProperty.AvailableValues = availablePorts.ToArray();
            }
            return true;
        }

        /// <summary>
        /// Gets or sets the port used to connect to the device.
        /// </summary>
        public string DeviceAddress { get => this.SerialPort; set { } }
        /// <summary>
        /// Gets the type of the connection.
        /// </summary>
        public DeviceConnectionType ConnectionType => DeviceConnectionType.RS232;
        /// <summary>
        /// Gets a value indicating whether the device address can be scanned.
        /// </summary>
        public bool CanScanForDeviceAddress => false;
        /// <summary>
        /// Gets a value indicating whether the device address can be changed.
        /// </summary>
        public bool CanChangeDeviceAddress => false;

    }
}
