using CALREFEN.Common;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    /// <summary>
    /// Reads descriptors from one device. Of the strings read here, only ProductRevision has a
    /// write counterpart.
    /// </summary>
    public interface ICenDescriptorHandling
    {
        /// <summary>
        /// CANAddress and DeviceId are single bytes, so each ranges from 0 to 255.
        /// </summary>
        byte CANAddress { get; }
        byte DeviceId { get; }

        /// <summary>
        /// Read device serial number
        /// </summary>
        string ReadSerialNo();

        /// <summary>
        /// Read SAP number
        /// </summary>
        string ReadSapNo();

        /// <summary>
        /// Read product revision string
        /// </summary>
        string ReadProductRevision();

        /// <summary>
        /// Write product revision string
        /// </summary>
        /// <param name="value"></param>
        void WriteProductRevision(string value);

        /// <summary>
        /// Read hardware name string
        /// </summary>
        string ReadHwName();

        /// <summary>
        /// Read device revision
        /// </summary>
        uint ReadDeviceRevision();

        /// <summary>
        /// Read firmware bundle version
        /// </summary>
        uint ReadFirmwareBundleVersion();

        /// <summary>
        /// Read firmware bundle information
        /// </summary>
        string ReadFirmwareBundleInfo();

        /// <summary>
        /// Read all device descriptors
        /// </summary>
        IPropertyCollection ReadAllDescriptors();
    }
}
