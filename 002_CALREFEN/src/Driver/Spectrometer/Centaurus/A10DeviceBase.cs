/*
 * Common device logic for the A8, A10 and A10c variants, which pair a reflection and a
 * transmission measurement unit on one shared set of modules, mirror multiplexer and combined
 * halogen/LED lamp. CreateChildComponentsInternal builds both units, and the other members are
 * service actions and static helpers. On their main path the scan and adjustment actions check the
 * unit, create a device control, initialise the unit if needed, measure, write spectra and a
 * report to the temp folder, and zip them through SaveResult. In finally they de-initialise only a
 * unit they initialised themselves. Mirror positions come from scanning increments
 * (ScanIncrements), reducing spectra to a section (BuildSection, BuildMeanSection) and locating
 * peaks (EvaluatePeakPositionA10, DetermineIncrementForSecondPeak).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.IO;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;
using CALREFEN.Driver.Spectrometer.Centaurus.Frames;
using CALREFEN.Driver.Spectrometer.Centaurus.Modules;
using CALREFEN.Driver.Spectrometer.Centaurus.Multiplexers;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.IO;
using CALREFEN.IO.Aspect;
using CALREFEN.Math.Derivation;


namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    /// <summary>
    /// Abstract base whose subclasses choose the variant by overriding IsA8, IsA10c and IsParallel.
    /// They build their units by calling CreateChildComponentsInternal with their module
    /// descriptors.
    /// </summary>
    public abstract class A10DeviceBase : CentaurusDeviceBaseEthernet
    {
        #region member variables


        /// <summary>
        /// Stop positions of mirror motor 0. The numeric value is both the hardware position index
        /// passed to GetIncrementsForPosition and SaveIncrementsForPosition, and the index into the
        /// five-element increment arrays used by the adjustment actions, so values 0 to 4 must stay
        /// contiguous.
        /// </summary>
        public enum MirrorPos : uint
        {
            /// <summary>
            /// Position 0 is read, reset or saved only on the A10c; for the other variants the
            /// position loops start at 1.
            /// </summary>
            [Description("Sample R 40-60 mm")]
            SampleR4060 = 0,
            [Description("Dark")]
            DarkBoth = 1,
            [Description("Max ref R and internal max ref T")]
            MaxRefR_MaxInternT = 2,
            [Description("Sample R")]
            SampleR = 3,
            [Description("Sample T and max ref T")]
            SampleT_MaxRefR = 4,
            // Names the A8 uses: zero order (maximum), reflection, the minimum between them, and
            // transmission.
            [Description("Max ref R and internal max ref T")]
            Zero = MaxRefR_MaxInternT,
            /// <summary>
            /// Each alias reuses the value and description of the member it copies, so a cast or
            /// ToDescription gives the same position and text whichever name is used.
            /// </summary>
            [Description("Sample R")]
            R = SampleR,
            [Description("Dark")]
            S = DarkBoth,
            [Description("Sample T and max ref T")]
            T = SampleT_MaxRefR
        };

        #endregion member variables

        /// <summary>
        /// Re-declared only to attach a hidden property attribute; get and set pass straight
        /// through to the base. CreateChildComponentsInternal sets it to false.
        /// </summary>
        [Property("StreamIsAcceleratedByHw", "Streaming accelerated", "Hardware Settings", "StreamIsAcceleratedByHw_Description", false, SortOrder = 10006, IsVisible = false)]
        public override bool StreamIsAcceleratedByHw
        {
            get => base.StreamIsAcceleratedByHw;
            set => base.StreamIsAcceleratedByHw = value;
        }

        /// <summary>
        /// RenameComposite walks this collection and names each spectral unit by whether it
        /// implements IReflectionMeasurementUnit.
        /// </summary>
        [ComposableLink(ComposableKind.MeasurementUnit, 10, 1, 2)]
        public override IComposableCollection<IMeasurementUnit> MeasurementUnits { get; set; }

        /// <summary>
        /// Filled by UpdateDeviceSpecificData from the multiplexer serials, cleared by
        /// RemoveHardwareSpecificData and written under key OfrSerial by GetDeviceInfo.
        /// </summary>
        [Property("OfrSerial", "OFR serial number", "General", "Serial number of OFR", "", SortOrder = 10006, IsReadonly = true, IsPersisted = true)]
        public string OfrSerialNumber { get; set; }

        /// <summary>
        /// Variant switches, all false here, which gives the plain A10 behaviour. They select the
        /// mirror certificate file, refresh intervals, fixed distance, module renumbering, whether
        /// position 0 is handled, the expected part number and the A8/A10/c tag in file names.
        /// </summary>
        public virtual bool IsA8 => false;
        public virtual bool IsA10c => false;
        public virtual bool IsParallel => false;

        public override void RemoveHardwareSpecificData()
        {
            // The multiplexer serial is blanked before the base removes its own hardware data.
            this.OfrSerialNumber = string.Empty;
            base.RemoveHardwareSpecificData();
        }

        public override void UpdateDeviceSpecificData()
        {
            base.UpdateDeviceSpecificData();
            // Only an initialised spectral unit is searched; otherwise OfrSerialNumber keeps its
            // previous value. Multiplexers found along several child paths are collapsed by
            // Distinct, and the serials are joined with " / ", e.g. serials X and Y give "X / Y";
            // no multiplexer gives an empty string.
            if (this.SpectralUnit?.IsInitialized == true)
            {
                var multiplexers = this.SpectralUnit.FindChildComponentsOfTypeRecursive<CenSpectrometerRevolverMultiplexerA10>().Distinct();
                this.OfrSerialNumber = string.Join(" / ", multiplexers.Select(x => x.SerialNo));
            }
        }

        public override void GetDeviceInfo(IIniFileWrapper ini)
        {
            // The base info is written first, then the multiplexer serial and the hardware info
            // are added to the same Device section.
            base.GetDeviceInfo(ini);

            var sec = "Device";
            ini.WriteIniValue(sec, "OfrSerial", this.OfrSerialNumber);

            this.WriteHardwareInfoToIni(ini, sec);
        }

        /// <summary>
        /// Builds the reflection unit, then the transmission unit, each populated from its own
        /// descriptor with nearly identical creation flags. It then relinks the reflection unit's
        /// spectrum sources onto the hardware of the transmission unit's reflection-channel
        /// sources, so both units drive the same modules, multiplexers and lamps. The order
        /// matters: relinking needs both units populated, and module renumbering runs afterwards so
        /// it acts on the modules both units now share. mcs732 is passed unchanged into both sets
        /// of flags.
        /// </summary>
        protected void CreateChildComponentsInternal(ModulesDescriptorType modulesDescriptorTypeR, ModulesDescriptorType modulesDescriptorTypeT, bool mcs732)
        {
            ISpectralMeasurementUnit unitR = new OfrA10RMeasurementUnit();
            ((IComposable)this).AddLink(unitR, false);

            // Update Measurementunit data
            CenSpectrometerFrame extensionFrame = null;
            // Reflection flags: no internal maximum reference, not transmission, lamp always on,
            // combined multiplexer lamp with its LED used, OSS motor present, no DIO. Only Mcs732
            // and the connection type come from outside.
            var creationFlags = new CentaurusCreationFlags
            {
                InternalMaximumReferenceSupport = false,
                IsTransmission = false,
                SupportsExternLamp = false,
                ConnectionType = this.ConnectionType,
                TiltMirror = false,
                IsGarmerioSS = false,
                HasOssMotor = true,
                IsLampAlwaysOn = true,
                ForcedDioLength = 0,
                Mcs732 = mcs732,
                HasA10 = true,
                IsCombinedMuxLamp = true,
                UseLedOfCombinedMuxLamp = true,
                SeparateDioBoard = false,
                UseDio = false
            };
            // extensionFrame is passed by ref, so PopulateMeasurementUnit can set it. It is reset
            // to null before the transmission unit is populated so that unit does not inherit the
            // frame left by this call.
            CentaurusDeviceBase.PopulateMeasurementUnit(unitR, modulesDescriptorTypeR, ref extensionFrame, creationFlags);

            // unit is a working reference, pointing at the reflection unit here and at the
            // transmission unit from the second block on.
            var unit = unitR;

            unit.VerifyBlackLevel = false;
            // Shutter timings and streaming acceleration are device-wide settings, and the
            // transmission block sets them again to the same values.
            this.LampShutterSwitchingTimeMs = 5;
            this.LampShutterSwitchingOffTimeMs = 5;
            this.StreamIsAcceleratedByHw = false;
            unit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.OnExternalMaximumMeasurement;
            // A8 and A10c use the white-standard certificate file and the plain A10 the
            // mirror-values file. The chosen file is extracted through ResourceHelper and stored
            // with its name as the reflection unit's maximum certificate data.
            var rMirrorName = this.IsA8 || this.IsA10c ? "Ideal white standard (for absolute reflection probes).dat" : "Mirror values for OFR-A10 probe.dat";
            (unit as SpectralMeasurementUnitBase).MaximumCertificateData = new NamedByteData { Name = rMirrorName, Data = ResourceHelper.ExtractFile(rMirrorName) };

            // Verification
            unit.MaxRefreshTimeInSecondsForInternalReference = 24 * 3600;
            // The internal reference may be at most 24 h (86400 s) old. The external reference may
            // be at most 30 min (1800 s) old on the A8 and 5 min (300 s) old otherwise.
            unit.MaxRefreshTimeInSecondsForExternalReference = this.IsA8 ? 30 * 60 : 5 * 60;
            unit.VerifyDeltaTemperature = true;
            unit.DetermineIntegrationTimeOnExternalReference = true;
            unit.AutomaticInternalReferenceMeasurement = true;
            unit.AutomaticExternalReferenceMeasurement = true;
            // Integration-time verification is switched off for the A8; the other variants check
            // against the critical integration time of 80 set next.
            unit.VerifyIntegrationTime = !this.IsA8;
            unit.CriticalIntegrationTime = 80;
            // Critical dark level is 15 percent for a VIS-NIR single-beam reflection descriptor
            // and 5 percent for every other descriptor.
            unit.CriticalDarkLevelPercent = modulesDescriptorTypeR == ModulesDescriptorType.VisNirSingleBeam ? 15 : 5;

            // Only the A8 measures at a fixed distance, 1000 mm.
            if (this.IsA8)
            {
                (unit as SpectralMeasurementUnitBase).UseFixedDistance = true;
                (unit as SpectralMeasurementUnitBase).FixedDistanceInMm = 1000;
            }

            // Transmission unit: same pattern as the reflection block, but IsTransmission is set
            // and an internal maximum reference is enabled only when the device is not parallel.
            ISpectralMeasurementUnit unitT = new OfrA10TMeasurementUnit();
            ((IComposable)this).AddLink(unitT, false);

            extensionFrame = null;
            creationFlags = new CentaurusCreationFlags
            {
                InternalMaximumReferenceSupport = !this.IsParallel,
                IsTransmission = true,
                SupportsExternLamp = false,
                ConnectionType = this.ConnectionType,
                TiltMirror = false,
                IsGarmerioSS = false,
                HasOssMotor = true,
                IsLampAlwaysOn = true,
                ForcedDioLength = 0,
                Mcs732 = mcs732,
                HasA10 = true,
                IsCombinedMuxLamp = true,
                UseLedOfCombinedMuxLamp = true,
                SeparateDioBoard = false,
                UseDio = false
            };
            CentaurusDeviceBase.PopulateMeasurementUnit(unitT, modulesDescriptorTypeT, ref extensionFrame, creationFlags);

            unit = unitT;
            unit.VerifyBlackLevel = false;
            this.LampShutterSwitchingTimeMs = 5;
            this.LampShutterSwitchingOffTimeMs = 5;
            this.StreamIsAcceleratedByHw = false;
            unit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.OnExternalMaximumMeasurement;
            // Verification
            unit.MaxRefreshTimeInSecondsForInternalReference = 30 * 60;
            // The transmission unit keeps internal references for at most 30 min (1800 s), checks
            // for temperature drift above 2 degrees, and does not measure the external reference
            // automatically.
            unit.VerifyDeltaTemperature = true;
            unit.DeltaTemperatureInGrad = 2;
            unit.DetermineIntegrationTimeOnExternalReference = true;
            unit.AutomaticInternalReferenceMeasurement = true;
            unit.AutomaticExternalReferenceMeasurement = false;
            unit.VerifyIntegrationTime = !this.IsA8;
            unit.CriticalIntegrationTime = 80;
            unit.VerifyExtendedLampSwitchTime = false;
            unit.CriticalDarkLevelPercent = modulesDescriptorTypeR == ModulesDescriptorType.VisNirSingleBeam ? 15 : 5;

            // The transmission unit is the source and the reflection unit the destination, so the
            // reflection unit's links are replaced by those of the transmission unit's
            // reflection-channel sources with the same spectral range.
            AdaptSpectrumSourcesWithBypass(unit, unitR);
            // Runs after relinking, so renumbered modules are the ones both units now use; it has
            // an effect only for a parallel A10c.
            AdjustModuleNumbers(unit, modulesDescriptorTypeT, this.IsA10c, this.IsParallel);
            
            // AdaptBehaviour receives true only for the transmission unit of a parallel A10c; the
            // reflection unit always receives false.
            unitR.AdaptBehaviour(false);
            unitT.AdaptBehaviour(this.IsParallel && this.IsA10c);

            // The scan and adjustment actions switch the unit's beam state to Off only while they
            // initialise it themselves, and restore the saved state in finally.
            this.DefaultMeasuringBeamState = MeasuringBeamState.On;

            // temperature
            this.ActivateModuleTemperatureAsNumericalChannel();

            // The first continuous lamp is taken as the combined A10 lamp. Its type is then set
            // per variant, and its frame feeds both temperature channels below.
            var lamp = this.GetContinousLamp(0) as CenSpectrometerContinuousLampA10;

            // LED board temperatur of combined lamp 
            lamp.Type = this.IsA10c ? SpectralContinuousLampBase.LampTypeContinousCen.CombinedMuxLampA10c : SpectralContinuousLampBase.LampTypeContinousCen.CombinedMuxLampA10;
            // Two temperature channels read the lamp controller's LED-board and halogen-board
            // status codes. Each single channel instance is linked to the lamp frame and added to
            // both units, so both units report the same readings, and RenameComposite tells the
            // two apart by Index.
            var led = new CenLampControllerTemperatureChannel
            {
                Index = (uint)CenSpectrometerContinuousLampA10.InfoCodes.StatusCode_LampTempLed
            };
            ((IComposable)led).AddLink(lamp?.Frame, false);
            unitR.NumericalInputChannels.Add(led);
            unitT.NumericalInputChannels.Add(led);

            var halo = new CenLampControllerTemperatureChannel
            {
                Index = (uint)CenSpectrometerContinuousLampA10.InfoCodes.StatusCode_LampTempHalog
            };
            ((IComposable)halo).AddLink(lamp?.Frame, false);
            unitR.NumericalInputChannels.Add(halo);
            unitT.NumericalInputChannels.Add(halo);
        }

        /// <summary>
        /// After the base rename, each spectral unit gets the new name plus "Reflection" or
        /// "Transmission", and both of its result channel names take that same text, e.g. "Dev1
        /// Reflection". Lamp temperature channels are named by Index: the LED status code gives
        /// "LED Board Temperature" and any other index "Lamp Board Temperature". Because these
        /// channels are shared, the second unit renames them to the same text again.
        /// </summary>
        public override void RenameComposite(string name)
        {
            base.RenameComposite(name);

            // Before the units exist there is nothing beyond the base rename to do.
            if (this.MeasurementUnits == null)
            {
                return;
            }

            foreach (var unit in this.MeasurementUnits.OfType<ISpectralMeasurementUnit>())
            {
                if (unit != null)
                {
                    var unitName = string.Format("{0} {1}", name, (unit is IReflectionMeasurementUnit ? "Reflection" : "Transmission"));
                    unit.Name = unitName;
                    unit.ReflectionResultChannelName = unitName;
                    unit.TransmissionResultChannelName = unitName;

                    foreach (var ch in unit.NumericalInputChannels)
                    {
                        // Only lamp-controller temperature channels are renamed; other numerical
                        // inputs keep their names.
                        var c = ch as CenLampControllerTemperatureChannel;
                        if (c != null)
                        {
                            if (c.Index == (uint)CenSpectrometerContinuousLampA10.InfoCodes.StatusCode_LampTempLed)
                            {
                                c.Name = name + " LED Board Temperature";
                            }
                            else
                            {
                                c.Name = name + " Lamp Board Temperature";
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only a parallel A10c is touched. Fixed module indices are assigned to the modules behind
        /// the first matching transmission-unit source. For VisDoubleBeam the Reflection module
        /// gets 1 and the Transmission module 2. For VisNirDoubleBeam: Reflection VIS 3, Reflection
        /// NIR 2, Transmission VIS 4, Transmission NIR 1. A missing source or a module that is not
        /// a CenSpectrometerModule is skipped, and other descriptors are left unchanged.
        /// </summary>
        protected static void AdjustModuleNumbers(ISpectralMeasurementUnit unitT, ModulesDescriptorType modulesDescriptorTypeT, bool isA10c, bool isParallel)
        {
            if ((isA10c  == false) || (isParallel == false))
            {
                return;
            }
            if (modulesDescriptorTypeT == ModulesDescriptorType.VisDoubleBeam)
            {
                var newModule = unitT.SpectrumSources.FirstOrDefault(x => x.SpectralType == SpectralMeasurementChannelType.Reflection)?.Module as CenSpectrometerModule;
                if (newModule != null)
                {
                    newModule.Index = 1;
                }
                newModule = unitT.SpectrumSources.FirstOrDefault(x => x.SpectralType == SpectralMeasurementChannelType.Transmission)?.Module as CenSpectrometerModule;
                if (newModule != null)
                {
                    newModule.Index = 2;
                }
            }
            if (modulesDescriptorTypeT == ModulesDescriptorType.VisNirDoubleBeam)
            {
                var newModule = unitT.SpectrumSources.FirstOrDefault(x => x.SpectralType == SpectralMeasurementChannelType.Reflection && x.SpectralRange == SpectralRange.VIS)?.Module as CenSpectrometerModule;
                if (newModule != null)
                {
                    newModule.Index = 3;
                }
                newModule = unitT.SpectrumSources.FirstOrDefault(x => x.SpectralType == SpectralMeasurementChannelType.Reflection && x.SpectralRange == SpectralRange.NIR)?.Module as CenSpectrometerModule;
                if (newModule != null)
                {
                    newModule.Index = 2;
                }
                newModule = unitT.SpectrumSources.FirstOrDefault(x => x.SpectralType == SpectralMeasurementChannelType.Transmission && x.SpectralRange == SpectralRange.VIS)?.Module as CenSpectrometerModule;
                if (newModule != null)
                {
                    newModule.Index = 4;
                }
                newModule = unitT.SpectrumSources.FirstOrDefault(x => x.SpectralType == SpectralMeasurementChannelType.Transmission && x.SpectralRange == SpectralRange.NIR)?.Module as CenSpectrometerModule;
                if (newModule != null)
                {
                    newModule.Index = 1;
                }
            }
        }

        /// <summary>
        /// For each destination source, the first Reflection source of srcUnit with the same
        /// spectral range is taken. The destination's modules, multiplexers and continuous lamps
        /// are cleared and relinked to that source's, so no stale or duplicate links remain. The
        /// code expects every destination range to have such a source in srcUnit.
        /// </summary>
        protected static void AdaptSpectrumSourcesWithBypass(ISpectralMeasurementUnit srcUnit, ISpectralMeasurementUnit destUnit)
        {
            foreach (var destSs in destUnit.SpectrumSources)
            {
                // Multiplexers
                var srcSs = srcUnit.SpectrumSources.FirstOrDefault(p => p.SpectralType == SpectralMeasurementChannelType.Reflection && p.SpectralRange == destSs.SpectralRange);
                // Only the source's single Module is linked, while multiplexers and lamps are
                // copied one by one.
                destSs.Modules.Clear();
                destSs.AddLink(srcSs.Module, false);
                destSs.Multiplexers.Clear();
                foreach (var mux in srcSs.Multiplexers)
                {
                    destSs.AddLink(mux, false);
                }
                destSs.ContinuousLamps.Clear();
                foreach (var lamp in srcSs.ContinuousLamps)
                {
                    destSs.AddLink(lamp, false);
                }
            }
        }

        /// <summary>
        /// Produces "name=" followed by each coefficient in invariant culture, each followed by the
        /// first character of the notes element separator, and ends with the notes line separator.
        /// For example, name A with 1.5 and 2 gives "A=1.5", separator, "2", separator, then the
        /// line separator.
        /// </summary>
        private static StringBuilder BuildCoefficientsLine(string name, double[] coefficients)
        {
            var buildLine = new StringBuilder();
            buildLine.Append(name + "=");
            foreach (var d in coefficients)
            {
                buildLine.Append(string.Format("{0}{1}", d.ToString(CultureInfo.InvariantCulture), MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR.FirstOrDefault()));
            }
            buildLine.Append(MyExtension.NOTES_LINE_SEPERATOR);
            return buildLine;
        }

        /// <summary>
        /// Service-mode action that sweeps mirror motor 0 over a user-chosen increment range on the
        /// VIS module, once per requested run, and writes each run as one Aspect file. Apart from
        /// integration time and averaging it changes nothing on the hardware. The report lists the
        /// stored increments of four positions without arrows, because old and new are the same
        /// array.
        /// </summary>
        [ComposableAction("CreateMirrorScan", "://L/SCreate mirror scan", "", IsServiceModeOnly = true)]
        public ComposableActionResult MirrorScan()
        {
            var actionTitle = "Create mirror scan".Localize();
            var failureMessage = "Aborted by user or error. No changes were made.";

            // The unit must exist and be enabled before any hardware access.
            var unitT = this.SpectralUnit;

            if (unitT == null)
            {
                return new ComposableActionResult(false, actionTitle, "Missing configured measurement unit".Localize(), true);
            }
            if (unitT.IsEnabled == false)
            {
                return new ComposableActionResult(false, actionTitle, "Configured measurement unit is not enabled".Localize(), true);
            }

            // dcb is the same device control seen as DeviceCtrlBase, for calls such as GetModule
            // that the interface does not offer.
            var dc = DeviceCtrlBase.CreateDeviceCtrl(unitT);
            var dcb = dc as DeviceCtrlBase;

            // At least one module and one motor are required; without a motor the mirror cannot be
            // moved.
            if (dc.GetModuleNumb() < 1)
            {
                return new ComposableActionResult(false, "Missing configured module".Localize(), "VIS module is required.".Localize(), true);
            }
            if (dc.GetMotorNumb() < 1)
            {
                return new ComposableActionResult(false, "Missing configured multiplexer".Localize(), "Mirror is controlled by motor".Localize(), true);
            }

            // Initialisation state and beam state are captured so finally can restore them; only a
            // unit this action initialised is de-initialised.
            var isInitialized = unitT.IsInitialized;
            var defaultMeasuringBeamState = unitT.DefaultMeasuringBeamState;
            try
            {
                var resultFiles = new List<string>();

                var date = CalrefenDateTime.Now;
                // An uninitialised unit is initialised with the measuring beam off, while an
                // already initialised unit gets an explicit zero-increment search on motor 0
                // instead.
                if (isInitialized == false)
                {
                    unitT.DefaultMeasuringBeamState = MeasuringBeamState.Off;
                    unitT.Init();
                }
                else
                {
                    FindZeroIncrement(dc, 0);
                }

                // GetVisModule picks the module used for all measurements; its wavelength array
                // becomes the x axis of every written spectrum.
                var indexModule = GetVisModule(dc);
                var module = dcb.GetModule(indexModule);

                var moduleSerial = module.ModuleSerial;
                var spectrometerSerial = dc.GetSerialNoA8A10(0);
                var waves = module.WavelengthArray;

                // Maximum increment of motor 0; From and To default to the full range 0 to this
                // value.
                var increments = dc.GetMaxIncrement(0);

                var startInc = 0;
                var input = new List<InputRequest>
                {
                    new InputRequest("From".Localize(), "0", $"({startInc} - {increments})"),
                    new InputRequest("To".Localize(), $"{increments}", $"({startInc} - {increments})"),
                    new InputRequest("Step width".Localize(), "1", string.Format("increments (1 - {0})".Localize(), increments/10)),
                    new InputRequest("Integration time".Localize(), "20", $"ms ({module.IntegrationTimeMsWithRange.Min:F1} - {module.IntegrationTimeMsWithRange.Max:F1})"),
                    new InputRequest("Number of scans".Localize(), "1", string.Empty)
                };
                // Cancelling the input dialog ends the action before any scan.
                if (!GetInputs("Scanning parameters".Localize(), input))
                {
                    return new ComposableActionResult(false, failureMessage.Localize(), string.Empty, true);
                }
                // Inputs are parsed in prompt order, with index advanced after each; the first
                // invalid value returns a failure naming it. TryParse uses the current culture.
                var index = 0;
                if (!int.TryParse(input[index].Value, out var start))
                {
                    return new ComposableActionResult(false, "Invalid start value for scan range".Localize(), $"({input[index].Value})", true);
                }
                // Start and end must each lie within 0 to the maximum increment; start may exceed
                // end, which makes ScanIncrements run backwards.
                if ((start < startInc) || (start > increments))
                {
                    return new ComposableActionResult(false, "Invalid start value for scan range".Localize(),
                        string.Format("({0} outside of range {1} - {2})".Localize(), start, startInc, increments), true);
                }
                index++;
                if (!int.TryParse(input[index].Value, out var end))
                {
                    return new ComposableActionResult(false, "Invalid end value for scan range".Localize(), $"({input[index].Value})", true);
                }
                if ((end < startInc) || (end > increments))
                {
                    return new ComposableActionResult(false, "Invalid end value for scan range".Localize(),
                        string.Format("({0} outside of range {1} - {2})".Localize(), end, startInc, increments), true);
                }
                index++;
                if (!int.TryParse(input[index].Value, out var step))
                {
                    return new ComposableActionResult(false, "Invalid step width".Localize(), string.Format("({0} increments)".Localize(), input[index].Value), true);
                }
                // The step is accepted from 1 up to the full increment range.
                if ((step < 1) || (step > increments))
                {
                    return new ComposableActionResult(false, "Invalid step width".Localize(),
                       string.Format("({0:F1} outside of range 1 - {1:F1})".Localize(), step, increments), true);
                }
                index++;
                if (!double.TryParse(input[index].Value, out var integTimeMs))
                {
                    return new ComposableActionResult(false, "Invalid integration time".Localize(), "(" + input[index].Value + " ms)", true);
                }
                // The integration time must lie within the module's Min to Max range, e.g. the
                // default 20 ms is rejected if Max is below 20.
                if ((integTimeMs < module.IntegrationTimeMsWithRange.Min) || (integTimeMs > module.IntegrationTimeMsWithRange.Max))
                {
                    return new ComposableActionResult(false, "Invalid integration time".Localize(),
                        string.Format("({0:F1} outside of range {1:F1} - {2:F1})".Localize(), integTimeMs, module.IntegrationTimeMsWithRange.Min, module.IntegrationTimeMsWithRange.Max), true);
                }
                index++;
                if (!int.TryParse(input[index].Value, out var nosScans))
                {
                    return new ComposableActionResult(false, "Invalid scan number".Localize(), string.Format("({0} scans)".Localize(), input[index].Value), true);
                }
                if (nosScans < 1)
                {
                    return new ComposableActionResult(false, "Invalid scan number".Localize(),
                       string.Format("({0:F1} less than 1)".Localize(), nosScans), true);
                }

                // Five spectra are averaged per point; integration time and averaging are set on
                // the VIS module before scanning.
                uint average = 5;
                dc.SetIntegrationTimeMs(indexModule, integTimeMs);
                dc.SetAverage(indexModule, average);

                // Snapshot of the stored current increments for the report; positions whose read
                // throws stay 0.
                var increments0 = new int[5];
                GetAllIncrements(dc, 0, increments0, this.IsA10c);

                // Each run scans start to end and writes its own file: the first is named
                // MirrorFineScan, later ones MirrorFineScan2, MirrorFineScan3 and so on.
                for (var run = 0; run < nosScans; run++)
                {
                    ScanIncrements(dc, indexModule, 0, start, end,
                        out var listData, step);

                    // Points are put in the order defined by PosResult's CompareTo before writing.
                    listData.Sort((a, b) =>
                    {
                        return a.CompareTo(b);
                    });

                    var fileName = WriteScanAsAspectFile(listData, waves, spectrometerSerial, "MirrorFineScan" + (run == 0 ? String.Empty : $"{run + 1}"),
                        average, integTimeMs, date, this.IsA8, this.IsA10c);
                    resultFiles.Add(fileName);

                    // Between runs, but not after the last, the zero search runs and the motor is
                    // parked at 90 percent of the range, e.g. 900 for 1000 increments; the next
                    // run then drives to each increment from start.
                    if ((nosScans > 1) && (run + 1 < nosScans))
                    {
                        FindZeroIncrement(dc, 0);
                        dc.DriveToIncrement(0, (increments * 9) / 10);
                    }
                }

                var resultTxt = string.Format("Integration time (ms): {0:F1}".Localize(), integTimeMs);
                resultTxt += Environment.NewLine;
                resultTxt += "SN A" + (this.IsA8 ? "8" : "10") + (this.IsA10c ? "c" : "") + ": " + spectrometerSerial;
                resultTxt += Environment.NewLine;
                resultTxt += "SN spectrometer: " + unitT.DeviceSerial;
                resultTxt += Environment.NewLine;
                // Both array arguments are the same snapshot, so each line shows a single value.
                resultTxt += A10DeviceBase.BuildPositionTxt(A10DeviceBase.MirrorPos.DarkBoth, increments0, increments0);
                resultTxt += A10DeviceBase.BuildPositionTxt(A10DeviceBase.MirrorPos.MaxRefR_MaxInternT, increments0, increments0);
                resultTxt += A10DeviceBase.BuildPositionTxt(A10DeviceBase.MirrorPos.SampleR, increments0, increments0);
                resultTxt += A10DeviceBase.BuildPositionTxt(A10DeviceBase.MirrorPos.SampleT_MaxRefR, increments0, increments0);
                resultTxt += Environment.NewLine;
                resultTxt += Environment.NewLine;
                // SaveResult adds the report file to resultFiles, zips all files and returns the
                // saved zip path, or an empty string if no zip was made.
                var fileTxt = SaveResult(spectrometerSerial, resultTxt, "MirrorFineScan", date, resultFiles, this.IsA8, this.IsA10c, out NamedByteData zippedResult);

                resultTxt += string.Format("Results are saved under '{0}'".Localize(), fileTxt);
                return new ComposableActionResult(true, "Fine scan complete".Localize(), resultTxt, true, zippedResult);
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                // Runs after every return inside try, including the early input failures.
                unitT.DefaultMeasuringBeamState = defaultMeasuringBeamState;
                if (isInitialized == false)
                {
                    unitT.DeInit();
                }
            }
        }

        /// <summary>
        /// Writes each PosResult as one spectrum over waves, tagged with its increment. All spectra
        /// share one metadata block: x in nm, z in increments, energy normalisation, current user
        /// and machine. The file goes to the temp folder as
        /// SN&lt;serial&gt;(A8|A10|A10c)_&lt;name&gt;_&lt;yyyyMMdd-HHmmss&gt;.dat. Any exception
        /// yields an empty string instead of a path.
        /// </summary>
        public static string WriteScanAsAspectFile(List<PosResult> listData, double[] waves, string deviceSerial, string partOfName, uint average, double integTimeMs, DateTime date, bool isA8, bool isA10c)
        {
            try
            {
                var metaData = new AspectMetaData
                {
                    TimeStamp = date,
                    SampleAverage = average,
                    SampleIntTime = integTimeMs,
                    XType = "nm",
                    ZType = "inc",
                    SerialNumber = deviceSerial,
                    UserID = Environment.UserName,
                    MachineID = Environment.MachineName,
                    InfoShort = partOfName,
                    Normalization = SpectrumType.Energy,
                };
                var metaDataSpectrumCollection = new IO.MetaDataSpectrumCollection();
                // Each spectrum's value count must match waves.
                foreach (var item in listData)
                {
                    // Waves:
                    var spectrum = new CALREFEN.Common.Data.Spectrum(item.Values, waves);

                    metaDataSpectrumCollection.Add(new MetaDataSpectrum(spectrum, metaData, item.Increment));
                }

                // The file name is read and returned inside the using block, before the
                // persistence object is disposed.
                using (var persistence = new AspectFilePersistence() { Filename = Path.Combine(Path.GetTempPath(), $"SN{deviceSerial}(A{(isA8 ? "8" : "10")}{(isA10c ? "c" : "")})_{partOfName}_{date:yyyyMMdd-HHmmss}.dat") })
                {
                    persistence.Write(metaDataSpectrumCollection);

                    return persistence.Filename;
                }
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Finds the two transmission-side positions from a full mirror scan with an empty beam.
        /// The highest peak becomes MaxRefR_MaxInternT, and a second peak outside the region where
        /// the signal stays at or above 3000 becomes SampleT_MaxRefR. Integration time is adjusted
        /// until the main peak lies in 30 to 90 percent of the ADC span, with a full rescan after
        /// each change. New increments are written only when every check passes and, if
        /// parameter.Value is true, the user confirms.
        /// </summary>
        [ComposableAction("MirrorAdjustmentT", "://L/SAdjustMirrorPositionsT", "")]
        public virtual ComposableActionResult MirrorAdjustmentT(ServiceModeActionParameter parameter)
        {
            var actionTitle = "AdjustMirrorPositionsT".Localize();
            var resultFileName = "AdjustedMirrorPositionsT";

            var unitT = SpectralUnit;

            if (unitT == null)
            {
                return new ComposableActionResult(false, actionTitle, "Missing configured measurement unit".Localize(), true);
            }
            if (unitT.IsEnabled == false)
            {
                return new ComposableActionResult(false, actionTitle, "Configured measurement unit is not enabled".Localize(), true);
            }

            var dc = DeviceCtrlBase.CreateDeviceCtrl(unitT);

            var dcb = dc as DeviceCtrlBase;

            if (dc.GetModuleNumb() < 1)
            {
                return new ComposableActionResult(false, "Missing configured module".Localize(), "VIS module is required.".Localize(), true);
            }
            if (dc.GetMotorNumb() < 1)
            {
                return new ComposableActionResult(false, "Missing configured multiplexer".Localize(), "Mirror is controlled by motor".Localize(), true);
            }

            // Plateau tolerance in percent passed to EvaluatePeakPositionA10 for the main peak.
            var minPercent = 5;

            var isInitialized = unitT.IsInitialized;
            var defaultMeasuringBeamState = unitT.DefaultMeasuringBeamState;
            try
            {
                var resultFiles = new List<string>();

                var date = CalrefenDateTime.Now;
                var failureMessage = "Aborted by user or error. No changes were made.";

                if (isInitialized == false)
                {
                    unitT.DefaultMeasuringBeamState = MeasuringBeamState.Off;
                    unitT.Init();
                }
                else
                {
                    FindZeroIncrement(dc, 0);
                }

                // The part number read from the device must equal the fixed value for the variant;
                // any other device ends the action with the required and found values.
                var deviceSerial = dc.GetSapNoA8A10(0);

                if (string.Compare(deviceSerial, this.IsA10c ? "2312-490" : "2183-938") != 0)
                {
                    var msgError = string.Format("RequiredAvailable{0}{1}".Localize(), this.IsA10c ? "A10c (2312-490)" : "A10 (2183-938)", deviceSerial);

                    return new ComposableActionResult(false, "Not supported OFR".Localize(), msgError, true);
                }

                var indexModule = GetVisModule(dc);
                var module = dcb.GetModule(indexModule);
                var moduleSerial = module.ModuleSerial;
                var spectrometerSerial = dc.GetSerialNoA8A10(0);
                
                var waves = module.WavelengthArray;

                // Starting integration time 15 ms with 5 averages; AutoInteg may change
                // integTimeMs below.
                var integTimeMs = 15d;
                uint average = 5;
                dc.SetIntegrationTimeMs(indexModule, integTimeMs);
                dc.SetAverage(indexModule, average);

                // incrementsOrg keeps the stored values for the report, and incrementsR starts as
                // an element-wise copy that receives the new values, so the two arrays stay
                // independent.
                var incrementsOrg = new int[5];
                var incrementsR = new int[incrementsOrg.Length];
                GetAllIncrements(dc, 0, incrementsOrg, this.IsA10c);
                for (int i = 0; i < incrementsOrg.Length; i++)
                {
                    incrementsR[i] = incrementsOrg[i];
                }

                // Cancelling here returns before any scan.
                if (OkCancelMsg("Empty measuring beam.".Localize(), "", 3600) == false)
                {
                    return new ComposableActionResult(false, failureMessage.Localize(), string.Empty, true);
                }

                //Find peak
                ScanAndBuildSection(dc, indexModule, 0, - 1, - 1, out var  oldPixel4Max, out var sectX, out var sectY, out var listData);
                // With start and end of -1 the whole range 0 to maximum is scanned at the default
                // step (maximum/180). The section is the signal of the single brightest pixel at
                // every increment, and its peak is located with a 5 percent plateau tolerance.
                EvaluatePeakPositionA10(sectX, sectY, minPercent, out var oldPeakX, out var oldPeakY, out var oldPeakIndex);

                var signalMax = sectY.Max();
                // The minimum acceptable raw peak is 10 percent of the ADC span above AdcMin, e.g.
                // AdcMin 0 and AdcMax 65535 give 6553.5.
                var signalMin = 0.1 * (module.AdcMax - module.AdcMin) + module.AdcMin;
                // A peak below this saves the full scan and section for diagnosis and returns a
                // failure with the zip path.
                if (signalMax < signalMin)
                {
                    var resultFileT = WriteScanAsAspectFile(listData, waves, spectrometerSerial, "FullScan T", average, integTimeMs, date, this.IsA8, this.IsA10c);
                    resultFiles.Add(resultFileT);
                    var sct1 = CentaurusDeviceBaseEthernet.WriteSectionAsAspectFile(sectX, sectY, average, integTimeMs, spectrometerSerial, moduleSerial, "T", "", oldPixel4Max, date, this.IsA8, this.IsA10c);
                    resultFiles.Add(sct1);
                    var lowSignalMsg = string.Format("Raw signal too low (maximum {0:F1} < {1:F1} for integration time {2:F1} ms).".Localize(), signalMax, signalMin, integTimeMs);
                    string signalTooLowMsg = SaveResult(spectrometerSerial, lowSignalMsg, resultFileName, date, resultFiles, this.IsA8, this.IsA10c, out NamedByteData zippedResult);
                    lowSignalMsg += Environment.NewLine;
                    lowSignalMsg += "Please check lamp and whether measuring beam is empty or not.".Localize();
                    return new ComposableActionResult(false, lowSignalMsg, string.Format("Results are saved under '{0}'".Localize(), signalTooLowMsg), true, zippedResult);
                }

                // Target window for the peak is 30 to 90 percent of the ADC span, with integration
                // time capped at 50 ms, e.g. a span 0 to 65535 gives 19660.5 to 58981.5.
                var dTargetMin = 0.3;
                var dTargetMax = 0.9;
                var integTimeMaxMs = 50;
                var dTargetMaxAdc = dTargetMax * (module.AdcMax - module.AdcMin) + module.AdcMin;
                var dTargetMinAdc = dTargetMin * (module.AdcMax - module.AdcMin) + module.AdcMin;

                // Ensure that maximum is not saturated
                while ((signalMax < dTargetMinAdc) || (signalMax > dTargetMaxAdc))
                {
                    // Each pass runs the zero search, drives to the last fitted peak increment
                    // (truncated to int), lets AutoInteg choose an integration time there, and
                    // then rescans the whole range. The loop ends only once the rescanned peak
                    // lies in the window.
                    FindZeroIncrement(dc, 0);
                    dc.DriveToIncrement(0, (int)oldPeakX);

                    // Any AutoInteg result other than 1 is a failure. The message depends on
                    // signalMax: within 5 counts of AdcMax is reported as saturated, below the
                    // target minimum as too low, and anything else as outside the window. The scan
                    // and section are saved before returning.
                    if (CentaurusDeviceBaseEthernet.AutoInteg(dcb, indexModule, integTimeMaxMs, dTargetMin, dTargetMax,
                          ref integTimeMs, out signalMax) != 1)
                    {
                        string msgError = "Error determining integration time";
                        if (signalMax >= module.AdcMax - 5)
                        {
                            msgError = string.Format("Raw signal saturated (maximum {0:F1} for integration time {1:F1} ms).".Localize(), signalMax, integTimeMs);
                        }
                        else if (signalMax < dTargetMinAdc)
                        {
                            msgError = string.Format("Raw signal too low (maximum {0:F1} < {1:F1} for integration time {2:F1} ms).".Localize(), signalMax, dTargetMinAdc, integTimeMs);
                        }
                        else
                        {
                            msgError = string.Format("Maximum level of raw signal ({3:F1}) was outside of range {0:F1} - {1:F1} for integration times <= {2:F1} ms.".Localize(), dTargetMinAdc, dTargetMaxAdc, integTimeMaxMs, signalMax);
                        }
                        var resultFileT = WriteScanAsAspectFile(listData, waves, spectrometerSerial, "FullScan T", average, integTimeMs, date, this.IsA8, this.IsA10c);
                        resultFiles.Add(resultFileT);
                        var sct1 = CentaurusDeviceBaseEthernet.WriteSectionAsAspectFile(sectX, sectY, average, integTimeMs, spectrometerSerial, moduleSerial, "T", "", oldPixel4Max, date, this.IsA8, this.IsA10c);
                        resultFiles.Add(sct1);
                        string msg2 = SaveResult(spectrometerSerial, msgError, resultFileName, date, resultFiles, this.IsA8, this.IsA10c, out NamedByteData zippedResult);
                        return new ComposableActionResult(false, msgError, string.Format("Results are saved under '{0}'".Localize(), msg2), true, zippedResult);
                    }
                    // The accepted time is set before the rescan so the new section is measured
                    // with it.
                    dc.SetIntegrationTimeMs(indexModule, integTimeMs);

                    FindZeroIncrement(dc, 0);
                    ScanAndBuildSection(dc, indexModule, 0, -1, -1, out oldPixel4Max, out sectX, out sectY, out listData);
                    EvaluatePeakPositionA10(sectX, sectY, minPercent, out oldPeakX, out oldPeakY, out oldPeakIndex);
                    signalMax = sectY.Max();
                }

                // The fitted main peak is rounded to the nearest increment. The second peak is
                // searched outside the region around the main peak where the section stays at or
                // above 3000 counts.
                incrementsR[(int)A10DeviceBase.MirrorPos.MaxRefR_MaxInternT] = (int)System.Math.Round(oldPeakX);
                incrementsR[(int)A10DeviceBase.MirrorPos.SampleT_MaxRefR] = DetermineIncrementForSecondPeak(sectX, sectY, oldPeakIndex, out int sampleIndex, 3000);
                // The full scan and section are saved for every outcome from here on.
                var msg = WriteScanAsAspectFile(listData, waves, spectrometerSerial, "FullScan T", average, integTimeMs, date, this.IsA8, this.IsA10c);
                resultFiles.Add(msg);
                var sct = CentaurusDeviceBaseEthernet.WriteSectionAsAspectFile(sectX, sectY, average, integTimeMs, spectrometerSerial, moduleSerial, "T", "", oldPixel4Max, date, this.IsA8, this.IsA10c);
                resultFiles.Add(sct);

                var success = true;
                var errMsg2 = string.Empty;
                // Three checks can fail the result: no second peak (index -1); a second peak below
                // 30 percent of the main peak, e.g. under 15000 for a main peak of 50000; or
                // MaxRefR_MaxInternT not strictly greater than SampleT_MaxRefR.
                if (sampleIndex < 0)
                {
                    success = false;
                    errMsg2 = string.Format("Did not find a valid second peak.".Localize());
                }
                else
                {
                    var sampleMax = sectY[sampleIndex];
                    signalMin = 0.3 * signalMax;
                    if (sampleMax < signalMin)
                    {
                        success = false;
                        errMsg2 = string.Format("Second highest peak ({0:F1}) too low.\nPlease check lamp and whether measuring beam is empty or not.".Localize(), sampleMax);
                    }
                    else if (incrementsR[(int)A10DeviceBase.MirrorPos.MaxRefR_MaxInternT] <= incrementsR[(int)A10DeviceBase.MirrorPos.SampleT_MaxRefR])
                    {
                        success = false;
                        errMsg2 = string.Format("Value of {0} must be greater than value of {1}".Localize(), A10DeviceBase.MirrorPos.MaxRefR_MaxInternT.ToDescription(), A10DeviceBase.MirrorPos.SampleT_MaxRefR.ToDescription());
                    }
                }

                // Result evaluation
                var resultTxt = BuildResultTxtT(integTimeMs, oldPixel4Max, incrementsOrg, incrementsR, errMsg2);
                resultTxt += "SN A" + (this.IsA8 ? "8" : "10") + (this.IsA10c ? "c" : "") + ": " + spectrometerSerial;
                resultTxt += Environment.NewLine;
                resultTxt += "SN spectrometer: " + unitT.DeviceSerial;
                resultTxt += Environment.NewLine;

                // Saving requires success. With parameter.Value false it saves without asking;
                // with true the user is asked and sees the report.
                var doSaveInSensor = ((success == true) && (parameter.Value == false || MsgBox("Save new increments on hardware ?".Localize(), resultTxt, MessageDialogStyle.Affirmative,
                    MessageDialogDefaultButton.First, "Button_Yes".Localize(), "Button_No".Localize()) == MessageDialogResult.Affirmative));

                if (doSaveInSensor == true)
                {
                    try
                    {
                        // A stored factory value of 0 for MaxRefR_MaxInternT counts as no factory
                        // defaults, so both new values are first written to the factory table
                        // (last argument true) and then as current values. Only the final current
                        // write passes true as the fourth argument.
                        uint idx = (uint)MirrorPos.MaxRefR_MaxInternT;
                        if (dc.GetIncrementsForPosition(0, idx, true) == 0)
                        {
                            // Save factory defaults
                            idx = (uint)MirrorPos.MaxRefR_MaxInternT;
                            dc.SaveIncrementsForPosition(0, idx, incrementsR[idx], false, true);

                            idx = (uint)MirrorPos.SampleT_MaxRefR;
                            dc.SaveIncrementsForPosition(0, idx, incrementsR[idx], false, true);
                        }

                        idx = (uint)MirrorPos.MaxRefR_MaxInternT;
                        dc.SaveIncrementsForPosition(0, idx, incrementsR[idx], false, false);

                        idx = (uint)MirrorPos.SampleT_MaxRefR;
                        dc.SaveIncrementsForPosition(0, idx, incrementsR[idx], true, false);
                    }
                    catch (Exception ex)
                    {
                        // A hardware write error fails the action and replaces the report with the
                        // exception message.
                        success = false;
                        resultTxt = ex.Message;
                    }
                }

                // The text file records the report plus either the saved notice or the failure
                // text; the action reports success only if saving was requested and completed.
                var newMsg = success && doSaveInSensor ? "Changes are saved on hardware." : failureMessage;
                var msg1 = SaveResult(spectrometerSerial, resultTxt + newMsg.Localize(), resultFileName, date, resultFiles, this.IsA8, this.IsA10c, out NamedByteData zippedResult2);
                resultTxt += Environment.NewLine;
                resultTxt += string.Format("Results are saved under '{0}'".Localize(), msg1);

                return new ComposableActionResult(success && doSaveInSensor, newMsg.Localize(), resultTxt, true, zippedResult2);
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                unitT.DefaultMeasuringBeamState = defaultMeasuringBeamState;
                if (isInitialized == false)
                {
                    unitT.DeInit();
                }
            }
        }


        /// <summary>
        /// Returns a line break followed by "description: value (Position n Motor 1)", or
        /// "description: old -&gt; new (Position n Motor 1)" when the arrays differ at that index.
        /// For example, SampleR with 1200 and 1250 gives "Sample R: 1200 -&gt; 1250 (Position 3
        /// Motor 1)". Both arrays need an element at the position index.
        /// </summary>
        public static string BuildPositionTxt(A10DeviceBase.MirrorPos pos, int[] oldIncrements, int[] newIncrements)
        {
            var msg = Environment.NewLine;
            uint idx = (uint)pos;

            if (oldIncrements[idx] == newIncrements[idx])
            {
                msg += string.Format("{0}: {1} (Position {2} Motor 1)", pos.ToDescription(), oldIncrements[idx], idx);
            }
            else
            {
                msg += string.Format("{0}: {1} -> {2} (Position {3} Motor 1)", pos.ToDescription(), oldIncrements[idx], newIncrements[idx], idx);
            }

            return msg;
        }

        /// <summary>
        /// Report for the transmission adjustment: the two positions it changes come first, then
        /// SampleR and DarkBoth, followed by two blank lines and the error text if there is one.
        /// </summary>
        private static string BuildResultTxtT(double integTimeMs, int pixel4Scan, int[] oldIncrements, int[] newIncrements, string errMsg)
        {
            var resultTxt = string.Format("Integration time (ms): {0}".Localize(), integTimeMs);
            resultTxt += Environment.NewLine;
            resultTxt += string.Format("Pixel (T) = {0}".Localize(), pixel4Scan);
            resultTxt += Environment.NewLine;
            resultTxt += BuildPositionTxt(A10DeviceBase.MirrorPos.MaxRefR_MaxInternT, oldIncrements, newIncrements);
            resultTxt += BuildPositionTxt(A10DeviceBase.MirrorPos.SampleT_MaxRefR, oldIncrements, newIncrements);
            resultTxt += BuildPositionTxt(A10DeviceBase.MirrorPos.SampleR, oldIncrements, newIncrements);
            resultTxt += BuildPositionTxt(A10DeviceBase.MirrorPos.DarkBoth, oldIncrements, newIncrements);
            resultTxt += Environment.NewLine;
            resultTxt += Environment.NewLine;

            if (!string.IsNullOrWhiteSpace(errMsg))
            {
                resultTxt += errMsg;
                resultTxt += Environment.NewLine;
            }

            return resultTxt;
        }

        /// <summary>
        /// Report for the reflection adjustment: SampleR and DarkBoth first, then the two
        /// transmission-side positions.
        /// </summary>
        public static string BuildResultTxtR(double integTimeMs, int pixel4Scan, int[] oldIncrements, int[] newIncrements, string errMsg)
        {
            var resultTxt = string.Format("Integration time (ms): {0}".Localize(), integTimeMs);
            resultTxt += Environment.NewLine;
            resultTxt += string.Format("Pixel (R) = {0}".Localize(), pixel4Scan);
            resultTxt += Environment.NewLine;
            resultTxt += BuildPositionTxt(A10DeviceBase.MirrorPos.SampleR, oldIncrements, newIncrements);
            resultTxt += BuildPositionTxt(A10DeviceBase.MirrorPos.DarkBoth, oldIncrements, newIncrements);
            resultTxt += BuildPositionTxt(A10DeviceBase.MirrorPos.MaxRefR_MaxInternT, oldIncrements, newIncrements);
            resultTxt += BuildPositionTxt(A10DeviceBase.MirrorPos.SampleT_MaxRefR, oldIncrements, newIncrements);
            resultTxt += Environment.NewLine;
            resultTxt += Environment.NewLine;

            if (!string.IsNullOrWhiteSpace(errMsg))
            {
                resultTxt += errMsg;
                resultTxt += Environment.NewLine;
            }

            return resultTxt;
        }

        /// <summary>
        /// Finds SampleR and DarkBoth with a reflection standard in the beam, scanning only between
        /// the stored SampleT_MaxRefR and MaxRefR_MaxInternT increments, so those must already be
        /// valid. The reflection peak is searched as a second peak next to the right end of the
        /// window. The dark position is the minimum of the per-increment mean over all pixels.
        /// Failed checks offer a retry; saving follows the same confirmation and factory-default
        /// rules as MirrorAdjustmentT.
        /// </summary>
        [ComposableAction("MirrorAdjustmentR", "://L/SAdjustMirrorPositionsR", "://L/SCorrect transmission positions are presumed !")]
        public virtual ComposableActionResult MirrorAdjustmentR(ServiceModeActionParameter parameter)
        {
            var resultFileName = "AdjustedMirrorPositionsR";
            var actionTitle = "AdjustMirrorPositionsR".Localize();

            var unitT = SpectralUnit;

            if (unitT == null)
            {
                return new ComposableActionResult(false, actionTitle, "Missing configured measurement unit".Localize(), true);
            }
            if (unitT.IsEnabled == false)
            {
                return new ComposableActionResult(false, actionTitle, "Configured measurement unit is not enabled".Localize(), true);
            }

            var dc = DeviceCtrlBase.CreateDeviceCtrl(unitT);
            var dcb = dc as DeviceCtrlBase;

            if (dc.GetModuleNumb() < 1)
            {
                return new ComposableActionResult(false, "Missing configured module".Localize(), "VIS module is required.".Localize(), true);
            }
            if (dc.GetMotorNumb() < 1)
            {
                return new ComposableActionResult(false, "Missing configured multiplexer".Localize(), "Mirror is controlled by motor".Localize(), true);
            }

            var isInitialized = unitT.IsInitialized;
            var defaultMeasuringBeamState = unitT.DefaultMeasuringBeamState;
            try
            {
                var resultFiles = new List<string>();
                var date = CalrefenDateTime.Now;

                var failureMessage = "Aborted by user or error. No changes were made.";

                if (isInitialized == false)
                {
                    unitT.DefaultMeasuringBeamState = MeasuringBeamState.Off;
                    unitT.Init();
                }
                else
                {
                    FindZeroIncrement(dc, 0);
                }

                var deviceSerial = dc.GetSapNoA8A10(0);
                if (string.Compare(deviceSerial, this.IsA10c ? "2312-490" : "2183-938") != 0)
                {
                    var msgError = string.Format("RequiredAvailable{0}{1}".Localize(), this.IsA10c ? "A10c (2312-490)" : "A10 (2183-938)", deviceSerial);
                    return new ComposableActionResult(false, "Not supported OFR".Localize(), msgError, true);
                }

                var indexModule = GetVisModule(dc);
                var module = dcb.GetModule(indexModule);
                var moduleSerial = module.ModuleSerial;
                var spectrometerSerial = dc.GetSerialNoA8A10(0);
                var waves = module.WavelengthArray;
                // Starting integration time 10 ms with 5 averages.
                var integTimeMs = 10d;
                uint average = 5;
                dc.SetIntegrationTimeMs(indexModule, integTimeMs);
                dc.SetAverage(indexModule, average);

                var incrementsOrg = new int[5];
                var incrementsR = new int[incrementsOrg.Length];
                GetAllIncrements(dc, 0, incrementsOrg, this.IsA10c);
                for (var i = 0; i < incrementsOrg.Length; i++)
                {
                    incrementsR[i] = incrementsOrg[i];
                }

                if (OkCancelMsg("Please provide the reflection standard into measuring beam.".Localize(), "Correct transmission positions are presumed !".Localize(), 3600) == false)
                {
                    return new ComposableActionResult(false, failureMessage.Localize(), string.Empty, true);
                }

                var maxInc = dc.GetMaxIncrement(0);
                // The scan window is the stored transmission positions narrowed by one ninetieth
                // of the motor range on each side, e.g. maximum 9000, SampleT 2000 and MaxRef 7000
                // give 2100 to 6900. An empty or inverted window means the transmission positions
                // are not usable.
                var startInc = System.Math.Max(0, incrementsOrg[(int)A10DeviceBase.MirrorPos.SampleT_MaxRefR] + maxInc / 90);
                var endInc = System.Math.Min(maxInc, incrementsOrg[(int)A10DeviceBase.MirrorPos.MaxRefR_MaxInternT] - maxInc / 90);
                if (startInc >= endInc)
                {
                    return new ComposableActionResult(false, actionTitle, "Please determine valid transmission positions before.".Localize(), true);
                }
                // Integration time is chosen while the mirror sits at the stored
                // MaxRefR_MaxInternT increment.
                dc.DriveToIncrement(0, incrementsOrg[(int)A10DeviceBase.MirrorPos.MaxRefR_MaxInternT]);

                var dTargetMin = 0.3;
                var dTargetMax = 0.9;
                var integTimeMaxMs = 50;
                var dTargetMaxAdc = dTargetMax * (module.AdcMax - module.AdcMin) + module.AdcMin;
                var dTargetMinAdc = dTargetMin * (module.AdcMax - module.AdcMin) + module.AdcMin;

                // A failure here returns without writing files, since no scan has been made yet.
                if (CentaurusDeviceBaseEthernet.AutoInteg(dcb, indexModule, integTimeMaxMs, dTargetMin, dTargetMax,
                       ref integTimeMs, out double signalMax) != 1)
                {
                    string msgError = "Error determining integration time";
                    if (signalMax >= module.AdcMax - 5)
                    {
                        msgError = string.Format("Raw signal saturated (maximum {0:F1} for integration time {1:F1} ms).".Localize(), signalMax, integTimeMs);
                    }
                    else if (signalMax < dTargetMinAdc)
                    {
                        msgError = string.Format("Raw signal too low (maximum {0:F1} < {1:F1} for integration time {2:F1} ms).".Localize(), signalMax, dTargetMinAdc, integTimeMs);
                    }
                    else
                    {
                        msgError = string.Format("Maximum level of raw signal ({3:F1}) was outside of range {0:F1} - {1:F1} for integration times <= {2:F1} ms.".Localize(), dTargetMinAdc, dTargetMaxAdc, integTimeMaxMs, signalMax);
                    }

                    return new ComposableActionResult(false, actionTitle, msgError, true);
                }

                var success = true;
                var errMsg2 = string.Empty;
                int pixel4Scan;
                double[] sectX;
                double[] sectY;
                List<PosResult> listData;
                // signalMax is reused as a fixed level of 3500. The second-peak search excludes
                // the region at the right end where the signal stays at or above 3000, and the
                // found peak must exceed 3500.
                signalMax = 3500;
                do
                {
                    FindZeroIncrement(dc, 0);
                    errMsg2 = string.Empty;
                    // Each attempt runs the zero search and rescans the window with a step of one
                    // 450th of the range, e.g. 20 increments for 9000.
                    ScanAndBuildSection(dc, indexModule, 0, startInc, endInc, out pixel4Scan, out sectX, out sectY, out listData, maxInc / 450);
                    incrementsR[(int)A10DeviceBase.MirrorPos.SampleR] = DetermineIncrementForSecondPeak(sectX, sectY, sectY.Length - 1, out int refIndex, signalMax - 500);

                    var pkIncrementT = incrementsR[(int)A10DeviceBase.MirrorPos.SampleR];
                    // A refIndex of -1 (no candidate) counts as a zero peak, so the level check
                    // fails.
                    var pkMax2 = refIndex < 0 ? 0d : sectY[refIndex];

                    // check signal, otherwise wavelength and min inc for R will be falsely evaluated
                    success = (pkMax2 > signalMax);
                    // Each failed check records its message and skips to the loop condition, which
                    // asks the user whether to retry.
                    if (success == false)
                    {
                        errMsg2 = string.Format("Maximum ({0:F1}) for reflection position too low.".Localize(), pkMax2);
                        continue;
                    }

                    // check distance
                    success = (System.Math.Abs(pkIncrementT - incrementsOrg[(int)A10DeviceBase.MirrorPos.SampleT_MaxRefR]) > (maxInc / 60d));
                    // The reflection peak must be more than one sixtieth of the range away from
                    // SampleT_MaxRefR, e.g. more than 150 increments for 9000, and it must lie to
                    // the right of it.
                    if (success == false)
                    {
                        errMsg2 = string.Format("Difference ({0}) between transmission and reflection position is too small.".Localize(), pkIncrementT - incrementsOrg[(int)A10DeviceBase.MirrorPos.SampleT_MaxRefR]);
                        continue;
                    }

                    // check order
                    success = (pkIncrementT > incrementsOrg[(int)A10DeviceBase.MirrorPos.SampleT_MaxRefR]);
                    if (success == false)
                    {
                        errMsg2 = string.Format("Reflection position expected to the right of transmission position.".Localize());
                    }

                } while ((success == false) && (MsgBox("Use another reflection standard and/or check position of standard.".Localize() + "\n" + "Retry ?".Localize(), errMsg2, MessageDialogStyle.Negative,
                   MessageDialogDefaultButton.First, "Button_Yes".Localize(), "Button_No".Localize()) == MessageDialogResult.Affirmative));

                // The last scan is saved whether or not the final attempt succeeded; declining a
                // retry leaves success false and errMsg2 in the report.
                var msg = WriteScanAsAspectFile(listData, waves, spectrometerSerial, "FullScan R", average, integTimeMs, date, this.IsA8, this.IsA10c);
                resultFiles.Add(msg);
                var sct = CentaurusDeviceBaseEthernet.WriteSectionAsAspectFile(sectX, sectY, average, integTimeMs, spectrometerSerial, moduleSerial, "R", "", pixel4Scan, date, this.IsA8, this.IsA10c);
                resultFiles.Add(sct);

                // The mean over all pixels per increment gives the overall signal. The index
                // returned by DetermineIncrementIndexForMinMax selects the increment, which is
                // rounded and stored as DarkBoth.
                BuildMeanSection(listData, out double[] meanSectX, out double[] meanSectY);
                var inc = meanSectX[CentaurusDeviceBaseEthernet.DetermineIncrementIndexForMinMax(meanSectX, meanSectY, 5, true, double.NaN, double.NaN)];
                incrementsR[(int)A10DeviceBase.MirrorPos.DarkBoth] = (int)System.Math.Round(inc);
                // The mean section is saved too, so the dark choice can be checked afterwards.
                var msg1 = WriteAspectFileToTempPath(meanSectX, meanSectY, average, integTimeMs, spectrometerSerial, moduleSerial, "MeanR", "for detection of dark increment", "", date, this.IsA8, this.IsA10c, null);
                resultFiles.Add(msg1);

                // Result evaluation
                var resultTxt = BuildResultTxtR(integTimeMs, pixel4Scan, incrementsOrg, incrementsR, errMsg2);
                resultTxt += "SN A" + (this.IsA8 ? "8" : "10") + (this.IsA10c ? "c" : "") + ": " + spectrometerSerial;
                resultTxt += Environment.NewLine;
                resultTxt += "SN spectrometer: " + unitT.DeviceSerial;
                resultTxt += Environment.NewLine;

                var doSaveInSensor = (success == true && (parameter.Value == false || MsgBox("Save new increments on hardware ?".Localize(), resultTxt, MessageDialogStyle.Affirmative,
                    MessageDialogDefaultButton.First, "Button_Yes".Localize(), "Button_No".Localize()) == MessageDialogResult.Affirmative));
                if (doSaveInSensor == true)
                {
                    try
                    {
                        // Same save order as in MirrorAdjustmentT, but for SampleR and DarkBoth:
                        // factory values first when SampleR has none, then the current values,
                        // with true as fourth argument only on the final DarkBoth write.
                        uint idx = (uint)MirrorPos.SampleR;
                        if (dc.GetIncrementsForPosition(0, idx, true) == 0)
                        {
                            // Save factory defaults
                            idx = (uint)MirrorPos.SampleR;
                            dc.SaveIncrementsForPosition(0, idx, incrementsR[idx], false, true);

                            idx = (uint)MirrorPos.DarkBoth;
                            dc.SaveIncrementsForPosition(0, idx, incrementsR[idx], false, true);
                        }

                        idx = (uint)MirrorPos.SampleR;
                        dc.SaveIncrementsForPosition(0, idx, incrementsR[idx], false, false);

                        idx = (uint)MirrorPos.DarkBoth;
                        dc.SaveIncrementsForPosition(0, idx, incrementsR[idx], true, false);
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        resultTxt = ex.Message;
                    }
                }

                var newMsg = success && doSaveInSensor ? "Changes are saved on hardware." : failureMessage;
                var msg2 = SaveResult(spectrometerSerial, resultTxt + newMsg.Localize(), resultFileName, date, resultFiles, this.IsA8, this.IsA10c, out NamedByteData zippedResult2);

                resultTxt += Environment.NewLine;
                resultTxt += string.Format("Results are saved under '{0}'".Localize(), msg2);
                return new ComposableActionResult(success && doSaveInSensor, newMsg.Localize(), resultTxt, true, zippedResult2);

            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                unitT.DefaultMeasuringBeamState = defaultMeasuringBeamState;
                if (isInitialized == false)
                {
                    unitT.DeInit();
                }
            }
        }

        /// <summary>
        /// Copies the stored factory defaults back to the current table for each position whose
        /// default is non-zero; positions with a 0 default are listed unchanged. If positions 1 to
        /// 4 all have 0 defaults, nothing is written and the action fails with "Factory defaults
        /// not available".
        /// </summary>
        [ComposableAction("ResetMirrorPositionsToFactoryDefaults", "://L/SReset mirror positions to factory defaults", "", IsServiceModeOnly = true)]
        public ComposableActionResult ResetMirrorPositionsToFactoryDefaults()
        {
            var actionTitle = "Reset mirror positions to factory defaults".Localize();
            var msg = "Aborted by user or error. No changes were made.";

            var unitT = SpectralUnit;

            if (unitT == null)
            {
                return new ComposableActionResult(false, actionTitle, "Missing configured measurement unit".Localize(), true);
            }
            if (unitT.IsEnabled == false)
            {
                return new ComposableActionResult(false, actionTitle, "Configured measurement unit is not enabled".Localize(), true);
            }

            var dc = DeviceCtrlBase.CreateDeviceCtrl(unitT);

            if (dc.GetMotorNumb() < 1)
            {
                return new ComposableActionResult(false, "Missing configured multiplexer".Localize(), "Mirror is controlled by motor".Localize(), true);
            }

            var isInitialized = unitT.IsInitialized;
            try
            {
                if (isInitialized == false)
                {
                    unitT.Init();
                }
                else
                {
                    FindZeroIncrement(dc, 0);
                }

                // Positions run from 0 (A10c) or 1 up to SampleT_MaxRefR (4), so both arrays have
                // five entries and index 0 stays 0 when it is not read.
                uint startMirrorPosition = (uint) (this.IsA10c ? 0 : 1);
                uint lastMirrorPosition = (uint)MirrorPos.SampleT_MaxRefR;
                var increments = new int[lastMirrorPosition + 1];
                var defaultIncrements = new int[increments.Length];
                for (var position = startMirrorPosition; position <= lastMirrorPosition; position++)
                {
                    // The true flag reads the factory table, matching the save calls marked as
                    // factory defaults; false reads the current table.
                    defaultIncrements[position] = dc.GetIncrementsForPosition(0, position, true);
                    increments[position] = dc.GetIncrementsForPosition(0, position, false);
                }

                if (this.IsA10c)
                {
                    // On the A10c the default for position 0 is derived rather than read back:
                    // SampleR's default minus 16, not below 0, e.g. 1200 gives 1184.
                    defaultIncrements[0] = System.Math.Max(0, defaultIncrements[(int) MirrorPos.SampleR] - 16);
                }

                // Only positions 1 to 4 decide whether defaults exist, so position 0's derived
                // value alone never triggers a reset.
                var bChanges = false;
                for (var position = 1; !bChanges && position <= (int)lastMirrorPosition; position++)
                {
                    bChanges = defaultIncrements[position] != 0;
                }

                var resultTxt = string.Empty;
                if (bChanges)
                {
                    for (var position = startMirrorPosition; position <= lastMirrorPosition; position++)
                    {
                        // Positions without a factory value are listed with their current
                        // increment only.
                        if (defaultIncrements[position] == 0)
                        {
                            resultTxt += $"{position}: {increments[position]}";
                        }
                        else
                        {
                            // The fourth argument is true only for the last position.
                            dc.SaveIncrementsForPosition(0, position, defaultIncrements[position], (position == lastMirrorPosition), false);
                            resultTxt += $"{position}: {increments[position]} -> {defaultIncrements[position]}";
                        }
                        resultTxt += Environment.NewLine;
                    }
                }
                else
                {
                    msg = "Factory defaults not available.".Localize();
                }

                // On success the result lists each position as "n: old -> default"; otherwise it
                // carries the message text.
                return new ComposableActionResult(bChanges, "Reset mirror positions to factory defaults complete".Localize(), bChanges ? resultTxt: msg, true);
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                if (isInitialized == false)
                {
                    unitT.DeInit();
                }
            }
        }

        /// <summary>
        /// Writes the current mirror positions into the factory table. The user must enter the
        /// device serial from GetSerialNoA8A10 as the password, compared case-insensitively after
        /// trimming.
        /// </summary>
        [ComposableAction("SaveActualMirrorPositionsAsFactoryDefaults", "://L/SSave actual mirror positions as factory defaults", "", IsServiceModeOnly = true)]
        public ComposableActionResult SaveActualMirrorPositionsAsFactoryDefaults()
        {
            var actionTitle = "Save actual mirror positions as factory defaults".Localize();
            var msg = "Aborted by user or error. No changes were made.";

            var unitT = SpectralUnit;

            if (unitT == null)
            {
                return new ComposableActionResult(false, actionTitle, "Missing configured measurement unit".Localize(), true);
            }
            if (unitT.IsEnabled == false)
            {
                return new ComposableActionResult(false, actionTitle, "Configured measurement unit is not enabled".Localize(), true);
            }

            var dc = DeviceCtrlBase.CreateDeviceCtrl(unitT);

            if (dc.GetMotorNumb() < 1)
            {
                return new ComposableActionResult(false, "Missing configured multiplexer".Localize(), "Mirror is controlled by motor".Localize(), true);
            }

            var isInitialized = unitT.IsInitialized;
            try
            {
                if (isInitialized == false)
                {
                    unitT.Init();
                }
                else
                {
                    FindZeroIncrement(dc, 0);
                }

                var deviceSerial = dc.GetSerialNoA8A10(0);

                var input = new List<InputRequest>
                {
                    new InputRequest("Password".Localize(), "", "")
                };
                if (GetInputs("Save actual mirror positions as factory defaults".Localize(), input) == false)
                {
                    return new ComposableActionResult(false, msg.Localize(), string.Empty, true);
                }
                // Only a mismatch stops here; cancelling the dialog has already returned above.
                if (string.Compare(deviceSerial, input[0].Value.Trim(), true) != 0)
                {
                    return new ComposableActionResult(false, "Wrong password".Localize(), string.Empty, true);
                }

                uint startMirrorPosition = (uint) (this.IsA10c ? 0 : 1);
                uint lastMirrorPosition = (uint)MirrorPos.SampleT_MaxRefR;
                var increments = new int[lastMirrorPosition + 1];
                var defaultIncrements = new int[increments.Length];
                for (var position = startMirrorPosition; position <= lastMirrorPosition; position++)
                {
                    // Here increments receives the factory table and defaultIncrements the current
                    // table; the current values are the ones written below.
                    increments[position] = dc.GetIncrementsForPosition(0, position, true);
                    defaultIncrements[position] = dc.GetIncrementsForPosition(0, position, false);
                }

                // Writing happens only if some current position from 1 to 4 is non-zero.
                var bChanges = false;
                for (var position = 1; bChanges == false && position <= (int)lastMirrorPosition; position++)
                {
                    bChanges = defaultIncrements[position] != 0;
                }

                var resultTxt = string.Empty;
                if (bChanges)
                {
                    for (var position = startMirrorPosition; position <= lastMirrorPosition; position++)
                    {
                        // Each current value goes to the factory table (last argument true), with
                        // true as fourth argument only for the last position.
                        dc.SaveIncrementsForPosition(0, position, defaultIncrements[position], (position == lastMirrorPosition), true);
                        resultTxt += $"{position}: {increments[position]} -> {defaultIncrements[position]}";
                        resultTxt += Environment.NewLine;
                    }
                }
                else
                {
                    msg = "Actual mirror positions not available.".Localize();
                }

                return new ComposableActionResult(bChanges, "Save actual mirror positions to factory defaults complete".Localize(), bChanges ? resultTxt : msg, true);
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                if (isInitialized == false)
                {
                    unitT.DeInit();
                }
            }
        }

        /// <summary>
        /// Runs the device control's zero-increment search on the given mirror motor and passes its
        /// result back.
        /// </summary>
        public static bool FindZeroIncrement(IDeviceControl dc, uint indexMuxMirror)
        {
            return dc.FindZeroIncrement(indexMuxMirror);
        }

        /// <summary>
        /// Writes msg as a time-stamped text file and adds it to the caller's resultFiles list,
        /// which therefore grows. All listed files are zipped as
        /// SN&lt;serial&gt;(A8|A10|A10c)_&lt;name&gt;_&lt;yyyyMMdd-HHmmss&gt;.zip, saved in the
        /// device data folder for that serial, and the path is returned. If zipping yields null,
        /// nothing is saved, zippedResult is null and the return is empty.
        /// </summary>
        public static string SaveResult(string deviceSerial, string msg, string partOfName, DateTime date, List<string> resultFiles, bool isA8, bool isA10c, out NamedByteData zippedResult)
        {

            var msg1 = WriteResultAsTextFile(deviceSerial, msg, partOfName, date, isA8, isA10c);
            resultFiles.Add(msg1);
            var zipFileName = string.Format("SN{0}(A{1}{2})_{3}_{4:yyyyMMdd-HHmmss}.zip", deviceSerial, (isA8 ? "8" : "10"), (isA10c ? "c" : ""), partOfName, date);
            zippedResult = ZipUtility.GetZipFileAsNamedByteData(zipFileName, resultFiles);
            if (zippedResult != null)
            {
                var zeenResult = Path.Combine(FileSystemUtility.GetDeviceDataDir(deviceSerial), zipFileName);
                zippedResult.Save(zeenResult);
                return zeenResult;
            }
            return string.Empty;
        }

        /// <summary>
        /// Fills increments with the stored current values from position 0 (A10c) or 1 up to the
        /// array length minus one. A position whose read throws keeps whatever the array held, 0
        /// for a fresh array.
        /// </summary>
        public static void GetAllIncrements(IDeviceControl dc, uint indexMuxMirror, int[] increments, bool isA10c)
        {
            for (var position = (uint)(isA10c ? 0 : 1); position < increments.Length; position++)
            {
                try
                {
                    increments[position] = GetIncrementForPosition(dc, indexMuxMirror, position);
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Finds the strongest peak outside the region around peakIndexRef where the signal stays
        /// at or above limit. Points left and right of that region, with monotone border edges
        /// trimmed, are passed to EvaluatePeakPositionA10. The sample's index in the full section
        /// comes back through peakIndexSample, and the fitted position, truncated to int, is the
        /// return value. If no points remain, both are -1.
        /// </summary>
        public static int DetermineIncrementForSecondPeak(double[] sectX, double[] sectY, int peakIndexRef, out int peakIndexSample, double limit)
        {
            var start = peakIndexRef;
            var end = peakIndexRef;

            // Example: sectY 10, 50, 80, 50, 10 with peakIndexRef 2 and limit 40. start walks to 0
            // and end to 4, iStart stays 0 and iEnd 4, both collection loops are empty, and the
            // result is -1.
            while ((start > 0) && (sectY[start] >= limit))
            {
                start--;
            }
            while ((end < sectY.Length - 1) && (sectY[end] >= limit))
            {
                end++;
            }
            
            // iStart skips points at the left border while the signal falls, and iEnd skips points
            // at the right border while it rises toward the border, so a ramp at either end is not
            // chosen as the second peak.
            var iStart = 0;
            var iEnd = sectX.Length - 1;

            // Non upward
            while (iStart < iEnd && sectY[iStart] >= sectY[iStart + 1])
            {
                iStart++;
            }

            // Non downward
            while (iStart < iEnd && sectY[iEnd] >= sectY[iEnd - 1])
            {
                iEnd--;
            }

            // Sample 
            var listX = new List<double>();
            var listY = new List<double>();

            // left and lower than peak 
            for (var i = iStart; i < System.Math.Min(start, iEnd); i++)
            {
                listX.Add(sectX[i]);
                listY.Add(sectY[i]);
            }
            // right
            for (var i = end; i < iEnd; i++)
            {
                listX.Add(sectX[i]);
                listY.Add(sectY[i]);
            }

            // No points outside the main region means there is no second peak.
            if (listX.Count < 1)
            {
                peakIndexSample = -1;
                return -1;
            }
            var sctX = listX.ToArray();
            var sctY = listY.ToArray();

            var minPercent = 5;

            // return maximum raw
            A10DeviceBase.EvaluatePeakPositionA10(sctX, sctY, minPercent, out double peakX, out double peakY, out int peakIndex);
            // The sub-array index is mapped back to the full section through the first equal x
            // value.
            peakIndexSample = Array.IndexOf(sectX, sctX[peakIndex]);
            // The fitted position is truncated toward zero, not rounded, e.g. 1234.8 gives 1234.
            return (int)peakX;
        }

        /// <summary>
        /// Scans the range, then picks the pixel holding the largest single value over all spectra,
        /// and builds the increment section at that pixel.
        /// </summary>
        public static void ScanAndBuildSection(IDeviceControl dc, uint indexModule, uint indexMuxMirror, int startInc, int endInc, out int pixel4Max, out double[] sectX, out double[] sectY, out List<PosResult> resultList, int incStep = -1)
        {
            ScanIncrements(dc, indexModule, indexMuxMirror, startInc, endInc, out resultList, incStep);
            
            // Get signal
            var max = 0d;
            // pixel4Max stays -1 if no spectrum has a value above 0. On ties the earliest spectrum
            // wins, and Array.IndexOf gives the first matching pixel.
            pixel4Max = -1;
            for (int i = 0; i < resultList.Count; i++)
            {
                var data = resultList[i].Values;
                var dataMax = data.Max();
                if (dataMax > max)
                {
                    max = dataMax;
                    pixel4Max = Array.IndexOf(data, dataMax);
                }
            }

            // Increment section by channel
            BuildSection(resultList, pixel4Max, out sectX, out sectY);
        }

        /// <summary>
        /// Reads the current stored increment of a position, not the factory value.
        /// </summary>
        private static int GetIncrementForPosition(IDeviceControl dc, uint indexMuxMirror, uint position)
        {
            return dc.GetIncrementsForPosition(indexMuxMirror, position, false);
        }

        /// <summary>
        /// Moves to a named position and then reads back where the motor actually is.
        /// </summary>
        private static int DriveToPositionAndGetIncrements(IDeviceControl dc, uint indexMuxMirror, uint position)
        {
            dc.DriveToPosition(indexMuxMirror, position);
            return dc.GetCurrentIncrement(indexMuxMirror);
        }

        /// <summary>
        /// Drives to every increment from startInc to endInc inclusive in steps of incStep and
        /// measures the module at each, keeping the first returned spectrum. A start of -1 means 0
        /// and an end of -1 means the motor maximum. A step of 0 or less becomes maximum/180, at
        /// least 1, e.g. 9000 gives 50, so a full scan has 181 points.
        /// </summary>
        private static void ScanIncrements(IDeviceControl dc, uint indexModule, uint indexMuxMirror, int startInc, int endInc, out List<PosResult> resultList, int incStep)
        {
            var start = 0;
            var maxInc = dc.GetMaxIncrement(indexMuxMirror);
            if (incStep <= 0)
            {
                incStep = System.Math.Max(maxInc / 180, 1);
            }

            if (startInc == -1)
            {
                startInc = start;
            }

            if (endInc == -1)
            {
                endInc = maxInc;
            }

            // A start above the end runs backwards with a negated step and clamps the start to the
            // maximum; a forward scan clamps the end instead.
            var bForward = startInc < endInc;
            if (bForward == false)
            {
                incStep = -incStep;
                if (startInc > maxInc)
                {
                    startInc = maxInc;
                }
            }
            else if (endInc > maxInc)
            {
                endInc = maxInc;
            }

            resultList = new List<PosResult>();
            for (var inc = startInc; (bForward) ? inc <= endInc : inc >= endInc; inc += incStep)
            {
                var sw3 = new Stopwatch();
                sw3.Start();
                dc.DriveToIncrement(indexMuxMirror, inc);
                var currVis = CentaurusDeviceBaseEthernet.MeasureModule(dc, indexModule);
                // The increment stored is the commanded one, not a read-back position.
                resultList.Add(new PosResult { Increment = inc, Values = currVis[0] });
            }
        }

        /// <summary>
        /// sectX holds the increments sorted ascending, so a backward scan still gives an ascending
        /// section. Each y is the value at pixel4Max of the first result with that increment.
        /// </summary>
        public static void BuildSection(List<PosResult> resultList, int pixel4Max, out double[] sectX, out double[] sectY)
        {
            var listIncrement = resultList.Select(rrr => rrr.Increment).ToList();
            listIncrement.Sort();

            sectX = new double[listIncrement.Count];
            sectY = new double[listIncrement.Count];
            for (int i = 0; i < resultList.Count; i++)
            {
                sectX[i] = listIncrement[i];
                sectY[i] = resultList.Where(rrr => rrr.Increment == listIncrement[i]).Select(rrr => rrr.Values[pixel4Max]).FirstOrDefault();
            }
        }


        /// <summary>
        /// Same as BuildSection, but each y is the arithmetic mean of all pixels of the spectrum,
        /// computed with MathNet.
        /// </summary>
        public static void BuildMeanSection(List<PosResult> resultList, out double[] sectX, out double[] sectY)
        {
            var listIncrement = resultList.Select(rrr => rrr.Increment).ToList();
            listIncrement.Sort();

            sectX = new double[listIncrement.Count];
            sectY = new double[listIncrement.Count];
            for (int i = 0; i < resultList.Count; i++)
            {
                sectX[i] = listIncrement[i];
                sectY[i] = resultList.Where(rrr => rrr.Increment == listIncrement[i]).Select(rrr => MathNet.Numerics.Statistics.Statistics.Mean(rrr.Values)).FirstOrDefault();
            }
        }

        /// <summary>
        /// Smooth derivation from left to right returns zero when signal is increasing.
        /// Level of plateaux must be at least x percent as big as maximum.
        /// </summary>
        /// <param name="sectX">array of dimension section</param>
        /// <param name="sectY">array of values of section</param>
        /// <param name="tolPlateauInPercent">percentage describing size of plateau</param>
        /// <param name="peakX">peak by polynomial</param>
        /// <param name="peakY">value of peak by polynomial</param>
        /// <param name="peakIndex">index of smoothed peak</param>
        /// <param name="maxIndex">highest index used for peak detection</param>
        /// <returns>true, when peak could be determined</returns>
        public static bool EvaluatePeakPositionA10(double[] sectX, double[] sectY, int tolPlateauInPercent, out double peakX, out double peakY, out int peakIndex, int maxIndex = -1)
        {
            // A maxIndex of 0 or less, or one past the end, means the last index; the search never
            // looks beyond maxIndex.
            if ((maxIndex <= 0) || (maxIndex >= sectY.Length))
            {
                maxIndex = sectY.Length - 1;
            }

            // Smooth derivation from left to right returns zero when signal is increasing
            var smoothDeviationV2_75_700 = SmoothDerivate.Calculate(sectY, DerivationMode.Smooth, 7);

            // iStart skips leading points where the smoothed derivative does not rise, so a
            // falling edge at the left border is not taken as the peak.
            int iStart = 0;
            while ((iStart < maxIndex) && (smoothDeviationV2_75_700[iStart] >= smoothDeviationV2_75_700[iStart + 1]))
            {
                iStart++;
            }

            // The raw maximum from iStart on (first index on ties) sets peakIndex, and the largest
            // smoothed derivative is kept to set the edge threshold below.
            double heightMaximumPeak = sectY[iStart];
            peakIndex = iStart;
            double heightMaximumDerivation = smoothDeviationV2_75_700[iStart];

            // Find maximum and index of maximum of peak
            for (var i = iStart + 1; i <= maxIndex; i++)
            {
                if (sectY[i] > heightMaximumPeak)
                {
                    heightMaximumPeak = sectY[i];
                    peakIndex = i;
                }

                if (smoothDeviationV2_75_700[i] > heightMaximumDerivation)
                {
                    heightMaximumDerivation = smoothDeviationV2_75_700[i];
                }
            }
            // Fallback result: the increment at the raw maximum rounded up, with its raw value. If
            // that maximum sits at index 0 or at maxIndex, the method returns false with this
            // fallback.
            peakX = (int)System.Math.Ceiling(sectX[peakIndex]);
            peakY = sectY[peakIndex];

            // Maximum determination by polynomial only if max is in range
            // Exaxt maximum is found by parabel interpolation from values around X.
            if ((peakIndex == 0) || (peakIndex == maxIndex))
            {
                return false;
            }

            // Edges are widened outward from the peak while neighbours stay above (100 - tol)
            // percent of the peak, e.g. 38000 for a 40000 peak at 5 percent. They then widen
            // further while the smoothed derivative does not grow outward and stays above half its
            // maximum.
            const double minFactor2 = 2;
            var minDeviation0 = heightMaximumDerivation / minFactor2;
            var minSignal = heightMaximumPeak * (100 - tolPlateauInPercent) / 100;

            var pxLeft = peakIndex;
            while ((pxLeft > iStart) && (sectY[pxLeft - 1] > minSignal))
            {
                pxLeft--;
            }
            while ((pxLeft > iStart) && (smoothDeviationV2_75_700[pxLeft - 1] <= smoothDeviationV2_75_700[pxLeft] &&
                                          smoothDeviationV2_75_700[pxLeft - 1] > minDeviation0))
            {
                pxLeft--;
            }
            
            var pxRight = peakIndex;
            while ((pxRight < maxIndex) && (sectY[pxRight + 1] > minSignal))
            {
                pxRight++;
            }

            while ((pxRight < maxIndex) && (smoothDeviationV2_75_700[pxRight + 1] <= smoothDeviationV2_75_700[pxRight] &&
                             smoothDeviationV2_75_700[pxRight + 1] > minDeviation0))
            {
                pxRight++;
            }

            bool bRepeat;
            do
            {
                bRepeat = false;
                var iRange = pxRight - pxLeft + 1;
                // With a window of fewer than three points, or one touching the peak, the vertex
                // is taken from the parabola through the peak and its two neighbours. For example,
                // y 8, 10, 6 at x 0, 1, 2 gives denominator 4 * (20 - 8 - 6) = 24 and factor (6 -
                // 8) / 24. peakX is then 1 + 2 * factor = 0.833 and peakY is 10 + (-2 * factor) /
                // 2 = 10.083.
                if ((pxLeft == peakIndex) || (pxRight == peakIndex) || (iRange < 3))
                {
                    peakX = sectX[peakIndex];
                    peakY = sectY[peakIndex];

                    var peakIndex1 = peakIndex - 1;
                    var smoothDeviationV2_75_7001 = 2 * sectY[peakIndex1 + 1];
                    smoothDeviationV2_75_7001 -= sectY[peakIndex1];
                    smoothDeviationV2_75_7001 -= sectY[peakIndex1 + 2];

                    // A zero curvature term (three points on a line) keeps the raw maximum as the
                    // result.
                    if (smoothDeviationV2_75_7001 != 0d)
                    {
                        smoothDeviationV2_75_7001 *= 4;
                        var peakY1 = sectY[peakIndex1 + 2];
                        peakY1 -= sectY[peakIndex1];
                        peakY1 /= smoothDeviationV2_75_7001;

                        smoothDeviationV2_75_7001 = sectX[peakIndex1 + 2];
                        smoothDeviationV2_75_7001 -= sectX[peakIndex1];
                        smoothDeviationV2_75_7001 *= peakY1;
                        smoothDeviationV2_75_7001 += sectX[peakIndex1 + 1];
                        peakX = smoothDeviationV2_75_7001;

                        smoothDeviationV2_75_7001 = sectY[peakIndex1 + 2];
                        smoothDeviationV2_75_7001 -= sectY[peakIndex1];
                        smoothDeviationV2_75_7001 *= peakY1;
                        smoothDeviationV2_75_7001 /= 2;
                        smoothDeviationV2_75_7001 += sectY[peakIndex1 + 1];

                        peakY = smoothDeviationV2_75_7001;
                    }
                }
                else
                {
                    // Otherwise a least-squares quadratic over pxLeft to pxRight is fitted; with
                    // coefficients c0, c1 and c2 from MathNet, the vertex is -c1 / (2 * c2).
                    var sectX1 = new double[iRange];
                    var sectY1 = new double[iRange];
                    Array.Copy(sectX, pxLeft, sectX1, 0, iRange);
                    Array.Copy(sectY, pxLeft, sectY1, 0, iRange);
                    var polynoms = MathNet.Numerics.Fit.Polynomial(sectX1, sectY1, 2);
                    peakX = -1d * polynoms[1] / (2d * polynoms[2]);
                    peakY = polynoms[0] + (polynoms[1] * peakX) + (polynoms[2] * System.Math.Pow(peakX, 2.0));
                    // An upward-opening fit (c2 > 0) or a vertex outside the window triggers
                    // another pass. The window is narrowed to the peak and its two neighbours, or,
                    // if it already had three points, to the peak alone, which forces the
                    // three-point branch on the next pass.
                    bRepeat = (polynoms[2] > 0);
                    if (bRepeat == false)
                    {
                        bRepeat = (peakX < sectX1[0]) || (peakX > sectX1[iRange - 1]);
                    }

                    if (bRepeat == true)
                    {
                        if (iRange > 3)
                        {
                            pxLeft = peakIndex - 1;
                            pxRight = peakIndex + 1;
                        }
                        else
                        {
                            pxLeft = pxRight = peakIndex;
                        }
                    }
                }
            } while (bRepeat == true);
            // True means the raw maximum lay inside the range, even when the three-point branch
            // kept the raw value.
            return true;
        }

        /// <summary>
        /// Adjusts the currents of the four LEDs of the combined lamp so each adds a set share of
        /// signal on top of the halogen at position 2. Passes repeat until no current changes by
        /// more than maxCurrentDiff mA between passes, or maxTries is reached. Spectra of the
        /// halogen alone, all LEDs at old currents, each LED alone and all LEDs at new currents are
        /// saved. The new currents are written to the lamp's device properties unless the user
        /// declines.
        /// </summary>
        [ComposableAction("LedAdjustment", "://L/SAdjust LEDs", "://L/SCorrect transmission positions are presumed !")]
        public virtual ComposableActionResult LedAdjustment(ServiceModeActionParameter parameter)
        {
            var actionTitle = "Adjust LEDs".Localize();

            var unitT = SpectralUnit;

            if (unitT == null)
            {
                return new ComposableActionResult(false, actionTitle, "Missing configured measurement unit".Localize(), true);
            }
            if (unitT.IsEnabled == false)
            {
                return new ComposableActionResult(false, actionTitle, "Configured measurement unit is not enabled".Localize(), true);
            }

            var dc = DeviceCtrlBase.CreateDeviceCtrl(unitT);
            var dcb = dc as DeviceCtrlBase;

            if (dc.GetModuleNumb() < 1)
            {
                return new ComposableActionResult(false, "Missing configured module".Localize(), "VIS module is required.".Localize(), true);
            }
            if (dc.GetMotorNumb() < 1)
            {
                return new ComposableActionResult(false, "Missing configured multiplexer".Localize(), "Mirror is controlled by motor".Localize(), true);
            }

            var resultFiles = new List<string>();

            var isInitialized = unitT.IsInitialized;
            try
            {
                var date = CalrefenDateTime.Now;
                var failureMessage = "Aborted by user or error. No changes were made.".Localize();

                if (isInitialized == false)
                {
                    unitT.Init();
                }

                // The same part-number check as in the mirror adjustments; any other device stops
                // the action before any lamp is switched.
                var deviceSerial = dc.GetSapNoA8A10(0);

                if (string.Compare(deviceSerial, this.IsA10c ? "2312-490" : "2183-938") != 0)
                {
                    var msgError = string.Format("RequiredAvailable{0}{1}".Localize(), this.IsA10c ? "A10c (2312-490)" : "A10 (2183-938)", deviceSerial);
                    return new ComposableActionResult(false, "Not supported OFR".Localize(), msgError, true);
                }

                // min and max are in the same units as LedInfo.Wave. max becomes the wavelength of
                // a virtual sixth LED, and min sets the lower virtual neighbour and is passed to
                // MeasureLed as the start wavelength.
                var min = (ushort) 340;
                var max = (ushort) 750;
                var minPercent = 5d;
                var lockingTimeS = 30;
                var maxCurrentDiff = 2;
                var maxTries = 10;

                // With parameter.Value true the user can change the defaults. Each value is
                // range-checked: 1 to 100 percent, 1 to 300 s, 0 to 100 mA, 2 to 100 tries.
                if (parameter.Value)
                {
                    var input = new List<InputRequest>
                    {
                      new InputRequest("Lower limit for LED energy in %".Localize(), minPercent.ToString(), ""),
                      new InputRequest("Stability interval in seconds between 2 successive adjustments".Localize(), lockingTimeS.ToString(), ""),
                      new InputRequest("Allowed maximum current difference between 2 successive adjustments in mA".Localize(), maxCurrentDiff.ToString(), ""),
                      new InputRequest("Maximum number of adjustment tries".Localize(), maxTries.ToString(), ""),
                    };
                    if (GetInputs("LED adjustment parameters".Localize(), input) == false)
                    {
                        return new ComposableActionResult(false, failureMessage.Localize(), string.Empty, true);
                    }
                    var index = 0;
                    if (double.TryParse(input[index].Value, out minPercent) == false ||
                        (minPercent < 1) || (minPercent > 100))
                    {
                        return new ComposableActionResult(false, "Invalid lower limit for required energy".Localize(), "(" + input[index].Value + " %)", true);
                    }
                    index = 1;
                    if (int.TryParse(input[index].Value, out lockingTimeS) == false ||
                        (lockingTimeS < 1) || (lockingTimeS > 5 * 60))
                    {
                        return new ComposableActionResult(false, "Invalid stability time between 2 successive adjustments".Localize(), "(" + input[index].Value + " s)", true);
                    }
                    index = 2;
                    if (int.TryParse(input[index].Value, out maxCurrentDiff) == false ||
                        (maxCurrentDiff < 0) ||
                        maxCurrentDiff > 100)
                    {
                        return new ComposableActionResult(false, "Invalid maximum increment difference".Localize(), "(" + input[index].Value + ")", true);
                    }
                    index = 3;
                    if (int.TryParse(input[index].Value, out maxTries) == false ||
                        (maxTries < 2) ||
                        maxTries > 100)
                    {
                        return new ComposableActionResult(false, "Invalid maximum number of adjustment tries".Localize(), "(" + input[index].Value + ")", true);
                    }
                }
                
                // The lower limit becomes a fraction, and the upper limit is 2 points above it,
                // e.g. 5 percent gives 0.05 to 0.07.
                minPercent /= 100;
                var maxPercent = minPercent + 0.02;
                var moduleIndex = GetVisModule(dc);
                var lampIndex = 0u;
                var module = dcb.GetModule(moduleIndex);
                var moduleSerial = module.ModuleSerial;
                var spectrometerSerial = dc.GetSerialNoA8A10(0);
                var lamp = dcb.GetContinousLamp(lampIndex) as CenSpectrometerContinuousLampA10;
                var waves = module.WavelengthArray;
                var delayAfterLampSwitchingMs = 1000;

                dc.SwitchLampOnOff(lampIndex, true);
                // ledInfos has six slots. 0 and 5 are virtual neighbours at the low and high ends,
                // and 1 to 4 are the real LEDs read from device properties, with default currents
                // clamped into CurrentMin to CurrentMax. After sorting by wavelength, the real
                // LEDs sit in slots 1 to 4 in ascending order as long as their wavelengths lie
                // between the virtual ones.
                var ledInfos = new CenSpectrometerContinuousLampA10.LedInfo[6];
                ledInfos[0] = new CenSpectrometerContinuousLampA10.LedInfo { Wave = 0 };

                ledInfos[5] = new CenSpectrometerContinuousLampA10.LedInfo { Wave = max };
                for (uint i = 1; i <= 4; i++)
                {
                    ledInfos[i] = lamp.GetLedInfoFromDeviceProperties(i, i == 1);
                    ledInfos[i].CurrentDefault = System.Math.Min(ledInfos[i].CurrentMax, System.Math.Max(ledInfos[i].CurrentMin, ledInfos[i].CurrentDefault));
                }
                Array.Sort(ledInfos, (a, b) => a.Wave.CompareTo(b.Wave));
                // The low neighbour is placed as far below min as the lowest LED is above it, e.g.
                // min 340 and lowest LED 400 give 280. An LED at or below min lends its own
                // wavelength instead.
                if (ledInfos[1].Wave <= min)
                {
                    ledInfos[0].Wave = ledInfos[1].Wave;
                }
                else
                {
                    ledInfos[0].Wave = (ushort)(min - (ledInfos[1].Wave - min));
                }

                // currents keeps the starting current of each sorted slot, and currents2 receives
                // the adjusted currents from MeasureLed; index 0 is unused in both.
                var currents =  new ushort[5];
                var currents2 = new ushort[5];
                // The starting current is read per slot before that LED is switched off. The
                // following pause is 6 s (1000 + 5000 ms).
                for (uint i = 1; i <= 4; i++)
                {
                    var device = ledInfos[i].DeviceId;
                    currents[i] = lamp.GetLedCurrent(device);
                    lamp.SwitchLed(device, false);
                }

                // Wait until lamp is off
                Thread.Sleep(delayAfterLampSwitchingMs + 5000);

                // Take raw for adjustment of measuring beam level
                dc.DriveToPosition(0, 2);
                // reflection verification thresholds in percentage
                var dTargetMin = unitT.ReferenceVerification.WarningMinSignalLevelPercent / 100d;
                // The AutoInteg window comes from the unit's reference-verification warning levels
                // in percent. The time cap is the critical integration time when verification is
                // on, else 100 ms. The mirror is at position 2, MaxRefR_MaxInternT.
                var dTargetMax = unitT.ReferenceVerification.WarningMaxSignalLevelPercent / 100d;
                var integTimeMaxMs = unitT.ReferenceVerification.VerifyIntegrationTime ? unitT.ReferenceVerification.CriticalIntegrationTime : 100d;
                double integTimeMs = 14;

                if (CentaurusDeviceBaseEthernet.AutoInteg(dcb, moduleIndex, integTimeMaxMs, dTargetMin, dTargetMax,
                      ref integTimeMs, out double sMax) != 1)
                {
                    var sMaxAdc = dTargetMax * (module.AdcMax - module.AdcMin) + module.AdcMin;
                    var sMinAdc = dTargetMin * (module.AdcMax - module.AdcMin) + module.AdcMin;
                    var integErrMsg = string.Format("Maximum level of raw signal ({3:F1}) was outside of range {0:F1} - {1:F1} for integration times <= {2:F1} ms.".Localize(), sMinAdc, sMaxAdc, integTimeMaxMs, sMax);
                    return new ComposableActionResult(false, integErrMsg, "", true);
                }
                uint average = 5;
                dc.SetIntegrationTimeMs(moduleIndex, integTimeMs);
                dc.SetAverage(moduleIndex, average);

                // first measurement with actual currents
                var data = CentaurusDeviceBaseEthernet.MeasureModule(dc, moduleIndex);
                // Reference spectrum of the halogen alone, since all LEDs were switched off above.
                var resultFile = WriteAspectFileToTempPath(waves, data[0], average, integTimeMs, spectrometerSerial, moduleSerial, "Halogen", "Halogen", "", date, this.IsA8, this.IsA10c, null);
                resultFiles.Add(resultFile);

                // switch on all LEDs
                for (uint i = 1; i <= 4; i++)
                {
                    lamp.SwitchLed(i, true);
                }

                // Wait until lamp is on
                Thread.Sleep(delayAfterLampSwitchingMs);

                var data1 = CentaurusDeviceBaseEthernet.MeasureModule(dc, moduleIndex);
                var resultFile1 = WriteAspectFileToTempPath(waves, data1[0], average, integTimeMs, spectrometerSerial, moduleSerial, "All lamps old", $"Halogen + LED{ledInfos[1].DeviceId}/{ledInfos[2].DeviceId}/{ledInfos[3].DeviceId}/{ledInfos[4].DeviceId} ({currents[1]}/{currents[2]}/{currents[3]}/{currents[4]} mA)", "", date, this.IsA8, this.IsA10c, null);
                resultFiles.Add(resultFile1);

                // switch off all LEDs for adjusting
                for (uint i = 1; i <= 4; i++)
                {
                    lamp.SwitchLed(ledInfos[i].DeviceId, false);
                }

                // Wait until lamps are off
                Thread.Sleep(delayAfterLampSwitchingMs);

                // The cap on the total signal is one point above the verification maximum, e.g.
                // 0.85 becomes 0.86.
                var maxFullrangePercent = dTargetMax + 0.01;
                var successAll = true;
                var oldCurrent = new ushort[5];
                var calibrationSuccess = true;
                // calibrationSuccess means "another pass is needed". The first pass only records
                // currents, and later passes stop once every LED is within maxCurrentDiff of its
                // previous value. Every pass restarts each LED from its original current, and a
                // pass that continues is followed by a wait of lockingTimeS seconds.
                for (var n = 0; n < maxTries && calibrationSuccess; n++)
                {

                    var lamps = "Halogen";
                    var currents1 = "";

                    // LED 4 is the max wavelength. LED1 is the lowest
                    // Determine working conditions for LED4 first
                    var led = 4;
                    // LED 4 is adjusted first to 70 to 80 percent with the maximum checked as an
                    // extremum. MeasureLed leaves each LED on, so LEDs 1, 2 and 3 are adjusted on
                    // top of the halogen and the LEDs already done. LED 1 targets exactly
                    // minPercent, and LEDs 2 and 3 target minPercent to maxPercent.
                    MeasureLed(dcb, moduleIndex, lamp, false, led, ledInfos,
                        true, 0.7, 0.8, maxFullrangePercent,
                        resultFiles, delayAfterLampSwitchingMs, successAll,
                        ref lamps, ref currents1,
                        waves, average, integTimeMs, spectrometerSerial, moduleSerial,
                        date, currents[led], currents2, min, this.IsA8, this.IsA10c);
                    led = 1;
                    MeasureLed(dcb, moduleIndex, lamp, false, led, ledInfos,
                        false, minPercent, minPercent, maxFullrangePercent,
                        resultFiles, delayAfterLampSwitchingMs, successAll,
                        ref lamps, ref currents1,
                        waves, average, integTimeMs, spectrometerSerial, moduleSerial,
                        date, currents[led], currents2, min, this.IsA8, this.IsA10c);
                    led = 2;
                    MeasureLed(dcb, moduleIndex, lamp, false, led, ledInfos,
                        false, minPercent, maxPercent, maxFullrangePercent,
                        resultFiles, delayAfterLampSwitchingMs, successAll,
                        ref lamps, ref currents1,
                        waves, average, integTimeMs, spectrometerSerial, moduleSerial,
                        date, currents[led], currents2, min, this.IsA8, this.IsA10c);
                    led = 3;
                    MeasureLed(dcb, moduleIndex, lamp, false, led, ledInfos,
                        false, minPercent, maxPercent, maxFullrangePercent,
                        resultFiles, delayAfterLampSwitchingMs, successAll,
                        ref lamps, ref currents1,
                        waves, average, integTimeMs, spectrometerSerial, moduleSerial,
                        date, currents[led], currents2, min, this.IsA8, this.IsA10c);

                    if (n == 0)
                    {
                        for (var i = 1; i <= 4; i++)
                        {
                            oldCurrent[i] = currents2[i];
                        }
                    }
                    else
                    {
                        // Any LED whose current moved more than maxCurrentDiff since the last pass
                        // forces another pass; oldCurrent is updated for all four either way.
                        calibrationSuccess = false;
                        for (var i = 1; i <= 4; i++)
                        {
                            if (System.Math.Abs(oldCurrent[i] - currents2[i]) > maxCurrentDiff)
                            {
                                calibrationSuccess = true;
                            }
                            oldCurrent[i] = currents2[i];
                        }
                    }

                    if (calibrationSuccess)
                    {
                        Thread.Sleep(lockingTimeS * 1000);
                    }
                }

                // The title of this final spectrum lists oldCurrent, which holds the currents from
                // the last pass.
                var data2 = CentaurusDeviceBaseEthernet.MeasureModule(dc, moduleIndex);
                var resultFile2 = WriteAspectFileToTempPath(waves, data2[0], average, integTimeMs, spectrometerSerial, moduleSerial, "All lamps new", $"Halogen + LED{ledInfos[1].DeviceId}/{ledInfos[2].DeviceId}/{ledInfos[3].DeviceId}/{ledInfos[4].DeviceId} ({oldCurrent[1]}/{oldCurrent[2]}/{oldCurrent[3]}/{oldCurrent[4]} mA)", "", date, this.IsA8, this.IsA10c, null);
                resultFiles.Add(resultFile2);

                // The halogen and all LEDs are switched off so each LED can be measured alone in
                // the loop below.
                dc.SwitchLampOnOff(lampIndex, false);
                for (uint led = 1; led <= 4; led++)
                {
                    lamp.SwitchLed(ledInfos[led].DeviceId, false);
                }

                var errMsg = string.Empty;
                for (uint led = 1; led <= 4; led++)
                {
                    //Check and adjust maximum
                    lamp.SwitchLed(ledInfos[led].DeviceId, true);
                    Thread.Sleep(delayAfterLampSwitchingMs);

                    var data5 = CentaurusDeviceBaseEthernet.MeasureModule(dc, moduleIndex);
                    var resultFile5 = WriteAspectFileToTempPath(waves, data5[0], average, integTimeMs, spectrometerSerial, moduleSerial,
                            $"LED{ledInfos[led].DeviceId}", $"LED{ledInfos[led].DeviceId} ({ledInfos[led].Wave} nm, {oldCurrent[led]} mA)", "", date, this.IsA8, this.IsA10c, null);
                    resultFiles.Add(resultFile5);
                    // The idx output of GetMaximum indexes waves to give the wavelength of the
                    // brightest point. Only LEDs below 500 are checked, and a difference of more
                    // than 10 from the stored wavelength is reported but does not stop the action.
                    SpectrometerDeviceBase.GetMaximum(data5, 0, (data5?.Length ?? 0) - 1, 0, (data5 != null ? data5[0].Length : 0) - 1, out int pixel, out int idx);
                    var wave1 = ledInfos[led].Wave;
                    var wave2 = (ushort)System.Math.Round(waves[idx]);
                    if ((wave1 < 500) && (System.Math.Abs(wave1 - wave2) > 10))
                    {
                        errMsg += string.Format("Please check wavelength assignment for LED{0} (Target: {1}, Actual: {2})".Localize(), ledInfos[led].DeviceId, wave1, wave2);
                        errMsg += Environment.NewLine;
                    }
                    lamp.SwitchLed(ledInfos[led].DeviceId, false);
                }

                // The halogen and all LEDs are switched back on before the report is built.
                dc.SwitchLampOnOff(lampIndex, true);
                for (var led = 1; led <= 4; led++)
                {
                    lamp.SwitchLed(ledInfos[led].DeviceId, true);
                }
                var resultTxt = string.Format("Integration time (ms): {0}".Localize(), integTimeMs);
                resultTxt += Environment.NewLine;
                resultTxt += "SN A" + (this.IsA8 ? "8" : "10") + (this.IsA10c ? "c" : "") + ": " + spectrometerSerial;
                resultTxt += Environment.NewLine;
                resultTxt += "SN spectrometer: " + unitT.DeviceSerial;
                resultTxt += Environment.NewLine;
                resultTxt += Environment.NewLine;
                for (var led = 1; led <= 4; led++)
                {
                    resultTxt += $"LED{ledInfos[led].DeviceId} ({ledInfos[led].Wave} nm): {currents[led]} -> {oldCurrent[led]} mA";
                    resultTxt += Environment.NewLine;
                }
                resultTxt += errMsg;
                resultTxt += Environment.NewLine;
                // Without a prompt (parameter.Value false) the currents are saved directly; with a
                // prompt the user decides. The action's success equals whether they were saved.
                var doSave = parameter.Value == false || MsgBox("Save new currents on hardware ?".Localize(), resultTxt, MessageDialogStyle.Affirmative,
                    MessageDialogDefaultButton.First, "Button_Yes".Localize(), "Button_No".Localize()) == MessageDialogResult.Affirmative;

                if (doSave)
                {
                    var pars = new List<KeyValuePair<uint, ushort>>();
                    for (uint led = 1; led <= 4; led++)
                    {
                        pars.Add(new KeyValuePair<uint, ushort>(ledInfos[led].DeviceId, oldCurrent[led]));
                    }
                    // Currents are written per LED device id, not per sorted slot.
                    lamp.SaveLedCurrentAsDeviceProperty(pars);
                    resultTxt += "Changes are saved on hardware.".Localize();
                }
                else
                {
                    resultTxt += failureMessage;
                }

                var msg1 = SaveResult(spectrometerSerial, resultTxt, "AdjustedLEDs", date, resultFiles, this.IsA8, this.IsA10c, out NamedByteData zippedResult);
                resultTxt += Environment.NewLine;
                resultTxt += string.Format("Results are saved under '{0}'".Localize(), msg1);

                return new ComposableActionResult(doSave, "Adjusted LEDs".Localize(), resultTxt, true, zippedResult);
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                if (isInitialized == false)
                {
                    unitT.DeInit();
                }
            }
        }


        /// <summary>
        /// Single-LED form; the slot number is wrapped in an array for the general overload.
        /// </summary>
        protected static void MeasureLed(DeviceCtrlBase dcb, uint indexModule, CenSpectrometerContinuousLampA10 lamp, bool saveAsDat, int led,
            CenSpectrometerContinuousLampA10.LedInfo[] ledInfos, bool checkMaxAsExtremum,
            double minPercent, double maxPercent, double maxFullrangePercent, 
            List<string> resultFiles, int waitInMsAfterLampSwitch, bool updateLampsAndCurrents, ref string lamps, ref string currents, 
            double[] waves, uint average, double integTimeMs, string deviceSerial, string moduleSerial, DateTime date, 
            ushort startCurrent, ushort[] newCurrents, ushort startWave, bool isA8, bool isA10c)
        {
            A10DeviceBase.MeasureLed(dcb, indexModule, lamp, saveAsDat, new int[] { led }, ledInfos, checkMaxAsExtremum,
            minPercent, maxPercent, maxFullrangePercent,
            resultFiles, waitInMsAfterLampSwitch, updateLampsAndCurrents, ref lamps, ref currents,
            waves, average, integTimeMs, deviceSerial, moduleSerial, date, startCurrent, newCurrents, startWave, isA8, isA10c);
        }

        /// <summary>
        /// Switches on every LED slot in leds and adjusts them together with one current. The
        /// allowed range is the tightest common CurrentMin to CurrentMax. The wavelength band runs
        /// from the midpoints toward the neighbouring slots, e.g. neighbours 400 and 600 around an
        /// LED at 500 give 450 to 550. Slots i - 1 and i + 1 must exist, which the virtual end
        /// slots in ledInfos provide.
        /// </summary>
        protected static void MeasureLed(DeviceCtrlBase dcb, uint indexModule, CenSpectrometerContinuousLampA10 lamp, bool saveAsDat, int[] leds,
            CenSpectrometerContinuousLampA10.LedInfo[] ledInfos, bool checkMaxAsExtremum,
            double minPercent, double maxPercent, double maxFullrangePercent,
            List<string> resultFiles, int waitInMsAfterLampSwitch, bool updateLampsAndCurrents, ref string lamps, ref string currents,
            double[] waves, uint average, double integTimeMs, string deviceSerial, string moduleSerial, DateTime date,
            ushort startCurrent, ushort[] newCurrents, ushort startWave, bool isA8, bool isA10c)
        {
            if ((ledInfos.Length == 0) || (leds.Length == 0))
            {
                return;
            }

            var interest = new List<uint>();

            ushort min = 0;
            ushort max = ushort.MaxValue;
            double minWave = double.MaxValue;
            double maxWave = double.MinValue;

            foreach (var i in leds)
            {
                var led = ledInfos[i];
                var LedOfInterest = led.DeviceId;
                if (led.CurrentMax < max)
                {
                    max = led.CurrentMax;
                }
                if (led.CurrentMin > min)
                {
                    min = led.CurrentMin;
                }

                // The midpoints use integer division, e.g. 405 and 470 give 437.
                var smallestWave = (ledInfos[i - 1].Wave + ledInfos[i].Wave) / 2;
                var highestWave = (ledInfos[i].Wave + ledInfos[i + 1].Wave) / 2;
                if (smallestWave < minWave)
                {
                    minWave = smallestWave;
                }
                if (highestWave > maxWave)
                {
                    maxWave = highestWave;
                }
                interest.Add(LedOfInterest);
                lamp.SwitchLed(LedOfInterest, true);
            }
            // One wait after all LEDs of the group are on, before measuring.
            Thread.Sleep(waitInMsAfterLampSwitch);

            // A band wholly at or below startWave cannot be measured, so those LEDs simply get
            // their minimum current.
            if (maxWave <= startWave)
            {
                foreach (var i in leds)
                {
                    newCurrents[i] = ledInfos[i].CurrentMin;
                    continue;
                }
            }
            else
            {
                // The band's lower edge is raised to startWave and converted to the pixel range
                // that AutoCurrent evaluates.
                minWave = System.Math.Max(minWave, startWave);
                CentaurusDeviceBaseEthernet.GetMinimumCoveringRange(waves, minWave, maxWave, out int sampleIndex, out int refIndex);

                var current = startCurrent;
                // AutoCurrent starts from startCurrent and works within min to max and minPercent
                // to maxPercent of the range. The current it leaves in current is stored for every
                // LED of the group.
                var success = CentaurusDeviceBaseEthernet.AutoCurrent(dcb, indexModule,
                        lamp, interest,
                        sampleIndex, refIndex,
                        checkMaxAsExtremum,
                        min, max,
                        minPercent, maxPercent,
                        300, ref current, out double maxDeviation, maxFullrangePercent, true);
                foreach (var i in leds)
                {
                    newCurrents[i] = current;
                }
            }

            // second measurement with adjusted current
            var data2 = CentaurusDeviceBaseEthernet.MeasureModule(dcb, indexModule);

            // When requested, "+LED<id>" is appended per LED to lamps and its current to currents
            // with "/" separators, e.g. "Halogen+LED4+LED1" and "120/35".
            if (updateLampsAndCurrents)
            {
  
                foreach (var i in leds)
                {
                    var dev = ledInfos[i].DeviceId;
                    lamps += $"+LED{dev}";
                    if (!string.IsNullOrEmpty(currents))
                    {
                        currents += "/";
                    }
                    currents += $"{newCurrents[i]}";
                }
            }
            // Only with saveAsDat is the spectrum after adjustment written, with spectrum
            // information for the module and lamp; LedAdjustment always passes false.
            if (saveAsDat)
            {

                var info = new SpectrumInformation(date);
                var module1 = dcb.GetModule(indexModule);

                SpectralSpectrumSource.InitBasicInfoMembers(info, date, module1.Name, null, SpectralMeasurementChannelType.TransmissionReflectance,
                                        module1, new[] { lamp }, null, null);

                var resultFile2 = WriteAspectFileToTempPath(waves, data2[0], average, integTimeMs, deviceSerial, moduleSerial,
                    lamps, lamps + " (" + currents + " mA)", "", date, isA8, isA10c, info);
                resultFiles.Add(resultFile2);
            }
        }

        /// <summary>
        /// Prefixes the name with the variant tag, e.g. Halogen becomes "(A10c)_Halogen", then
        /// delegates to the spectrometer base writer.
        /// </summary>
        public static string WriteAspectFileToTempPath(double[] xValues, double[] yValues, uint average, double integTimeMs, string deviceSerial, string moduleSerial, string partOfName, string title, string extendedNote, DateTime date, bool isA8, bool isA10c, SpectrumInformation info)
        {
            partOfName = $"(A{(isA8 ? "8" : "10")}{(isA10c ? "c" : "")})_{partOfName}";
            return SpectrometerDeviceBase.WriteAspectFileToTempPath(xValues, yValues, average, integTimeMs, deviceSerial, moduleSerial, partOfName, title, extendedNote, date, info);
        }

        /// <summary>
        /// Writes the result text, preceded by the date in invariant culture, to
        /// SN&lt;serial&gt;_(A8|A10|A10c)_&lt;name&gt;_&lt;yyyyMMdd-HHmmss&gt;.txt in the temp
        /// folder; any error returns an empty string. This name has an underscore after the serial,
        /// unlike the .dat and .zip names.
        /// </summary>
        public static string WriteResultAsTextFile(string deviceSerial, string result, string partOfName, DateTime date, bool isA8, bool isA10c)
        {
            try
            {
                var fileName = Path.Combine(Path.GetTempPath(), $"SN{deviceSerial}_(A{(isA8 ? "8" : "10")}{(isA10c ? "c" : "")})_{partOfName}_{date:yyyyMMdd-HHmmss}.txt");
                result = date.ToString(TimeFormat.F3.ToFormatString(), CultureInfo.InvariantCulture) + Environment.NewLine + result;
                CalrefenFile.WriteAllText(fileName, result);
                return fileName;
            }
            catch (Exception ex)
            {
                return String.Empty;
            }

        }

        /// <summary>
        /// Reverse of WriteScanAsAspectFile: returns null for a missing file, otherwise one
        /// PosResult per spectrum, with the wavelength array of the first spectrum in waves.
        /// </summary>
        public static List<PosResult> ReadScanFromAspectFile(string fileName, out double[] waves)
        {
            waves = null;
            if (CalrefenFile.Exists(fileName) == false)
            {
                return null;
            }

            AspectFilePersistence pers;
            pers = new AspectFilePersistence {Filename = fileName};
            pers.Read();
            var listSpectra = pers.Spectra;
            var cycles = pers.CycleArray;
            // The spectra and cycle array are read before Dispose and used afterwards.
            pers.Dispose();

            var listRet = new List<PosResult>();
            var cycleIndex = 0;
            foreach (var spectrum in listSpectra)
            {
                var md = AspectMetaData.FromSpectrum(spectrum, AspectSubFormat.Standard);
                // Cycles are matched to spectra by order, and each cycle value is rounded to the
                // nearest increment.
                var item = new PosResult
                {
                    Increment = (int) System.Math.Round(cycles[cycleIndex++]),
                    Values = spectrum.Data[0]
                };
                // Only the first spectrum's wavelength array is kept, so all spectra are assumed
                // to share it.
                waves = waves ?? (double[])spectrum.WavelengthArray;
                listRet.Add(item);
            }

            return listRet;
        }
    }
}
