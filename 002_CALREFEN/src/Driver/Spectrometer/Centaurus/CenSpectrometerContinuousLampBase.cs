/*
 * Drives a continuous lamp in a Centaurus spectrometer frame through the frame's command channel
 * and a shared descriptor/device-property helper. The lamp's device id is built from IndexOffset
 * plus Index and is stamped onto every command sent through ExecuteCmd. The helper must be
 * re-initialised with the frame and current device id whenever Index changes, which SetLightSource
 * does. Most descriptor reads and writes pass straight through to that helper.
 */
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants;
using System;
using System.Linq;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Services;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    public abstract class CenSpectrometerContinuousLampBase : SpectralContinuousLampBase, ILightSource, ICenDescriptorHandling
    {
        private uint _index;

        /// <summary>
        /// Shared helper for descriptor and device-property access; it stays bound to the frame and
        /// device id given in its last Init call.
        /// </summary>
        protected CenDescriptorAndDevicePropertyHandling _descriptorAndDevicePropertyHandling =
            new CenDescriptorAndDevicePropertyHandling();

        /// <summary>
        /// Lazily filled cache of the allowed Index values, read from the Index property attribute.
        /// </summary>
        private uint[] _availableLightSourceIndexes;

        public string SerialNo { get; protected set; }

        /// <summary>
        /// Example: IndexOffset 0 and Index 2 give device id 2.
        /// </summary>
        public byte DeviceId => ((byte)(IndexOffset + Index));
        /// <summary>
        /// Reports 0 when no frame is linked.
        /// </summary>
        public byte CANAddress => Frame?.DestinationAddress ?? 0;

        [Property("index", "Index", "Hardware Reference", "Index of lamp", 1U,
            AvailableValues=new object[]{ 1U, 2U },
            EditorType=EditorType.ListSelect)]
        public virtual uint Index
        {
            get => _index;
            set
            {
                // Only a real change clears the runtime state, so setting the same index again
                // keeps the current state.
                if (_index != value)
                {
                    _index = value;
                    RuntimeState = SpectralContinuousLampRuntimeState.Undefined;
                }
            }
        }

        [Property("indexOffset", "Index offset", "Hardware Reference", "Offset for lamp index", (uint)0,
            IsVisible = false)]
        public uint IndexOffset { get; set; }

        [ComposableLink(ComposableKind.SpectrometerFrame, new[] { "Cen Spectrometer Frame" }, 0, 1, 1)]
        public virtual IComposableCollection<ICenFrame> Frames { get; set; }

        public bool IgnoreAdvertiseAndCheck { get; set; }

        /// <summary>
        /// Only the first linked frame is used; it is null when none is linked.
        /// </summary>
        internal ICenFrame Frame => Frames.FirstOrDefault();

        protected CenSpectrometerContinuousLampBase()
        {
            IgnoreAdvertiseAndCheck = false;
        }

        public override bool PostSubcomponentsInit()
        {
            // Runtime state is reset before the first switch so it starts from an undefined state.
            RuntimeState = SpectralContinuousLampRuntimeState.Undefined;

            FirstSwitch(InitOpensMeasuringbeam);

            return true;
        }

        public virtual bool ExecuteCmd(IDeviceCmd cmd)
        {
            // The device id is stamped on the command before forwarding, so the frame routes it to
            // this lamp.
            cmd.DeviceId = DeviceId;
            // Yields false when there is no frame as well as when the frame reports failure.
            return Frame?.ExecuteCmd(cmd) == true;
        }

        public virtual void SetDeviceIdOfCommands()
        {
            // Must be repeated after Index or IndexOffset changes, or helper calls keep addressing
            // the old device id.
            _descriptorAndDevicePropertyHandling.Init(Frame, DeviceId);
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

        public string ReadSapNo()
        {
            return _descriptorAndDevicePropertyHandling.ReadSapNo();
        }

        public virtual string ReadSerialNo()
        {
           return _descriptorAndDevicePropertyHandling.ReadSerialNo();
        }

        public string ReadProductRevision()
        {
            return _descriptorAndDevicePropertyHandling.ReadProductRevision();
        }

        public void WriteProductRevision(string value)
        {
            _descriptorAndDevicePropertyHandling.WriteProductRevision(value);
        }

        public IPropertyCollection ReadAllDescriptors()
        {
            return _descriptorAndDevicePropertyHandling.ReadAllDescriptors();
        }

        public PropertyCollection ReadAllDeviceProperties()
        {
            var ret = _descriptorAndDevicePropertyHandling.ReadDeviceProperties(
                DevicePropertyDefinitions.ServiceIds.Led, out var props);

            // Any nonzero status from the helper yields null instead of a partial collection.
            if (ret != 0) return null;

            return props;
        }

        public uint GetLightSource()
        {
            return Index;
        }

        public void SetLightSource(uint index)
        {
            // A null list of indexes counts as not allowed, so it also throws.
            if (!(GetAvailableLightSourceIndexes()?.Contains(index) ?? false))
            {
                throw new ArgumentOutOfRangeException();
            }

            Index = index;
            // The helper is rebound after the index change so later reads and writes reach the
            // newly selected lamp.
            SetDeviceIdOfCommands();
        }

        public uint[] GetAvailableLightSourceIndexes()
        {
            // Uses the runtime type's Index attribute, so a subclass that overrides Index with
            // other values gets its own list; with the base attribute this gives {1, 2}. A null
            // result is not cached and is computed again on the next call.
            return _availableLightSourceIndexes ??= GetType().GetProperty("Index")
            ?.GetCustomAttributes(typeof(PropertyAttribute),
                    true).OfType<PropertyAttribute>().First()
                .AvailableValues.Cast<uint>().ToArray();
        }

        public uint GetTargetVoltageMv(int channel)
        {
            // Channel 0 selects set point 1; any other channel, such as 1 or -1, selects set point
            // 2.
            if (channel == 0)
            {
                return _descriptorAndDevicePropertyHandling.ReadLampDefaultSetPoint1();
            }

            return _descriptorAndDevicePropertyHandling.ReadLampDefaultSetPoint2();
        }

        public void SetTargetVoltageMv(int channel, uint voltageMv)
        {
            // Same channel rule as GetTargetVoltageMv: 0 writes set point 1, anything else writes
            // set point 2.
            if (channel == 0)
            {
                _descriptorAndDevicePropertyHandling.WriteLampDefaultSetPoint1(voltageMv);
                return;
            }

            _descriptorAndDevicePropertyHandling.WriteLampDefaultSetPoint2(voltageMv);
        }
    }
}
