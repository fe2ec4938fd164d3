/*
 * Lists the Windows USB devices and serial ports through which a device can be reached, and
 * creates unopened CZcanService connections of either kind. USB discovery opens one service,
 * searches the bus and collects distinct device descriptions. Serial discovery opens a separate
 * service for each enumerated port and keeps a port only if a GetCanAddressesCmd succeeds on it. A
 * FileNotFoundException, and for serial ports also a COMException, is logged as a warning, and the
 * list built so far is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CALREFEN.Common;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Usb.Legacy
{
    [TargetPlatform(TargetPlatform.Windows)]
    public class CenServerWin32 : ICenServerHelper
    {
        #region public

        public List<string> UsbConnections()
        {
            List<string> ret = new List<string>();

            try
            {
                using (CZcanService can = new CZcanService(DeviceConnectionType.Usb))
                {
                    short typID = 0;
                    string desc = null;
                    string serialStr = null;

                    can.Open(null, 0);

                    // Indices 0 through count-1 are queried, and a device whose properties cannot
                    // be read is skipped.
                    int count = can.SearchUSBDevices();
                    for (int i = 0; i < count; i++)
                    {
                        if (can.GetUSBDeviceProperties(i, ref typID, ref desc, ref serialStr))
                        {
                            // Descriptions are deduplicated, so two devices with the same
                            // description appear only once.
                            if (!ret.Contains(desc))
                                ret.Add(desc);
                        }
                    }

                    can.Close();
                }
            }
            catch (FileNotFoundException ex)
            {
                Logger.Warning(ex);
            }

            return ret;
        }

        public List<string> Rs232Connections()
        {
            List<string> ret = new List<string>();

            try
            {
                using (CZcanService can = new CZcanService(DeviceConnectionType.RS232))
                {
                    // Ports are probed only when the enumeration yields an array; otherwise the
                    // result stays empty.
                    if (can.EnumerateRS232Ports is System.Array array)
                    {
                        // One command instance is reused for every port.
                        var scan = new GetCanAddressesCmd();
                        foreach (var port in array)
                        {
                            int intPort = System.Convert.ToInt32(port);

                            // Each port is probed with its own service, while the outer one only
                            // enumerates; a responding port is reported as COM plus its number, so
                            // port 3 becomes COM3.
                            IDeviceComService can1 = new CZcanService(DeviceConnectionType.RS232);
                            if (can1.Open(null, intPort))
                            {
                                if (can1.ExecuteCmd(scan))
                                    ret.Add($"COM{intPort}");

                                can1.Close();
                            }
                        }
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Logger.Warning(ex);
            }
            catch (FileNotFoundException ex)
            {
                Logger.Warning(ex);
            }

            return ret;
        }

        /// <summary>
        /// The returned services are not opened here; callers must open them before use.
        /// </summary>
        public IDeviceComService GetUsbConnection()
        {
            return new CZcanService(DeviceConnectionType.Usb);
        }

        public IDeviceComService GetRs232Connection()
        {
            return new CZcanService(DeviceConnectionType.RS232);
        }

        #endregion
    }
}
