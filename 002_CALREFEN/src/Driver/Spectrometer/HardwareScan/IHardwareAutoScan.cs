using System.Collections.Generic;

namespace CALREFEN.Driver.Spectrometer.HardwareScan
{
    /// <summary>
    /// Provides methods to find and reconfigure a spectral device within a network
    ///
    /// The implementing class must have an argumentless constructor!
    /// </summary>
    public interface IHardwareAutoScan
    {
        /// <summary>
        /// Try to reconfigure a given spectral device to address it's driver can
        /// communicate with it
        /// </summary>
        /// <param name="device"></param>
        void ModifyIP(EthDevice device);

        /// <summary>
        /// Scans an interface for reachable spectral devices
        /// </summary>
        /// <param name="ethInterface">Network interface with proper ip settings</param>
        /// <returns>Collection containing available spectral device</returns>
        IList<EthDevice> ScanInterface(EthInterface ethInterface);

        /// <summary>
        /// Sets the network interface to the given ip address
        /// </summary>
        /// <param name="ipAddress"></param>
        void ResetInterface(string ipAddress); 

        /// <summary>
        /// Scans all physical network interfaces for reachable spectral devices
        /// </summary>
        /// <param name="regExPattern">Regular expression to filter the interfaces </param>
        /// <param name="includePattern">Consider the regular expression as white list</param>
        /// <returns>Collection containing available spectral device</returns>
        IList<EthDevice> ScanInterfaces(string regExPattern, bool includePattern);
    }
}
