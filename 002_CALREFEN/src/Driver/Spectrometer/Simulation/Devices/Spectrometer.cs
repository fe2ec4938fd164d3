/*
 * Builds the component tree of a simulated spectrometer device. A derived device creates and links
 * a measurement unit in CreateChildComponents, then calls CreateChildren. CreateChildren gets
 * simulated modules from DriverComposableFactory and takes the first frame of the sample module.
 * On that frame it creates one or two continuous lamps and zero to two multiplexers, and hands
 * them all to the factory to build a spectral measurement channel on the device's first spectral
 * measurement unit. Once that channel exists, lamps can be forced on, and digital input and output
 * channels are linked to the same frame. The service-mode actions pass this device to same-named
 * overloads.
 */
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;

namespace CALREFEN.Driver.Spectrometer.Simulation.Devices
{
    /// <summary>
    /// Base for simulated devices; derived classes choose the measurement unit and module layout,
    /// and this class assembles lamps, multiplexers and digital channels around them.
    /// </summary>
    public abstract class SimCoronaDeviceBase : SpectrometerDeviceBase
    {
        /// <summary>
        /// Backing store for DeviceAddress; a null or empty value is replaced by the simulation
        /// default on the next read.
        /// </summary>
        private string _deviceAddress;
        /// <summary>
        /// Implementations must link a spectral measurement unit before calling CreateChildren,
        /// because CreateChildren quietly does nothing when the device has none.
        /// </summary>
        public abstract override void CreateChildComponents();

        /// <summary>
        /// Follows DeviceAddress, so it reports the simulation default when no address was set.
        /// </summary>
        public override string DeviceInfo => DeviceAddress;

        /// <summary>
        /// Read by SimCoronaVisDoubleBeamDevice to choose which measurement unit class it creates.
        /// </summary>
        public bool CreatePelbeVelMeasurementUnit { get; set; }

        public override string DeviceAddress
        {
            get
            {
                // The default is stored in the field, so later reads return it until a non-empty
                // address is set.
                if (string.IsNullOrEmpty(_deviceAddress))
                {
                    _deviceAddress = "Simulation ";
                }

                return _deviceAddress;
            }
            set { _deviceAddress = value; }
        }

