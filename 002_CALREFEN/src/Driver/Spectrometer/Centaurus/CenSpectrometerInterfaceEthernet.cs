/*
 * Implements the TCP transport for the Cen interface. Init first discards an initialized state
 * whose server is missing or closed. PostSubcomponentsInit then normalizes the IP address and
 * opens a CenServer configured from this object's MTU, port, timeout and MAC-check settings. It
 * runs the broadcast CAN scan with its reset fallback, and after disposing the server it turns any
 * failure into a driver exception. Two enabled interfaces with the same address are rejected as
 * duplicates, and service mode decides whether the MTU and MAC settings are shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.HardwareScan;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.Frames;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableType(ComposableKind.HardwareInterface, "Cen Ethernet")]
    public class CenSpectrometerInterfaceEthernet : CenSpectrometerInterfaceBase
    {
        public override bool CanChangeDeviceAddress => true;

        [Property("ipaddress", "IP address", "Hardware Reference",
          "IP adress of the interface", "192.168.0.177", EditorType = EditorType.IPAdress)]
        public override string ConnectionString { get; set; }

        /// <summary>
        /// Default 1400 with limits 100 and 2000; it is copied to the CenServer before the server
        /// is opened.
        /// </summary>
        [Property("MaximumTransmissionUnit", "MTU", "Hardware Reference", "The maximum transmission unit (MTU) for the communication channel.",
          1400, 100, 2000)]
        public int MaximumTransmissionUnit { get; set; }

        /// <summary>
        /// Hidden and not persisted; its value goes to the CenServer constructor.
        /// </summary>
        [Property("Port", "Port", "Hardware Reference", "The TCP port for the communication channel.",
          5200, (ushort)0, (ushort)65535, IsVisible = false, IsPersisted = false)]
        public int Port { get; set; }

        [Property("VerifyMacAddress", "Verify MAC Address", "Hardware Reference", "Whether the targets MAC address is verified for duplicate usages.",
          true)]
        public bool VerifyMacAddress { get; set; }
        #region ICenInterface

        public override DeviceConnectionType ConnectionType => DeviceConnectionType.Tcp;

        public override List<string> ScanConnections()
        {
            return HardwareAutoScan.ScanInterfaces(SpectrometerDeviceBase.HardwareUidPatternMcs600, false).Select(n => n.DeviceIPAddress).ToList();
        }

        public override bool Init()
        {
            // Check if init is still valid, otherwise set variable to false:
            if (IsInitialized)
            {
                // An interface flagged as initialized whose connection has gone must come up
                // again. The old server is closed and given 200 ms, and the flag is cleared before
                // base.Init runs.
                if (CenServer == null || !CenServer.IsOpen)
                {
                    if (CenServer != null)
                    {
                        CenServer.Close();
                        Thread.Sleep(200);
                    }
                    IsInitialized = false;
                }
            }
            return base.Init();
        }

        public override bool PostSubcomponentsInit()
        {
            try
            {
                CenServer = null;
                //Connectionstring could be something like: 192.168.001.001 => will be changed to: 192.168.1.1
                ConnectionString = Regex.Replace(ConnectionString, @"0*([0-9]+)", "${1}");
                CenServer = new CenServer(ConnectionType, ConnectionString, false, Port);
                CenServer.MaximumTransmissionUnit = MaximumTransmissionUnit;
                CenServer.TimeoutMs = (int)CommandExecutionTimeoutMs;
                CenServer.VerifyMacAddress = VerifyMacAddress;
                CenServer.Open();
                // The broadcast scan waits only 100 ms. Finding no component is then handed to
                // the reset fallback, whose own scan reports it if it persists.
                try
                {
                    AvailableCanAddresses.AddRange(GetAvailableCanAddresses(0xFF, 100));
                }
                catch (Exception ex) when (!(ex is System.ServiceModel.CommunicationException))
                {
                }
                FallbackForMissingAddresses();
            }
            catch (AlreadyInUseException ex)
            {
                // Rethrown with this interface's UniqueID and Name, preferring the inner
                // exception's message. An exception thrown from this catch is not caught by the
                // general handler below.
                throw new AlreadyInUseException(UniqueID, $"Error opening connection to device '{ConnectionString}'. {ex.InnerException?.Message ?? ex.Message}", Name);
            }
            catch (Exception ex)
            {
                // Any other failure, including one escaping the fallback scan, lands here. It is
                // logged, and the half-opened server is disposed and dropped with disposal errors
                // ignored, so later ExecuteCmd calls return false.
                CALREFEN.Common.Logging.Logger.Error(ex);
                if (CenServer != null) {
                    try {
                        CenServer.Dispose();
                    }
                    catch (Exception)
                    {
                        // Ignore disposal exception
                    }
                    finally
                    {
                        CenServer = null;
                    }
                }
                string msg = ex.InnerException?.Message ?? ex.Message;
                // A socket access-denied error and a ConnectionFailedException both become a
                // ConnectionFailedException for this interface. Everything else becomes an
                // InitializationFailedException that keeps the original exception as its cause.
                if (ex is SocketException && ((SocketException)ex).SocketErrorCode == SocketError.AccessDenied)
                    throw new ConnectionFailedException(UniqueID, msg, Name);
                if (ex is ConnectionFailedException)
                    throw new ConnectionFailedException(UniqueID, msg, Name);
                throw new InitializationFailedException(UniqueID, msg, Name, ex);
            }
            return true;
        }
        #endregion
        #region IProductComposable
        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            base.AdvertiseAndCheckInternal(composable);

            var other = composable as CenSpectrometerInterfaceEthernet;
            if (other == null)
                return;

            // Runs after the base check. Addresses are compared as stored with ordinal equality,
            // and a match fails only when both parent devices are enabled.
            if (ConnectionString == other.ConnectionString &&
                IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
                throw new DuplicateObjectException(UniqueID, composable.UniqueID, "spectrometer interface", Name, composable.Name);
        }

        public override bool RefreshConfigurationProperties()
        {
            base.RefreshConfigurationProperties();

            List<PropertyAttribute> composableProperties = ((IComposable)this).ComposableProperties;

            // MTU and MAC verification are shown only in service mode. The method returns true
            // whatever the base call returned.
            ShowConfigurationProperty(composableProperties, nameof(MaximumTransmissionUnit), ServiceMode);
            ShowConfigurationProperty(composableProperties, nameof(VerifyMacAddress), ServiceMode);
            return true;
        }
        #endregion
    }
}
