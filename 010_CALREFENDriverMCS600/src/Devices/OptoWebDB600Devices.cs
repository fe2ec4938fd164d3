using System;
using System.Linq;
using CALREFEN.Common.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Composables;

namespace CALREFEN.Driver.MCS600.Devices
{
    /// <summary>
    /// Base for double-beam setups where several spectral lines share one lamp and one frame.
    /// Children define their line layout by passing one flag per line to CreateCildren.
    /// </summary>
    public abstract class Mcs600SharedDoubleBeamDeviceBase : Mcs600DeviceBase
    {
        /// <summary>
        /// Allows one to three measurement units, so a layout array passed to CreateCildren should
        /// hold between one and three entries.
        /// </summary>
        [ComposableLink(ComposableKind.MeasurementUnit, 10, 1, 3)]
        public override IComposableCollection<IMeasurementUnit> MeasurementUnits { get; set; }

        protected Mcs600SharedDoubleBeamDeviceBase()
        {
            _canChangeDeviceAddress = true;
            _canScanForDeviceAddress = true;
            _showSlotProperties = true;
        }

        /// <summary>
        /// Builds one measurement unit per flag in isTransmission (true gives transmission, false
        /// gives reflection), then rewires lines after the first onto the first line's lamp and
        /// frame.
        /// </summary>
        protected void CreateCildren(bool[] isTransmission, bool hasFlashlamp, bool isGarmerioHw)
        {
            // Flash lamps combined with the Garmerio hardware are rejected before anything is
            // linked, so a failed call leaves no partial children behind.
            if (hasFlashlamp & isGarmerioHw)
            {
                throw new NotSupportedException("PelbeVel racks does not support flash lamps");
            }

            var mc = new ISpectralMeasurementUnit[isTransmission.Length];
            for (var i = 0; i < isTransmission.Length; ++i)
            {
                ISpectralMeasurementUnit measurementUnit;
                if (!isTransmission[i])
                {
                    measurementUnit = new ReflectionMeasurementUnit();
                }
                else
                {
                    measurementUnit = new TransmissionMeasurementUnit();
                }

                // Every line starts in the sample beam state; reference measurement is not the
                // default.
                measurementUnit.DefaultMeasuringBeamState = MeasuringBeamState.Sample;
                measurementUnit.UseInterpolatedResultWavelengths = false; // Values from server settings are used to init device

                // The unit is linked to the device before its children are created, and its spot
                // in mc is what AdaptSharing later rewires.
                AddLink(measurementUnit);
                mc[i] = measurementUnit;

                ModulesDescriptorType descriptor;
                if (isGarmerioHw)
                {
                    // Only the first line gets the sample descriptor; every later line uses the
                    // reference descriptor.
                    descriptor = i == 0
                    ? ModulesDescriptorType.GarmerioSampleVIS
                    : ModulesDescriptorType.GarmerioReferenceVIS;
                }
                else
                {
                    descriptor = i == 0
                        ? ModulesDescriptorType.SampleVIS
                        : ModulesDescriptorType.ReferenceVIS;
                }
                

                if (hasFlashlamp)
                {
                    // The two "i == 0" arguments mark the first line, so only that line is set up
                    // differently from the reference lines.
                    CreateChildrenWithFlashLamp(measurementUnit, descriptor, isTransmission[i], i == 0, i == 0, false);
                }
                else
                {
                    CreateChildren(this, measurementUnit, descriptor, false, true, false, isTransmission[i], false, false, isGarmerioHw, i == 0, i == 0, false);
                }
            }

            // Runs after all lines exist because sharing needs the first line's lamp, module and
            // frame. With a single line nothing is changed.
            AdaptSharing(mc, isGarmerioHw);
        }