        /// <summary>
        /// Fills the device's first spectral measurement unit with a channel built from simulated
        /// modules for the given descriptor type; the flags pick the lamp and multiplexer layout
        /// and are also passed on to the channel factory.
        /// </summary>
        public static void CreateChildren(ISpectrometerDevice dev, ModulesDescriptorType modulesDescriptorType, bool internalMaximumReferenceSupport, bool isTransmission, bool tiltMirror, bool isGarmerioSS, bool isLampAlwaysOn)
        {
            var mu = dev.MeasurementUnits.OfType<ISpectralMeasurementUnit>().FirstOrDefault();
            // With no spectral measurement unit there is nothing to attach to, so it returns
            // without error.
            if (mu == null) { return; }

            // Declared outside the try so the catch block can dispose whatever was created before
            // a failure.
            SimSpectrometerFrame frame = null;
            ISpectralContinuousLampControl lamp = null;
            SimSpectrometerMultiplexer mux = null;
            var muxs = new List<ISpectralMultiplexerControl>();
            var lamps = new List<ILampControl>();
            try
            {
                // The factory returning null is turned into a ComposableException that names the
                // requested descriptor type.
                var moduleDescriptor = DriverComposableFactory.CreateSimModules(modulesDescriptorType, internalMaximumReferenceSupport, isTransmission);
                if (moduleDescriptor == null) { throw new ComposableException(string.Format("Can not create spectrometer modules for {0}".Localize(), modulesDescriptorType)); }

                // All lamps, multiplexers and digital channels are created on this first frame of
                // the sample module.
                frame = ((SimSpectrometerModule)moduleDescriptor.SampleModule).Frames[0];

                lamp = DriverComposableFactory.CreateContinuousLamp(frame);
                lamps.Add(lamp);

                // A tilt mirror adds a second lamp in slot 2, and the two lamps get the name
                // suffixes Standard and Replacement.
                if (tiltMirror)
                {
                    ((IComposable)lamp).GenericNameAppendix = " Standard";

                    var lampReplacement = DriverComposableFactory.CreateContinuousLamp(frame) as SimSpectrometerContinuousLamp;
                    lampReplacement.SlotIndex = 2;
                    ((IComposable)lampReplacement).GenericNameAppendix = " Replacement";
                    lamps.Add(lampReplacement);
                }

                // Multiplexers are created only with internal maximum reference support; without
                // it, muxs stays empty when it is passed to the channel factory.
                if (internalMaximumReferenceSupport)
                {
                    if (tiltMirror)
                    {
                        // Reference multiplexer in slot 4: channel 2 for sample and dark
                        // measurements, channel 1 for native sample.
                        mux = DriverComposableFactory.CreateMultiplexer(frame) as SimSpectrometerMultiplexer;
                        ((IComposable)mux).GenericNameAppendix = " Reference D6";
                        mux.SlotIndex = 4;
                        mux.DefaultChannels = new Dictionary<SpectralOperationBehavior, uint>();
                        mux.DefaultChannels.Add(SpectralOperationBehavior.SampleMeasurementBehaviour, 2);
                        mux.DefaultChannels.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, 2);
                        mux.DefaultChannels.Add(SpectralOperationBehavior.NativeSample, 1);
                        muxs.Add(mux);

                        // Tilt mirror multiplexer in slot 3: channel 2 for sample, channel 1 for
                        // dark and channel 2 for native sample, so dark differs from sample on
                        // this one and native sample differs on the reference one.
                        SimSpectrometerMultiplexer tiltMuxm = DriverComposableFactory.CreateMultiplexer(frame) as SimSpectrometerMultiplexer;
                        ((IComposable)tiltMuxm).GenericNameAppendix = " Tilt mirror D5";
                        tiltMuxm.SlotIndex = 3;
                        tiltMuxm.DefaultChannels = new Dictionary<SpectralOperationBehavior, uint>();
                        tiltMuxm.DefaultChannels.Add(SpectralOperationBehavior.SampleMeasurementBehaviour, 2);
                        tiltMuxm.DefaultChannels.Add(SpectralOperationBehavior.DarkMeasurementBehaviour, 1);
                        tiltMuxm.DefaultChannels.Add(SpectralOperationBehavior.NativeSample, 2);
                        muxs.Add(tiltMuxm);
                    }
                    else
                    {
                        // Without a tilt mirror there is a single multiplexer with the factory's
                        // default slot and channels.
                        mux = DriverComposableFactory.CreateMultiplexer(frame) as SimSpectrometerMultiplexer;
                        muxs.Add(mux);
                    }
                }

                // The final argument is passed as false in this call.
                DriverComposableFactory.CreateSpectralMeasurementChannel(mu, moduleDescriptor, lamps, muxs, internalMaximumReferenceSupport, isTransmission, isGarmerioSS, isLampAlwaysOn, false);
            }
            catch (System.Exception)
            {
                // Disposes what was created and rethrows, so the caller still sees the original
                // exception.
                frame?.Dispose();
                lamp?.Dispose();
                mux?.Dispose();
                throw;
            }

            // Runs after the try block, so it is reached only when the channel was built without
            // an exception.
            if (isLampAlwaysOn)
            {
                ForceLampAlwaysOn(dev);
            }

            // The digital channels share the frame with the lamps and multiplexers.
            CreateDigitalChannels(dev, frame);
        }

        /// <summary>
        /// Calls ForceLampAlwaysOn on each SpectralSpectrumSource of the first spectral measurement
        /// unit; sources of other types are skipped, and a device without such a unit is left
        /// unchanged.
        /// </summary>
        public static void ForceLampAlwaysOn(ISpectrometerDevice dev)
        {
            var mu = dev.MeasurementUnits.OfType<ISpectralMeasurementUnit>().FirstOrDefault();
            if (mu == null) { return; }
            foreach (var ssrc in mu.SpectrumSources.OfType<SpectralSpectrumSource>())
            {
                ssrc.ForceLampAlwaysOn();
            }
        }

