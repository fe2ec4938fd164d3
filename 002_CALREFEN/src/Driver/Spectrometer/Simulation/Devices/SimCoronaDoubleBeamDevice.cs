/*
 * Defines simulated spectrometer devices; most are registered through ComposableType under the
 * names given in their attributes. Each device differs only in the measurement unit it links and
 * in the descriptor and flags it passes to CreateChildren from SimCoronaDeviceBase.
 * CreateChildComponents always links the unit first and then builds the modules; some devices
 * afterwards pass UseFixedDistanceMm of their unit to ShowConfigurationProperty. The
 * CreateInstance factories construct a device and call CreateChildComponents, which a caller
 * constructing a device directly must do itself. The triple-beam devices build the reference beam
 * from double-beam modules and take the sample beam from a separately built single-beam device.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Extensions;

namespace CALREFEN.Driver.Spectrometer.Simulation.Devices
{
    /// <summary>
    /// Pairs a ReflectionMeasurementUnit with the VisNirDoubleBeam descriptor and all flags false.
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.Simulation.VIS-NIR DB")]
    public class SimCoronaVisNirDoubleBeamDevice : SimCoronaDeviceBase
    {
        #region IComposable Members

        /// <summary>
        /// The unit is linked before CreateChildren runs. Only afterwards is its UseFixedDistanceMm
        /// property passed to ShowConfigurationProperty, because that call reads the unit's
        /// ComposableProperties.
        /// </summary>
        public override void CreateChildComponents()
        {
            var reflectionUnit = new ReflectionMeasurementUnit();
            ((IComposable)this).AddLink(reflectionUnit, false);

            // Across this file, the first flag is true only for the sequential variants and the
            // second only for the transmission-unit devices. The third and fourth flags are always
            // false, and the last is set only by the single-beam reflection device.
            CreateChildren(this, ModulesDescriptorType.VisNirDoubleBeam, false, false, false, false, false);

            ShowConfigurationProperty(((IComposable)reflectionUnit).ComposableProperties, "UseFixedDistanceMm",
                true);
        }

        /// <summary>
        /// Convenience method to create default device
        /// </summary>
        /// <returns></returns>
        public static SimCoronaVisNirDoubleBeamDevice CreateInstance()
        {
            // The device is returned with its children already created, ready to use.
            var device = new SimCoronaVisNirDoubleBeamDevice();
            device.CreateChildComponents();
            return device;
        }

        #endregion
    }


    /// <summary>
    /// Same as the reflection variant, but it links a TransmissionMeasurementUnit and sets the
    /// second flag.
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.Simulation.VIS-NIR DB Transmission")]
    public class SimCoronaVisNirDoubleBeamTransmissionDevice : SimCoronaDeviceBase
    {
        #region IComposable Members

        public override void CreateChildComponents()
        {
            var transmUnit = new TransmissionMeasurementUnit();
            ((IComposable)this).AddLink(transmUnit, false);

            // The second flag is true, matching the linked transmission unit.
            CreateChildren(this, ModulesDescriptorType.VisNirDoubleBeam, false, true, false, false, false);

            ShowConfigurationProperty(((IComposable)transmUnit).ComposableProperties, "UseFixedDistanceMm",
                true);
        }

        /// <summary>
        /// Convenience method to create default device
        /// </summary>
        /// <returns></returns>
        public static SimCoronaVisNirDoubleBeamTransmissionDevice CreateInstance()
        {
            var device = new SimCoronaVisNirDoubleBeamTransmissionDevice();
            device.CreateChildComponents();
            return device;
        }

        #endregion
    }


    /// <summary>
    /// The sequential variant sets the first flag and, unlike the non-sequential double-beam
    /// devices, does not show UseFixedDistanceMm.
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.Simulation.VIS-NIR DB Sequential")]
    public class SimCoronaVisNirDoubleBeamSequentialDevice : SimCoronaDeviceBase
    {
        #region IComposable Members

        public override void CreateChildComponents()
        {
            var reflectionUnit = new ReflectionMeasurementUnit();
            ((IComposable)this).AddLink(reflectionUnit, false);

            // The first flag is true, which marks the sequential variants.
            CreateChildren(this, ModulesDescriptorType.VisNirDoubleBeam, true, false, false, false, false);
        }

        /// <summary>
        /// Quick Device Build-Up
        /// </summary>
        /// <returns></returns>
        public static SimCoronaVisNirDoubleBeamSequentialDevice CreateInstance()
        {
            var device = new SimCoronaVisNirDoubleBeamSequentialDevice();
            device.CreateChildComponents();
            return device;
        }

        #endregion
    }


    /// <summary>
    /// Combines the sequential and transmission settings: both of the first two flags are true.
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.Simulation.VIS-NIR DB Sequential Transmission")]
    public class SimCoronaVisNirDoubleBeamSequentialTransmissionDevice : SimCoronaDeviceBase
    {
        #region IComposable Members

        public override void CreateChildComponents()
        {
            var transmUnit = new TransmissionMeasurementUnit();
            ((IComposable)this).AddLink(transmUnit, false);

            CreateChildren(this, ModulesDescriptorType.VisNirDoubleBeam, true, true, false, false, false);
        }

        /// <summary>
        /// Quick Device Build-Up
        /// </summary>
        /// <returns></returns>
        public static SimCoronaVisNirDoubleBeamSequentialTransmissionDevice CreateInstance()
        {
            var device = new SimCoronaVisNirDoubleBeamSequentialTransmissionDevice();
            device.CreateChildComponents();
            return device;
        }

        #endregion
    }

    #region VIS Double Beam

    /// <summary>
    ///     Special Test Device: VIS Double Beam
    /// </summary>
    public class SimCoronaVisDoubleBeamSequentialDevice : SimCoronaDeviceBase
    {
        #region IComposable Members

        /// <summary>
        /// This class has no ComposableType attribute, unlike its neighbours; it uses the
        /// VisDoubleBeam descriptor with the sequential flag set.
        /// </summary>
        public override void CreateChildComponents()
        {
            var reflectionUnit = new ReflectionMeasurementUnit();
            ((IComposable)this).AddLink(reflectionUnit, false);

            CreateChildren(this, ModulesDescriptorType.VisDoubleBeam, true, false, false, false, false);
        }

        /// <summary>
        /// Quick Device Build-Up
        /// </summary>
        /// <returns></returns>
        public static SimCoronaVisDoubleBeamSequentialDevice CreateInstance()
        {
            var device = new SimCoronaVisDoubleBeamSequentialDevice();
            device.CreateChildComponents();
            return device;
        }

        #endregion
    }

    #endregion

    #region Single Beam 

    /// <summary>
    /// Although it is a single-beam device, it links a TransmissionMeasurementUnit and sets the
    /// second flag.
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.Simulation.VIS-NIR SB")]
    public class SimCoronaVisNirSingleBeamDevice : SimCoronaDeviceBase
    {
        #region IComposable Members

        public override void CreateChildComponents()
        {
            var transmUnit = new TransmissionMeasurementUnit();
            ((IComposable)this).AddLink(transmUnit, false);

            CreateChildren(this, ModulesDescriptorType.VisNirSingleBeam, false, true, false, false, false);
        }

        /// <summary>
        /// Quick Device Build-Up
        /// </summary>
        /// <returns></returns>
        public static SimCoronaVisNirSingleBeamDevice CreateInstance()
        {
            var device = new SimCoronaVisNirSingleBeamDevice();
            device.CreateChildComponents();
            return device;
        }

        #endregion
    }

    [ComposableType(ComposableKind.Device, "Spectrometer.Simulation.VIS-NIR SB Reflection")]
    public class SimCoronaVisNirSingleBeamReflectionDevice : SimCoronaDeviceBase
    {
        #region IComposable Members

        /// <summary>
        /// The last flag comes from _isLampAlwaysOn, so that field must be set before this method
        /// runs.
        /// </summary>
        public override void CreateChildComponents()
        {
            var reflectionUnit = new ReflectionMeasurementUnit();
            ((IComposable)this).AddLink(reflectionUnit, false);

            CreateChildren(this, ModulesDescriptorType.VisNirSingleBeam, false, false, false, false, this._isLampAlwaysOn);
        }

        /// <summary>
        /// Quick Device Build-Up
        /// </summary>
        /// <returns></returns>
        public static SimCoronaVisNirSingleBeamReflectionDevice CreateInstance(bool switchableLamp = true)
        {
            // The object initializer runs before CreateChildComponents, so the lamp setting is in
            // place when the children are built. The default switchableLamp = true gives
            // _isLampAlwaysOn = false; passing false gives true.
            var device = new SimCoronaVisNirSingleBeamReflectionDevice{_isLampAlwaysOn = !switchableLamp};
            device.CreateChildComponents();
            return device;
        }

        /// <summary>
        /// Defaults to false, so a device built with new and no initializer behaves like
        /// CreateInstance(true).
        /// </summary>
        private bool _isLampAlwaysOn;

        #endregion
    }

    #endregion

    #region Triple Beam
    /// <summary>
    /// Registered under two names, the TF and the TB variant.
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.Simulation.VIS-NIR TF", "Spectrometer.Simulation.VIS-NIR TB")]
    public class SimCoronaVisNirTripleBeamDevice : SimCoronaDeviceBase
    {
        /// <summary>
        /// These collections are redeclared with their own ComposableLink attributes;
        /// SimCoronaVisTripleBeamDevice uses the same settings.
        /// </summary>
        [ComposableLink(ComposableKind.DigitalInputChannel, 30, 0, 2)]
        public override IComposableCollection<IDigitalInputChannel> DigitalInputChannels { get; set; }

        [ComposableLink(ComposableKind.DigitalOutputChannel, 40, 0, 2)]
        public override IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; set; }

        #region IComposable Members

        public override void CreateChildComponents()
        {
            // One GarmerioReflectionTransmissionMeasurementUnit is linked as the device's unit
            // before either beam is built.
            ISpectralMeasurementUnit tripleBeamUnit = new GarmerioReflectionTransmissionMeasurementUnit();
            ((IComposable)this).AddLink(tripleBeamUnit, false);

            //reference beam: vis-nir-db
            CreateChildren(this, ModulesDescriptorType.VisNirDoubleBeam, false, false, false, false, false);

            //sample beam: vis-nir-sb
            SimCoronaVisNirSingleBeamDevice singleBeamDevice = new SimCoronaVisNirSingleBeamDevice();
            // The single-beam device is fully built first; the helper then receives it together
            // with this device. The loop after it applies SetDefaultBehaviours(false, true, false)
            // to every SpectralSpectrumSource the unit lists at that point, so it must run after
            // this copy.
            singleBeamDevice.CreateChildComponents();
            AddSpectrumSourcesAndDioChannelsFromSingleBeamToTripeBeamDevice(singleBeamDevice, this);
            //set the single beam spectrum sources to not be calibrated (as the sample beam-uncalibrated).
            foreach (var spectrumsSource in tripleBeamUnit.SpectrumSources.OfType<SpectralSpectrumSource>())
                spectrumsSource.SetDefaultBehaviours(false, true, false);

            //disable measurements in wavelength-calibration mode
            tripleBeamUnit.BehaviourMappingSetDontMeasure(CALREFEN.Common.Constants.SpectralOperationBehavior.WavelengthCalibration,
                CALREFEN.Common.Constants.SpectralMeasurementChannelType.Unspecified, true);
        }

        /// <summary>
        /// Quick Device Build-Up
        /// </summary>
        /// <returns></returns>
        public static SimCoronaVisNirTripleBeamDevice CreateInstance()
        {
            // The device is returned with both beams built and measuring disabled in
            // wavelength-calibration mode.
            var device = new SimCoronaVisNirTripleBeamDevice();
            device.CreateChildComponents();
            return device;
        }

        #endregion
    }
    #endregion
    #region VIS Single Beam

    /// <summary>
    ///     Special Device: VIS Single Beam
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.Simulation.VIS SB")]
    public class SimCoronaVisSingleBeamDevice : SimCoronaDeviceBase
    {
        #region IComposable Members

        /// <summary>
        /// There is no CreateInstance here; SimCoronaVisTripleBeamDevice constructs this device and
        /// calls CreateChildComponents itself.
        /// </summary>
        public override void CreateChildComponents()
        {
            var transmUnit = new TransmissionMeasurementUnit();
            ((IComposable)this).AddLink(transmUnit, false);

            CreateChildren(this, ModulesDescriptorType.VisSingleBeam, false, true, false, false, false);
        }

        #endregion
    }

    #endregion

    #region VIS Triple Beam
    /// <summary>
    /// VIS-only counterpart of the VIS-NIR triple beam, also registered under a TF and a TB name.
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.Simulation.VIS TF", "Spectrometer.Simulation.VIS TB")]
    public class SimCoronaVisTripleBeamDevice : SimCoronaDeviceBase
    {
        [ComposableLink(ComposableKind.DigitalInputChannel, 30, 0, 2)]
        public override IComposableCollection<IDigitalInputChannel> DigitalInputChannels { get; set; }

        [ComposableLink(ComposableKind.DigitalOutputChannel, 40, 0, 2)]
        public override IComposableCollection<IDigitalOutputChannel> DigitalOutputChannels { get; set; }

        #region IComposable Members

        public override void CreateChildComponents()
        {
            // Links a TripleBeamStandardUnit. Unlike the VIS-NIR triple beam, no
            // SetDefaultBehaviours call follows the copy, so the copied sources keep their
            // defaults.
            ISpectralMeasurementUnit tripleBeamUnit = new TripleBeamStandardUnit();
            ((IComposable)this).AddLink(tripleBeamUnit, false);

            //reference beam: vis-db
            CreateChildren(this, ModulesDescriptorType.VisDoubleBeam, false, false, false, false, false);

            //sample beam: vis-sb           
            var singleBeamDevice = new SimCoronaVisSingleBeamDevice();
            // Builds the VIS single-beam device so its parts exist before the helper is called
            // with it.
            singleBeamDevice.CreateChildComponents();
            AddSpectrumSourcesAndDioChannelsFromSingleBeamToTripeBeamDevice(singleBeamDevice, this);

            //disable measurements in wavelength-calibration mode
            tripleBeamUnit.BehaviourMappingSetDontMeasure(CALREFEN.Common.Constants.SpectralOperationBehavior.WavelengthCalibration,
                CALREFEN.Common.Constants.SpectralMeasurementChannelType.Unspecified, true);
        }

        /// <summary>
        /// Quick Device Build-Up
        /// </summary>
        /// <returns></returns>
        public static SimCoronaVisTripleBeamDevice CreateInstance()
        {
            // The device is returned with both beams built and measuring disabled in
            // wavelength-calibration mode.
            var device = new SimCoronaVisTripleBeamDevice();
            device.CreateChildComponents();
            return device;
        }

        #endregion
    }

    #endregion
}