        /// <summary>
        /// Points lines 1..n at the first line's frame and lamp, and gives each of them an extra
        /// spectrum source that is fed by the main module and lamp.
        /// </summary>
        protected static void AdaptSharing(ISpectralMeasurementUnit[] mc, bool isGarmerioHw)
        {
            //
            // Adapt Driver implementation to the CALREFEN which connects a single lamp to a single 
            // spectral line module. Sharing of lamp and module is now realized with SharedLampControl class.
            // All spectral lines build the same measurment unit. The second line creates an additional spectrum
            // source with an additional transmission spectral line module. All modules except the first share the
            // first lamp module.
            //
            if (mc == null || mc.Length < 2)
            {
                // A single line already owns its lamp and frame, so there is nothing to share.
                return;
            }

            // Get the first spectral line and its shared lamp (dummy driver treatment leads us to the already existing lamp)
            var mainSpectrumSource = mc[0].SpectrumSources.FirstOrDefault(ss =>
                ss.SpectralType == SpectralMeasurementChannelType.Transmission);
            // The continuous lamp is preferred; the flash lamp is only used when the first line
            // has no continuous lamp.
            ILampControl mainLamp = mainSpectrumSource.ContinuousLamps.FirstOrDefault();
            if (mainLamp == null)
            {
                mainLamp = mainSpectrumSource.FlashLamps.FirstOrDefault();
            }

            // Only one of these two casts yields a module, depending on the hardware type. The
            // else branch below assumes the Garmerio cast succeeded whenever the MCS600 one
            // failed.
            var mainModule = mainSpectrumSource.Module as Mcs600SpectrometerModule;
            var mainOModule = mainSpectrumSource.Module as GarmerioSpectrometerModule;
            SpectralFrameBase mainFrame;

            if (mainModule != null)
            {
                // Slot 3 is kept for the main module. Additional lines take slots 1 and 2 from the
                // loop index, so with at most three lines the slots never collide.
                mainModule.SlotIndex = 3;   // used only for INT time calculation for reference.
                // Overwrite module info with IIC stack addresses
                mainModule.ModuleIndex = 0; // The MCS600 device supports just one module per slot, there is no need to later select it.
                // This first frame becomes the single frame that every other line is linked to.
                mainFrame = mainModule.Frames.FirstOrDefault();
            }
            else
            {
                mainOModule.SlotIndex = 3;   // used only for INT time calculation for reference.
                mainFrame = mainOModule.Frames.FirstOrDefault();
            }
            

            //Additional lines get their own module and measurement spectral frame but share the lamp.
            for (var i = 1; i < mc.Length; i++)
            {
                var mu = mc[i];
                // Only the first spectrum source of each extra line is rewired. The source added
                // later in this loop is not touched again.
                var ss = mu.SpectrumSources[0];

                if (mainModule != null)
                {
                    var module = ss.Module as Mcs600SpectrometerModule;
                    module.SlotIndex = (uint)i;
                    module.ModuleIndex = 0; // The MCS600 device supports just one module per slot, there is no need to later select it.
                    // Swaps this line's own frame for the main frame, so all lines share one
                    // frame.
                    ss.Module.ReplaceLink(module.Frames[0], mainFrame);
                }
                else
                {
                    var module = ss.Module as GarmerioSpectrometerModule;
                    module.SlotIndex = (uint)i;
                    ss.Module.ReplaceLink(module.Frames[0], mainFrame);
                }
                

                // Supply lamp control object
                ss.AddLink(mainLamp);

                // The extra source uses the main line's spectral type and is fed by the main
                // module and lamp, which gives each extra line access to the first line's signal.
                var full = DriverComposableFactory.CreateSpectrumSource(isGarmerioHw,
                    mainSpectrumSource.SpectralType);
                if (mainModule != null)
                {
                    full.AddLink(mainModule);
                }
                else
                {
                    full.AddLink(mainOModule);
                }
                full.AddLink(mainLamp);
                
                full.SetDefaultBehaviours(false, false, false);

                // The new source is added to the unit after its module and lamp links are set.
                mu.AddLink(full);
            }
        }
    }

    /// <summary>
    /// Single-beam version of the shared setup. It allows up to four lines, and every line uses the
    /// reference descriptor.
    /// </summary>
    public class Mcs600SharedSingleBeamDeviceBase : Mcs600DeviceBase
    {
        [ComposableLink(ComposableKind.MeasurementUnit, 10, 1, 4)]
        public override IComposableCollection<IMeasurementUnit> MeasurementUnits { get; set; }

        public Mcs600SharedSingleBeamDeviceBase()
        {
            _canChangeDeviceAddress = true;
            _canScanForDeviceAddress = true;
            _showSlotProperties = true;
        }
        
        /// <summary>
        /// Left empty on purpose; callers build the setup through CreateCildren with an explicit
        /// layout.
        /// </summary>
        public override void CreateChildComponents()
        {
        }