        /// <summary>
        /// Creates the input channel and then the output channel, linking each to the device right
        /// away; if either step throws, both created channels are disposed, including one already
        /// linked, and the exception is rethrown.
        /// </summary>
        protected static void CreateDigitalChannels(ISpectrometerDevice dev, SimSpectrometerFrame frame)
        {
            IDigitalInputChannel digitalInputChannel = null;
            IDigitalOutputChannel digitalOutputChannel = null;

            try
            {
                digitalInputChannel = DriverComposableFactory.CreateDigitalInputChannel(frame);
                dev.AddLink(digitalInputChannel, false);

                digitalOutputChannel = DriverComposableFactory.CreateDigitalOutputChannel(frame);
                dev.AddLink(digitalOutputChannel, false);
            }
            catch (System.Exception)
            {
                if (digitalInputChannel != null) { digitalInputChannel.Dispose(); }
                if (digitalOutputChannel != null) { digitalOutputChannel.Dispose(); }
                throw;
            }
        }

        /// <summary>
        /// These actions are offered only in service mode, and each passes this device to the
        /// matching overload.
        /// </summary>
        [ComposableAction("LoadDeviceCfgFromHw", "://L/SLoad device configuration from hardware", "://L/SLoad device configuration from hardware", IsServiceModeOnly = true)]
        public ComposableActionResult LoadDeviceCfgFromHw()
        {
            return LoadDeviceCfgFromHw(this);
        }

        [ComposableAction("SaveDeviceCfgToHw", "://L/SSave device configuration to hardware", "Save device configuration to hardware", IsServiceModeOnly = true)]
        public ComposableActionResult SaveDeviceCfgToHw()
        {
            return SaveDeviceCfgToHw(this, true, "");
        }

        [ComposableAction("SelectDeviceCfgAndSaveToHw", "://L/SSave configuration file to hardware", "://L/S", IsServiceModeOnly = true)]
        public ComposableActionResult SelectDeviceCfgAndSaveToHw()
        {
            return SelectDeviceCfgAndSaveToHw(this);
        }

        [ComposableAction("SelectDeviceCfgAndPrepareFactoryDevice", "://L/SPrepare configuration file for saving to hardware", "://L/S", IsServiceModeOnly = true)]
        public ComposableActionResult SelectDeviceCfgAndPrepareFactoryDevice()
        {
            return SelectDeviceCfgAndPrepareFactoryDevice(this);
        }

        [ComposableAction("DeleteDeviceCfgOnHw", "://L/SDelete device configuration on hardware", "://L/SDelete device configuration on hardware", IsServiceModeOnly = true)]
        public ComposableActionResult DeleteDeviceCfgOnHw()
        {
            return DeleteDeviceCfgOnHw(this);
        }
    }

    /// <summary>
    /// Simulated VIS double-beam device whose measurement unit class depends on
    /// CreatePelbeVelMeasurementUnit.
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.Simulation.VIS DB")]
    public class SimCoronaVisDoubleBeamDevice : SimCoronaDeviceBase
    {
        public override void CreateChildComponents()
        {
            ISpectralMeasurementUnit mu;
            if (CreatePelbeVelMeasurementUnit)
            {
                // The pelbevel option only changes the measurement unit type. The module
                // layout stays the same.
                mu = new Driver.MeasurementUnits.GarmerioReflectionMeasurementUnit();
            }
            else
            {
                mu = new Driver.MeasurementUnits.ReflectionMeasurementUnit();
            }

            // Linked before CreateChildren, which looks up the first spectral measurement unit of
            // the device.
            AddLink(mu, false);

            // With every option false, this layout gets one lamp and no multiplexers.
            CreateChildren(this, ModulesDescriptorType.VisDoubleBeam, isTransmission: false, tiltMirror: false, isGarmerioSS: false, isLampAlwaysOn: false, internalMaximumReferenceSupport: false);
        }
    }
}
