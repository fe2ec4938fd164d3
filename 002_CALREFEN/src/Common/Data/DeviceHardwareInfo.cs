using CALREFEN.Driver;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Plain data holder describing the hardware and firmware of one device; no member validates or
    /// derives another, so consistency is up to whoever fills it.
    /// </summary>
    public class DeviceHardwareInfo
    {
        public string ProductName { get; set; }

        public string SapNumber { get; set; }

        /// <summary>
        ///     Electronic revision is the hardware revision
        /// </summary>
        public uint ElectronicRevision { get; set; }

        public uint FirmwareBundleVersion { get; set; }

        public string FirmwareBundleInfo { get; set; }

        public string ProductRevisionInfo { get; set; }

        public string DeviceSerial { get; set; }

        public bool SupportsFirmwareUpdate { get; set; }

        /// <summary>
        /// Set by whoever fills the object; nothing here checks it against the other members.
        /// </summary>
        public bool HasValidHardwareInfo { get; set; }

        /// <summary>
        /// Holds exception text as a string rather than an exception object, so the whole type
        /// stays plain data.
        /// </summary>
        public string Exception { get; set; }

        public bool HasValidApp { get; set; }

        public string FirmwareFileNameWithoutPath { get; set; }

        public uint AppMajor { get; set; }

        public uint AppMinor { get; set; }

        /// <summary>
        ///     A driver can have multiple COMPONENTS (channel classes / banks)
        ///     In this case the driver has an address, on which hardware can be read.
        ///     If only single channel is available, the address can be used to control the single channel.
        ///     When reading CommonHardwareInfos, this address could be different from the one we need to query channel
        ///     information (like isoversampling, currentnoise, ...)
        ///     e.g. SEC
        ///     we cannot query channel information on all banks at once, we have to query channel information on the bank
        ///     directly.
        ///     but we can read CommonHardwareInfos from controller
        ///     This Property tells you which address has to be used for reading channel information. It can differ from
        ///     <see cref="DeviceAddress" />.
        /// </summary>
        public byte ComponentAddressForInfos { get; set; }

        /// <summary>
        ///     The Device address that is used to read HardwareInfo from the device.
        /// </summary>
        public string DeviceAddress { get; set; }

        public DeviceConnectionType ConnectionType { get; set; }
    }
}