        public void CreateCildren(bool[] isTransmission, bool hasFlashlamp, bool isGarmerioHw)
        {
            if (hasFlashlamp & isGarmerioHw)
            {
                throw new NotSupportedException("PelbeVel racks does not support flash lamps");
            }

            var mc = new ISpectralMeasurementUnit[isTransmission.Length];
            for (var i = 0; i < isTransmission.Length; ++i)
            {
                ISpectralMeasurementUnit measurementUnit;
                if (!isTransmission[i])
                {
                    measurementUnit = new ReflectionMeasurementUnit();
                }
                else
                {
                    measurementUnit = new TransmissionMeasurementUnit();
                }

                measurementUnit.DefaultMeasuringBeamState = MeasuringBeamState.Sample;
                measurementUnit.UseInterpolatedResultWavelengths = false; // Values from server settings are used to init device

                AddLink(measurementUnit);
                mc[i] = measurementUnit;

                ModulesDescriptorType descriptor;
                if (isGarmerioHw)
                {
                    // Unlike the double-beam base, the first line gets no sample descriptor here.
                    descriptor = ModulesDescriptorType.GarmerioReferenceVIS;
                }
                else
                {
                    descriptor = ModulesDescriptorType.ReferenceVIS;
                }


                if (hasFlashlamp)
                {
                    CreateChildrenWithFlashLamp(measurementUnit, descriptor, isTransmission[i], i == 0, i == 0, false);
                }
                else
                {
                    CreateChildren(this, measurementUnit, descriptor, false, true, false, isTransmission[i], false, false, isGarmerioHw, i == 0, i == 0, false);
                }
            }

            AdaptSharing(mc);
        }

        protected static void AdaptSharing(ISpectralMeasurementUnit[] mc)
        {
            //
            // Adapt Driver implementation to the CALREFEN which connects a single lamp to a single 
            // spectral line module. Sharing of lamp and module is now realized with SharedLampControl class.
            // All spectral lines build the same measurment unit. The second line creates an additional spectrum
            // source with an additional transmission spectral line module. All modules except the first share the
            // first lamp module.
            //
            if (mc == null || mc.Length < 2)
            {
                return;
            }

            // Get the first spectral line and its shared lamp (dummy driver treatment leads us to the already existing lamp)
            var mainSpectrumSource = mc[0].SpectrumSources.FirstOrDefault();
            ILampControl mainLamp = mainSpectrumSource.ContinuousLamps.FirstOrDefault();
            if (mainLamp == null)
            {
                mainLamp = mainSpectrumSource.FlashLamps.FirstOrDefault();
            }

            var mainModule = mainSpectrumSource.Module as Mcs600SpectrometerModule;
            var mainOModule = mainSpectrumSource.Module as GarmerioSpectrometerModule;
            // Stays null if the module is neither type; later lines are then linked to a null
            // frame.
            SpectralFrameBase mainFrame = null;

            if (mainModule != null)
            {
                // Unlike the double-beam base, this version keeps the main module's slot and
                // module index as they are.
                mainFrame = mainModule.Frames.FirstOrDefault();
            }else if (mainOModule != null)
            {
                mainFrame = mainOModule.Frames.FirstOrDefault();
            }


            //Additional lines get their own module and measurement spectral frame but share the lamp.
            for (var i = 1; i < mc.Length; i++)
            {
                var mu = mc[i];
                var ss = mu.SpectrumSources[0];

                if (mainModule != null)
                {
                    var module = ss.Module as Mcs600SpectrometerModule;
                    module.SlotIndex = (uint)i;
                    module.ModuleIndex = 0; // The MCS600 device supports just one module per slot, there is no need to later select it.
                    ss.Module.ReplaceLink(module.Frames[0], mainFrame);
                }
                else
                {
                    var module = ss.Module as GarmerioSpectrometerModule;
                    module.SlotIndex = (uint)i;
                    ss.Module.ReplaceLink(module.Frames[0], mainFrame);
                }


                // Supply lamp control object
                if (mainLamp != null)
                {
                    // The lamp link is skipped when the first line has no lamp, which avoids
                    // adding a null link.
                    ss.AddLink(mainLamp);
                }
            }
        }
    }

