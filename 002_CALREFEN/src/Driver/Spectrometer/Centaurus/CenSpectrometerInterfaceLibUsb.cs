/*
 * Implements the libusb transport for the Cen interface. PostSubcomponentsInit scans the connected
 * devices and picks the one named by ConnectionString, or the only one present. It then creates
 * the CenServer with the configured timeout and runs the broadcast CAN scan with its reset
 * fallback. AlreadyInUseException passes through with a new message, and other failures become
 * NotInitializedException. The nested handler disposes and drops the server whatever was thrown.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.Frames;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableType(ComposableKind.HardwareInterface, "Cen libusb")]
    public class CenSpectrometerInterfaceLibUsb : CenSpectrometerInterfaceBase
    {
        #region ICenInterface

        [Property("usbDeviceName", "USB device name", "Hardware Reference",
          "USB identificator of the centaurus device", "")]
        public override string ConnectionString { get; set; }

        public override DeviceConnectionType ConnectionType => DeviceConnectionType.LibUsb;

        /// <summary>
        /// This override is shown in the editor, with a default of 1000 ms and limits of 100 and
        /// 60000 ms.
        /// </summary>
        [Property("commandExecutionTimeout", "Timeout in ms", "Hardware Reference",
          "Minimum timeout in milliseconds for command execution",
          1000u, 100u, 60000u, IsVisible = true)]
        public override uint CommandExecutionTimeoutMs { get; set; }

        public override List<string> ScanConnections()
        {
            return LibUsbDeviceComService.ScanConnections();
        }

        public override bool PostSubcomponentsInit()
        {
            try
            {
                try
                {
                    var conns = ScanConnections();
                    if (conns == null || conns.Count == 0)
                        throw new NotInitializedException(UniqueID, "No USB devices available.", Name);

                    //some string has been entered, check if it is available
                    if (!string.IsNullOrEmpty(ConnectionString))
                    {
                        // Example: with ["A", "B"] found, the name "b" matches case-insensitively.
                        // An empty name throws in the else branch because the choice would be
                        // ambiguous.
                        if (conns.All(x => string.Compare(x, ConnectionString, System.StringComparison.InvariantCultureIgnoreCase) != 0))
                            throw new NotInitializedException(UniqueID, "No USB device available for the specified connection string.", Name);
                    }
                    else
                    {
                        // if no device is specified check for number of available devices
                        if (conns.Count > 1)
                            throw new NotInitializedException(UniqueID, "More than one USB device available. Specify the device to use.", Name);
                    }

                    // Reached with a matching name, or with an empty name and exactly one device.
                    // In the latter case the empty string is passed on as is, not replaced by the
                    // scanned name.
                    CenServer = new CenServer(ConnectionType, ConnectionString, true, 0);
                    CenServer.TimeoutMs = (int)CommandExecutionTimeoutMs;
                    // Finding no component is handed to the reset fallback, whose own scan reports it if it persists.
                    try
                    {
                        AvailableCanAddresses.AddRange(GetAvailableCanAddresses(0xFF, 100));
                    }
                    catch (System.Exception ex) when (!(ex is System.ServiceModel.CommunicationException))
                    {
                    }
                    FallbackForMissingAddresses();
                }
                catch (AlreadyInUseException ex)
                {
                    throw new AlreadyInUseException(UniqueID, $"Error opening connection to device '{ConnectionString}'. {ex.Message}", Name);
                }
                catch (System.Exception ex)
                {
                    // This is an exact type test: a NotInitializedException raised above keeps its
                    // message. Subclasses and all other exceptions are wrapped together with the
                    // connection string.
                    if (ex.GetType() == typeof(NotInitializedException))
                        throw;
                    throw new NotInitializedException(UniqueID, $"Error opening connection to '{ConnectionString}'. {ex.Message}", Name);
                }
            }
            catch (System.Exception)
            {
                // Sees every exception, including those thrown by the inner catches. It disposes
                // the server, ignoring disposal errors, then rethrows unchanged.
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
            var other = composable as CenSpectrometerInterfaceLibUsb;
            if (other == null)
                return;

            // Two interfaces of this type with the same ConnectionString clash when both parent
            // devices are enabled. Two empty strings also count as the same.
            if (ConnectionString != other.ConnectionString)
                return;

            // check for same interface state
            if ((IsParentDeviceEnabled() && composable.IsParentDeviceEnabled()))
                throw new DuplicateObjectException(UniqueID, composable.UniqueID, "spectrometer interface", Name, composable.Name);
        }
        #endregion
    }
}
