/*
 * Windows helper that lists attached USB devices by serial number through a short-lived
 * CZcanService and hands out new service instances for connecting.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Common.Logging;
using CALREFEN.Driver;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia
{
    #pragma warning disable CS0618 // Type or member is obsolete
        [TargetPlatform(TargetPlatform.Windows)]
        #pragma warning restore CS0618 // Type or member is obsolete
        public class CenServerWin32 : ICenServerHelper
    {
        /// <summary>
        /// Each serial number is returned once, and devices whose properties cannot be read are
        /// skipped. A COMException or FileNotFoundException is logged as a warning, and the serials
        /// gathered so far, possibly none, are returned; the using block disposes the service
        /// either way.
        /// </summary>
        public List<string> UsbConnections()
        {
            var serialNumbers = new List<string>();
            try {
                using (var czCanService = new CZcanService(DeviceConnectionType.CZCan)) {
                    czCanService.Open(null, 0);
    
                    var nDevices = czCanService.SearchUSBDevices();
                    for (int i = 0; i < nDevices; i++) {
                        string serialNumber = null;
                        short firmWareVersion = 0;
                        string hardWareType = null;
                        if (czCanService.GetUSBDeviceProperties(i, ref firmWareVersion, ref serialNumber,
                                                                ref hardWareType) &&
                            !serialNumbers.Contains(serialNumber)) {
                            serialNumbers.Add(serialNumber);
                        }
                    }
    
                    czCanService.Close();
                }
            } catch (System.Runtime.InteropServices.COMException exception){
                Logger.Warning(exception);
            } catch (System.IO.FileNotFoundException exception) {
                Logger.Warning(exception);
            }  
            return serialNumbers;
        }
        
        /// <summary>
        /// The caller owns the returned service and its disposal; Open is not called here.
        /// </summary>
        public IDeviceComService GetUsbConnection() {
            return new CZcanService(DeviceConnectionType.CZCan);
        }
    }
}