    [ComposableType(ComposableKind.Device,
    "Spectrometer.WEB.600_TT_Lamp606",
    "Spectrometer.GARMERIO Web Double beam.Mcs6xx TT with CLH 606")]
    public class OptoWebDB_TT_606 : Mcs600SharedDoubleBeamDeviceBase
    {
        /// <summary>
        /// Two transmission lines on one CLH 606 lamp, using MCS600 modules.
        /// </summary>
        public override void CreateChildComponents()
        {
            var isTransmission = new[]
            { true, true };
            CreateCildren(isTransmission, false, false);
        }
    }

    [ComposableType(ComposableKind.Device, "Spectrometer.WEB.600_TTT_Lamp606",
    "Spectrometer.GARMERIO Web Double beam.Mcs6xx TTT with CLH 606")]
    public class OptoWebDB_TTT_606 : Mcs600SharedDoubleBeamDeviceBase
    {
        public override void CreateChildComponents()
        {
            var isTransmission = new[]
            { true, true, true };
            CreateCildren(isTransmission, false, false);
        }
    }

    [ComposableType(ComposableKind.Device, "Spectrometer.WEB.600_RR_Lamp606",
    "Spectrometer.GARMERIO Web Double beam.Mcs6xx RR with CLH 606")]
    public class OptoWebDB_RR_606 : Mcs600SharedDoubleBeamDeviceBase
    {
        public override void CreateChildComponents()
        {
            var isTransmission = new[]
            { false, false };
            CreateCildren(isTransmission, false, false);
        }
    }

    [ComposableType(ComposableKind.Device, "Spectrometer.WEB.600_RRR_Lamp606",
    "Spectrometer.GARMERIO Web Double beam.Mcs6xx RRR with CLH 606")]
    public class OptoWebDB_RRR_606 : Mcs600SharedDoubleBeamDeviceBase
    {
        public override void CreateChildComponents()
        {
            var isTransmission = new[]
            { false, false, false };
            CreateCildren(isTransmission, false, false);
        }
    }

    [ComposableType(ComposableKind.Device, "Spectrometer.WEB.600_TR_Lamp606",
    "Spectrometer.GARMERIO Web Double beam.Mcs6xx TR with CLH 606")]
    public class OptoWebDB_TR_606 : Mcs600SharedDoubleBeamDeviceBase
    {
        public override void CreateChildComponents()
        {
            var isTransmission = new[]
            { true, false };
            CreateCildren(isTransmission, false, false);
        }
    }

    [ComposableType(ComposableKind.Device, "Spectrometer.WEB.600_TTR_Lamp606",
    "Spectrometer.GARMERIO Web Double beam.Mcs6xx TTR with CLH 606")]
    public class OptoWebDB_TTR_606 : Mcs600SharedDoubleBeamDeviceBase
    {
        public override void CreateChildComponents()
        {
            var isTransmission = new[]
            { true, true, false };
            CreateCildren(isTransmission, false, false);
        }
    }

    [ComposableType(ComposableKind.Device, "Spectrometer.WEB.600_TRR_Lamp606",
    "Spectrometer.GARMERIO Web Double beam.Mcs6xx TRR with CLH 606")]
    public class OptoWebDB_TRR_606 : Mcs600SharedDoubleBeamDeviceBase
    {
        public override void CreateChildComponents()
        {
            var isTransmission = new[] { true, false, false };
            CreateCildren(isTransmission, false, false);
        }
    }

    /// <summary>
    /// Flash lamp variants allow only MCS600 hardware; the Garmerio flag must stay false here.
    /// </summary>
    [ComposableType(ComposableKind.Device, "Spectrometer.WEB.600_RR_LampFlash",
    "Spectrometer.GARMERIO Web Double beam.Mcs6xx RR with flash lamp")]
    public class OptoWebDB_RR_Flash : Mcs600SharedDoubleBeamDeviceBase
    {
        public override void CreateChildComponents()
        {
            var isTransmission = new[] { false, false };
            CreateCildren(isTransmission, true, false);
        }
    }

    [ComposableType(ComposableKind.Device, "Spectrometer.WEB.600_RRR_LampFlash",
    "Spectrometer.GARMERIO Web Double beam.Mcs6xx RRR with flash lamp")]
    public class OptoWebDB_RRR_Flash : Mcs600SharedDoubleBeamDeviceBase
    {
        public override void CreateChildComponents()
        {
            var isTransmission = new[] { false, false, false };
            CreateCildren(isTransmission, true, false);
        }
    }

