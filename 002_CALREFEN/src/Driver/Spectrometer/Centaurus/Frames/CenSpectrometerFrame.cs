/*
 * Spectrometer frame whose initialization derives capability flags from the firmware version
 * string, then sends an init command and copies the device's calibration data into
 * CalibrationParameter, where DeviceProfile exposes the device profile. For an Ethernet
 * connection, the server's transmission unit is narrowed while calibration is written back. The
 * frame also keeps a bit function for each channel in memory, resets the module over a temporary
 * or the existing connection with a UDP fallback, and sets the device date and time at most once
 * per minute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerManagement;
using CALREFEN.Driver.Spectrometer.HardwareScan;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Data;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Frames
{
    [ComposableType(ComposableKind.SpectrometerFrame, "Cen Spectrometer Frame")]
    public class CenSpectrometerFrame : CenFrameBase
    {
        #region private

        /// <summary>
        /// Holds at most one entry per channel, because SetBitConfiguration updates an existing
        /// entry; channels without an entry read as BitFunction.Normal.
        /// </summary>
        private readonly List<BitFunctionConfiguration> _listBitConfig = new List<BitFunctionConfiguration>();
        private readonly InitCmd _initCmd = new InitCmd { DeviceId = 0 };
        /// <summary>
        /// MinValue makes the first SynchronizeTime after construction or init send its commands.
        /// </summary>
        private DateTime _lastSynchronizeTimeUtc = DateTime.MinValue;
        /// <summary>
        /// Millisecond part of the clock value sent last; callers get it back during the 60-second
        /// throttle window.
        /// </summary>
        private int _lastSynchronizeTimeOffset;

        #endregion

        #region Properties

        [Property("logicalAddressOffset", "Logical Address Offset", "Hardware Reference", "Offset for logical address of frame", 127u, IsVisible = false)]
        public override uint LogicalAddressOffset { get; set; }


        /// <summary>
        /// Reads and writes the Calib_DeviceProfile parameter and throws NotSupportedException if
        /// it is missing; the getter writes the frame's Name into a profile that has data but a
        /// blank name, which changes the stored object.
        /// </summary>
        public NamedByteData DeviceProfile
        {
            get
            {
                if (!CalibrationParameter.Contains("Calib_DeviceProfile"))
                {
                    throw new NotSupportedException();
                }
                var namedByteData = CalibrationParameter["Calib_DeviceProfile"].Value as NamedByteData;
                if ((NamedByteData.HasData(namedByteData)) && (String.IsNullOrWhiteSpace(namedByteData.Name)))
                {
                    namedByteData.Name = Name;
                }
                return namedByteData;
            }
            set
            {
                if (!CalibrationParameter.Contains("Calib_DeviceProfile"))
                {
                    throw new NotSupportedException();
                }
                CalibrationParameter["Calib_DeviceProfile"].Value = value;
            }
        }

        protected InitCmd InitCmd
        {
            get { return _initCmd; }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Seeds Calib_DeviceProfile so that DeviceProfile works before any calibration is read
        /// from the device.
        /// </summary>
        public CenSpectrometerFrame()
        {
            SetDefaultCalibrationParameter();
        }

        #endregion

        #region Callback methods

        /// <summary>
        /// Perform the necessary initialization of the solution composable after initializing its subcomponents.
        /// Should be implemented by derived classes.
        /// </summary>
        /// <returns>
        /// <see langword="true" /> if the function is performed without error.
        /// </returns>
        public override bool PostSubcomponentsInit()
        {
            // The base returns true or throws, so the code below runs only after the address,
            // firmware and bootloader checks pass.
            var ret = base.PostSubcomponentsInit();
            if (ret)
            {
                // Clearing the throttle makes the first SynchronizeTime after each init talk to
                // the device.
                _lastSynchronizeTimeUtc = DateTime.MinValue;
                _lastSynchronizeTimeOffset = 0;

                if (!SupportsLcsCommands)
                {
                    int majorFw;
                    int minorFw;
                    int revision;

                    // Fewer than two parts, a non-numeric major or minor, major 0, or version 1.0
                    // leave byte arrays and streaming off; otherwise byte arrays are on, streaming
                    // needs a version above 1.1, and get-feature needs minor above 3, major above
                    // 1 or revision 1 or more, so "1.2" gives streaming only, "1.1.1" gives
                    // get-feature only and "2.0" gives both.
                    var fwCenVersion = FwVersion.Split('.');
                    SupportsGetFeatureCommand = false;
                    if (fwCenVersion.Length < 2)
                    {
                        SupportsByteArraysOnInterface = false;
                        SupportsStreamingCommands = false;
                    }
                    else if (!Int32.TryParse(fwCenVersion[0], out majorFw))
                    {
                        SupportsByteArraysOnInterface = false;
                        SupportsStreamingCommands = false;
                    }
                    else if (majorFw < 1)
                    {
                        SupportsByteArraysOnInterface = false;
                        SupportsStreamingCommands = false;
                    }
                    else if (!Int32.TryParse(fwCenVersion[1], out minorFw))
                    {
                        SupportsByteArraysOnInterface = false;
                        SupportsStreamingCommands = false;
                    }
                        // neg. support for some old fw ...
                    else if (majorFw == 1 && minorFw < 1)
                    {
                        SupportsByteArraysOnInterface = false;
                        SupportsStreamingCommands = false;
                    }
                    else
                    {
                        // A missing or non-numeric third part counts as revision 0.
                        if (fwCenVersion.Length < 3 || !int.TryParse(fwCenVersion[2], out revision))
                        {
                            revision = 0;
                        }
                        SupportsByteArraysOnInterface = true;
                        SupportsStreamingCommands = (majorFw > 1 || minorFw > 1);
                        SupportsGetFeatureCommand = (majorFw > 1 || minorFw > 3 || revision >= 1);
                    }
                }
                // LCS frames skip this block; otherwise InitCmd must succeed, or byte-array
                // support is turned off and init throws with the command status in hex.
                // LoadCalibrationData(false) reads from the device here because
                // PreSubcomponentsInit emptied the cache.
                if (SupportsByteArraysOnInterface && !SupportsLcsCommands)
                {
                    ret = ExecuteCmd(InitCmd);
                    SupportsByteArraysOnInterface = ret;
                    if (!ret)
                    {
                        throw new NotInitializedException(UniqueID, InitCmd.Status.ToString("x"), Name);
                    }
                    LoadCalibrationData(false);
                    ConvertRawCalibrationDataToCalibrationParameter();
                }
            }
            return ret;
        }

        #endregion

        #region IConfigurableComponent

        protected override void ApplyCalibrationParameters()
        {
            // For an Ethernet interface with a server, the transmission unit is set to 127 for the
            // write and restored afterwards; for other interfaces the calibration write runs
            // unchanged.
            CenSpectrometerInterfaceEthernet interfaceEth = Interface as CenSpectrometerInterfaceEthernet;
            var maximumTransmissionUnit = interfaceEth?.CenServer?.MaximumTransmissionUnit ?? 0;
            if (interfaceEth?.CenServer != null)
            {
                interfaceEth.CenServer.MaximumTransmissionUnit = 127;
            }
            WriteCalibrationData();
            if (interfaceEth?.CenServer != null)
            {
                interfaceEth.CenServer.MaximumTransmissionUnit = maximumTransmissionUnit;
            }
        }

        #endregion

        #region BitFunction

        /// <summary>
        /// Adds an entry for a new channel, or replaces the function of the channel's existing
        /// entry.
        /// </summary>
        public void SetBitConfiguration(uint channel, BitFunction function)
        {
            BitFunctionConfiguration cfg = _listBitConfig.FirstOrDefault(cfg1 => cfg1.ChannelIndex == channel);
            if (cfg == null)
            {
                _listBitConfig.Add(new BitFunctionConfiguration { ChannelIndex = channel, Function = function });
            }
            else
            {
                cfg.Function = function;
            }
        }

        public BitFunction GetBitConfiguration(uint channel)
        {
            BitFunctionConfiguration cfg = _listBitConfig.Find(cfg1 => cfg1.ChannelIndex == channel);
            if (cfg == null)
            {
                return BitFunction.Normal;
            }
            return cfg.Function;
        }

        #endregion

        public override void ResetHardware()
        {
            // DestAddr 0xFF is set directly, and the command goes straight to the server or
            // interface rather than through ExecuteCmd, so DestinationAddress does not replace it.
            var resetCmd = new ModuleResetCmd { DestAddr = 0xFF, Mode = 0, TimeoutMs = 1000 };
            CenServer server = null;
            var success = false;

            try
            {
                // Before initialization, a temporary CenServer carries the reset and is closed in
                // finally; an exception from opening, resetting or reconnecting is logged, and the
                // UDP reset follows with a second reconnect on the same server.
                if (!IsInitialized)
                {
                    Logger.Information(Name, "Reset: Establish new connection before module reset " + Interface.ConnectionString + " ...");
                    server = new CenServer(Interface.ConnectionType, Interface.ConnectionString, false, 0);
                    try
                    {
                        server.Open();
                        Logger.Information(Name, "Reset: Module reset " + Interface.ConnectionString + " ...");
                        server.ExecuteCmd(resetCmd);
                        Thread.Sleep(3000);
                        Logger.Information(Name, "Reset: Reconnect after module reset " + Interface.ConnectionString + " ...");
                        success = server.Reconnect(20000, true, false, 7000);
                        if (!success)
                        {
                            Logger.Warning(Name, "Reset: Error reconnect after module reset " + Interface.ConnectionString);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Warning(Name, "Reset: " + ex.Message + ", " + Interface.ConnectionString);
                    }
                    if (!success)
                    {
                        Logger.Information(Name, "Reset: Try reset via UDP " + Interface.ConnectionString + " ...");
                        HardwareAutoScan.ResetInterface(Interface.ConnectionString);
                        Thread.Sleep(3000);
                        Logger.Information(Name, "Reset: Reconnect after UDP reset " + Interface.ConnectionString + " ...");
                        success = server.Reconnect(20000, true, false, 7000);
                    }
                }
                else
                {
                    // After initialization, the existing interface is reconnected first and the
                    // reset is sent only if that works; a failure at either reconnect triggers the
                    // UDP reset, and a final reconnect always runs and decides the logged result.
                    Logger.Information(Name, "Reset: Reconnect existing connection before module reset " + Interface.ConnectionString + " ...");
                    success = Interface.Reconnect(20000, true, 7000);
                    if (success)
                    {
                        Logger.Information(Name, "Reset: Module reset " + Interface.ConnectionString + " ...");
                        Interface.ExecuteCmd(resetCmd);
                        Thread.Sleep(3000);
                        Logger.Information(Name, "Reset: Reconnect after module reset " + Interface.ConnectionString + " ...");
                        success = Interface.Reconnect(20000, true, 7000);
                    }
                    if (!success)
                    {
                        Logger.Warning(Name, "Reset: Error reconnect " + Interface.ConnectionString);
                        Logger.Information(Name, "Reset: Try reset via UDP " + Interface.ConnectionString + " ...");
                        HardwareAutoScan.ResetInterface(Interface.ConnectionString);
                        Thread.Sleep(3000);
                        Logger.Information(Name, "Reset: Reconnect after UDP reset " + Interface.ConnectionString + " ...");
                    }
                    success = Interface.Reconnect(20000, true, 7000);
                }
            }
            catch (Exception ex)
            {
                // Exceptions outside the inner catch are logged and rethrown; finally still logs
                // the outcome and closes any temporary server.
                Logger.Warning(Name, "Reset: error " + ex.Message + ", " + Interface.ConnectionString);
                throw;
            }
            finally
            {
                if (success)
                {
                    Logger.Information(Name, "Reset: Success resetting hardware " + Interface.ConnectionString);
                }
                else
                {
                    Logger.Warning(Name, "Reset: Failure resetting hardware " + Interface.ConnectionString);
                }
                if (server != null)
                {
                    Logger.Information(Name, "Reset: Close new established connection " + Interface.ConnectionString + " ...");
                    server.Close();
                }
            }
        }

        /// <summary>
        /// Within 60 seconds of the last attempt, returns true with the cached offset and sends
        /// nothing to the device.
        /// </summary>
        public bool SynchronizeTime(bool useLocalTime, out int synchronizeTimeOffset)
        {
            synchronizeTimeOffset = _lastSynchronizeTimeOffset;
            var now = CalrefenDateTime.UtcNow;
            if ((now - _lastSynchronizeTimeUtc).TotalSeconds < 60.0)
            {
                return true;
            }
            // The timestamp is stored before any command runs, so a failed attempt also blocks
            // retries for the next 60 seconds.
            _lastSynchronizeTimeUtc = now;
            var dateCmd = new DateCmd();
            var timeCmd = new TimeCmd
            {
                Hour = 6,
                Minute = 0,
                Second = 0
            };
            // The device time is first set to 06:00:00, then the date is sent, then the actual
            // time; a failure at any step returns false and ends the sequence.
            if (!ExecuteCmd(timeCmd))
            {
                return false;
            }
            var dt = useLocalTime ? CalrefenDateTime.Now : CalrefenDateTime.UtcNow;
            // The device receives whole seconds only, so the dropped milliseconds are reported as
            // the offset; for 14:05:09.437 the device gets 14:05:09 and the offset is 437.
            _lastSynchronizeTimeOffset = synchronizeTimeOffset = dt.Millisecond;
            dateCmd.Day = (byte)dt.Day;
            dateCmd.Month = (byte)dt.Month;
            dateCmd.Year = (ushort)dt.Year;
            if (!ExecuteCmd(dateCmd))
            {
                return false;
            }
            timeCmd.Hour = (byte)dt.Hour;
            timeCmd.Minute = (byte)dt.Minute;
            timeCmd.Second = (byte)dt.Second;
            if (!ExecuteCmd(timeCmd))
            {
                return false;
            }
            return true;
        }

        #region IHardwareInfo

        /// <summary>
        /// The firmware values are the ones cached by the queries in PostSubcomponentsInit; the
        /// address is the interface's connection string.
        /// </summary>
        public override void WriteHardwareInfoToIni(IIniFileWrapper ini, string section)
        {
            ini.WriteIniValue(section, "Address", Interface.ConnectionString);
            ini.WriteIniValue(section, "FW-Name", FwName);
            ini.WriteIniValue(section, "FW-Version", FwVersion);
            ini.WriteIniValue(section, "FW-Date", FwDate);
        }

        #endregion
    }
}
