/*
 * Implements a USB transport for the Cen interface that covers both kinds of device. The private
 * ScanConnections lists libusb devices first, appends devices from the second USB scan, and
 * records how many libusb entries lead the list. PostSubcomponentsInit uses that count to choose
 * the connection type of the selected device, then creates the CenServer and runs the broadcast
 * CAN scan with its reset fallback. InvalidCastException and COMException become a not-installed
 * NotInitializedException, and every failure disposes the server before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CALREFEN.Composables;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.Frames;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableType(ComposableKind.HardwareInterface, "Cen USB")]
    public class CenSpectrometerInterfaceUsb : CenSpectrometerInterfaceBase
    {
        #region ICenInterface

        [Property("usbDeviceName", "USB device name", "Hardware Reference",
          "USB identificator of the centaurus device", "")]
        public override string ConnectionString { get; set; }

        public override DeviceConnectionType ConnectionType => DeviceConnectionType.Usb;

        [Property("commandExecutionTimeout", "Timeout in ms", "Hardware Reference",
          "Minimum timeout in milliseconds for command execution",
          1000u, 100u, 60000u, IsVisible = true)]
        public override uint CommandExecutionTimeoutMs { get; set; }

        public override List<string> ScanConnections()
        {
            int countLibUsb;
            // The public scan tolerates a failing second USB scan and then returns only the libusb
            // devices.
            return ScanConnections(out countLibUsb, false);
        }

        public override bool PostSubcomponentsInit()
        {
            try
            {
                try
                {
                    int countLibUsb;
                    // Passing true makes a failing second scan fatal when no libusb device exists.
                    // The support method then gives its more specific message instead of the
                    // generic one below.
                    var conns = ScanConnections(out countLibUsb, true);
                    if (conns.Count == 0)
                        throw new NotInitializedException(UniqueID, "No USB devices available.", Name);

                    DeviceConnectionType type;
                    //some string has been entered, check if it is available
                    if (string.IsNullOrEmpty(ConnectionString))
                    {
                        // if no device is specified check for number of available devices
                        if (conns.Count > 1)
                            throw new NotInitializedException(UniqueID, "More than one USB device available. Specify the device to use.", Name);

                        // With no name given, at most one device remains; countLibUsb > 0 means
                        // that device came from the libusb part.
                        type = countLibUsb > 0 ? DeviceConnectionType.LibUsb : DeviceConnectionType.Usb;
                    }
                    else
                    {
                        var index = conns.FindIndex(x => string.Compare(x, ConnectionString, StringComparison.InvariantCultureIgnoreCase) == 0);
                        if (index < 0)
                            throw new NotInitializedException(UniqueID, "No USB device available for the specified connection string.", Name);

                        // Example: libusb ["L1"] and USB ["U1", "U2"] give ["L1", "U1", "U2"] with
                        // countLibUsb 1. The name "u2" matches index 2, which is not below 1, so
                        // the connection type is Usb.
                        type = index < countLibUsb ? DeviceConnectionType.LibUsb : DeviceConnectionType.Usb;
                    }

                    // Built with the chosen type rather than the ConnectionType property, which
                    // always reports Usb.
                    CenServer = new CenServer(type, ConnectionString, true, 0);
                    CenServer.TimeoutMs = (int)CommandExecutionTimeoutMs;
                    // Finding no component is handed to the reset fallback, whose own scan reports it if it persists.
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
                    throw new CALREFEN.Driver.Exceptions.AlreadyInUseException(UniqueID, string.Format("Error opening connection to device '{0}'. {1}", ConnectionString, ex.Message), Name);
                }
                catch (System.InvalidCastException ex)
                {
                    // InvalidCastException and COMException raised while creating or using the
                    // server both get the same not-installed message.
                    var msg = String.Format("CZCanSrv is not installed, registered or running ({0}).", ex.Message);
                    throw new CALREFEN.Driver.Exceptions.NotInitializedException(UniqueID, msg, Name);
                }
                catch (COMException ex)
                {
                    var msg = String.Format("CZCanSrv is not installed, registered or running ({0}).", ex.Message);
                    throw new CALREFEN.Driver.Exceptions.NotInitializedException(UniqueID, msg, Name);
                }
                catch (System.Exception ex)
                {
                    // This is an exact type test: NotInitializedException from above, including
                    // the one from the support method, passes unchanged. Anything else is wrapped
                    // with the connection string.
                    if (ex.GetType() == typeof(CALREFEN.Driver.Exceptions.NotInitializedException))
                        throw;
                    throw new CALREFEN.Driver.Exceptions.NotInitializedException(UniqueID, string.Format("Error opening connection to '{0}'. {1}", ConnectionString, ex.Message), Name);
                }
            }
            catch (System.Exception)
            {
                // Every exception, including those thrown by the inner catches, disposes and drops
                // the server, with disposal errors ignored. The exception is then rethrown
                // unchanged.
                if (CenServer != null)
                {
                    try
                    {
                        CenServer.Dispose();
                    }
                    catch (System.Exception)
                    {
                        // Ignore disposal exception
                    }
                    finally
                    {
                        CenServer = null;
                    }
                }
                throw;
            }
            return true;
        }
        #endregion
        #region IProductComposable
        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            var other = composable as CenSpectrometerInterfaceUsb;
            if (other == null)
                return;

            // Only interfaces of this same type with an identical ConnectionString clash, two
            // empty ones included. Even then they clash only when both parent devices are enabled.
            if (ConnectionString != other.ConnectionString)
                return;

            // check for same interface state
            if ((IsParentDeviceEnabled() && composable.IsParentDeviceEnabled()))
                throw new DuplicateObjectException(UniqueID, composable.UniqueID, "spectrometer interface", Name, composable.Name);
        }
        #endregion
        #region Support Methods
        /// <summary>
        /// Returns available connection types for interface
        /// sorted by LibUSB and USB
        /// </summary>
        private List<string> ScanConnections(out int countLibUsb, bool throwExceptionForMissingCzCanSrv)
        {
            var devList = SolvoTia.CenServer.ScanConnections(DeviceConnectionType.LibUsb);
            // The count is taken before the USB devices are appended. Entries at indexes below it
            // are libusb devices, and the index test in PostSubcomponentsInit relies on that
            // order.
            countLibUsb = devList.Count;
            try
            {
                devList.AddRange(SolvoTia.CenServer.ScanConnections(DeviceConnectionType.Usb));
            }
            catch (Exception ex) when (ex is System.InvalidCastException
                                    || ex is COMException
                                    || ex is PlatformNotSupportedException) // thrown for 64bit dll
            {
                // The USB part is dropped silently unless no libusb device was found and the
                // caller asked for the failure to be reported. Otherwise the libusb list is
                // returned on its own.
                if (countLibUsb == 0 && throwExceptionForMissingCzCanSrv)
                    throw new NotInitializedException(UniqueID, $"No device connected via LibUsb found and CZCanSrv is not installed, registered or running ({ex.Message}).\nPlease check the Windows Device Manager.", Name);
            }
            return devList;
        }

        #endregion
    }
}