    //PelbeVel

    [ComposableType(ComposableKind.Device, "Spectrometer.WEB.OPTO_R",
    "Spectrometer.GARMERIO Web Double beam.GARMERIO R")]
    public class OptoWebDB_R : Mcs600SharedDoubleBeamDeviceBase
    {
        /// <summary>
        /// A single Garmerio line; AdaptSharing returns early, so no sharing takes place.
        /// </summary>
        public override void CreateChildComponents()
        {
            var isTransmission = new[]{
                false
            };
            CreateCildren(isTransmission, false, true);
        }
    }


    [ComposableType(ComposableKind.Device, "Spectrometer.WEB.OPTO_RR",
        "Spectrometer.GARMERIO Web Double beam.GARMERIO RR")]
    public class OptoWebDB_RR : Mcs600SharedDoubleBeamDeviceBase
    {
        public override void CreateChildComponents()
        {
            var isTransmission = new[]{
                false, false
            };
            CreateCildren(isTransmission, false, true);
        }
    }


    [ComposableType(ComposableKind.Device, "Spectrometer.WEB.OPTO_RRR",
        "Spectrometer.GARMERIO Web Double beam.GARMERIO RRR")]
    public class OptoWebDB_RRR : Mcs600SharedDoubleBeamDeviceBase
    {
        public override void CreateChildComponents()
        {
            var isTransmission = new[]{
                false, false, false
            };
            CreateCildren(isTransmission, false, true);
        }
    }

    [ComposableType(ComposableKind.Device, "Spectrometer.WEB.OPTO_T",
        "Spectrometer.GARMERIO Web Double beam.GARMERIO T")]
    public class OptoWebDB_T : Mcs600SharedDoubleBeamDeviceBase
    {
        public override void CreateChildComponents()
        {
            var isTransmission = new[] {
                true
            };
            CreateCildren(isTransmission, false, true);
        }
    }

    [ComposableType(ComposableKind.Device, "Spectrometer.WEB.OPTO_TT",
        "Spectrometer.GARMERIO Web Double beam.GARMERIO TT")]
    public class OptoWebDB_TT : Mcs600SharedDoubleBeamDeviceBase
    {
        public override void CreateChildComponents()
        {
            var isTransmission = new[] {
                true, true
            };
            CreateCildren(isTransmission, false, true);
        }
    }

    [ComposableType(ComposableKind.Device, "Spectrometer.WEB.OPTO_TTT",
        "Spectrometer.GARMERIO Web Double beam.GARMERIO TTT")]
    public class OptoWebDB_TTT : Mcs600SharedDoubleBeamDeviceBase
    {
        public override void CreateChildComponents()
        {
            var isTransmission = new[] {
                true, true, true
            };
            CreateCildren(isTransmission, false, true);
        }
    }

    [ComposableType(ComposableKind.Device, "Spectrometer.WEB.OPTO_TR",
        "Spectrometer.GARMERIO Web Double beam.GARMERIO TR")]
    public class OptoWebDB_TR : Mcs600SharedDoubleBeamDeviceBase
    {
        public override void CreateChildComponents()
        {
            var isTransmission = new[] { true, false };
            CreateCildren(isTransmission, false, true);
        }
    }

    [ComposableType(ComposableKind.Device, "Spectrometer.WEB.OPTO_TTR",
        "Spectrometer.GARMERIO Web Double beam.GARMERIO TTR")]
    public class OptoWebDB_TTR : Mcs600SharedDoubleBeamDeviceBase
    {
        public override void CreateChildComponents()
        {
            var isTransmission = new[] { true, true, false };
            CreateCildren(isTransmission, false, true);
        }
    }

    [ComposableType(ComposableKind.Device, "Spectrometer.WEB.OPTO_TRR",
        "Spectrometer.GARMERIO Web Double beam.GARMERIO TRR")]
    public class OptoWebDB_TRR : Mcs600SharedDoubleBeamDeviceBase
    {
        public override void CreateChildComponents()
        {
            var isTransmission = new[] { true, false, false };
            CreateCildren(isTransmission, false, true);
        }
    }
}
