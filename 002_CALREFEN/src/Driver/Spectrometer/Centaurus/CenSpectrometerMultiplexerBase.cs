using CALREFEN.Common;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    /// <summary>
    /// Base class for driver implementations of spectrometer multiplexer.
    /// </summary>
    public abstract class CenSpectrometerMultiplexerBase : CALREFEN.Driver.Core.SpectralMultiplexerBase, ICenDescriptorHandling
    {
        #region accessing driver interface

        /// <summary>
        /// Provides the API to transfer the communication frames.
        /// </summary>
        public virtual ICenFrame Frame { get; set; }

        /// <summary>
        /// Card index os this module on the CAN bus responsible for this service.
        /// </summary>
        public virtual uint Index { get; set; }

        /// <summary>
        /// The target CAN addres for this module on the CAN bus responsible for this service.
        /// 
        /// </summary>
        public byte CANAddress
        {
            get
            {
                // Read once into a local so the null check and the later use see the same frame;
                // returns 0 when no frame is assigned.
                var frame = Frame;
                if (frame == null)
                    return 0;

                return frame.DestinationAddress;
            }
        }

        /// <summary>
        /// The target device id for this module on the CAN bus responsible for this service.
        /// </summary>
        public byte DeviceId
        {
            get
            {
                // Truncated to a byte, so for example index 256 gives device id 0.
                return (byte)Index;
            }
        }
        /// <summary>
        /// The handler is bound to the frame and device id before the base init, because the base
        /// init and later descriptor reads go through it.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            this._descriptorAndDevicePropertyHandling.Init(this.Frame, (byte)Index);
            base.PreSubcomponentsInit();
        }

        public string ReadSerialNo()
        {
            return _descriptorAndDevicePropertyHandling.ReadSerialNo();
        }

        /// <summary>
        /// Result is a raw string; callers such as LcsSpectrometerModule strip leading zeros and
        /// dashes before comparing it.
        /// </summary>
        public string ReadSapNo()
        {
            return _descriptorAndDevicePropertyHandling.ReadSapNo();
        }

        public string ReadProductRevision()
        {
            return _descriptorAndDevicePropertyHandling.ReadProductRevision();
        }

        public void WriteProductRevision(string value)
        {
            _descriptorAndDevicePropertyHandling.WriteProductRevision(value);
        }

        public string ReadHwName()
        {
            return _descriptorAndDevicePropertyHandling.ReadHwName();
        }

        public uint ReadDeviceRevision()
        {
            return _descriptorAndDevicePropertyHandling.ReadDeviceRevision();
        }

        public uint ReadFirmwareBundleVersion()
        {
            return _descriptorAndDevicePropertyHandling.ReadFirmwareBundleVersion();
        }

        public string ReadFirmwareBundleInfo()
        {
            return _descriptorAndDevicePropertyHandling.ReadFirmwareBundleInfo();
        }

        public IPropertyCollection ReadAllDescriptors()
        {
            return _descriptorAndDevicePropertyHandling.ReadAllDescriptors();
        }
        #endregion

        #region private attributes
        /// <summary>
        /// Created with the object but unusable until PreSubcomponentsInit calls Init; every Read
        /// and Write method depends on that call.
        /// </summary>
        protected CenDescriptorAndDevicePropertyHandling _descriptorAndDevicePropertyHandling = new CenDescriptorAndDevicePropertyHandling();
        #endregion
    }
}
