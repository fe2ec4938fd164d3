#region using

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using MathNet.Numerics;
using MathNet.Numerics.LinearRegression;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Interface;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.IO;
using CALREFEN.Common.Logging;
using CALREFEN.Common.UI;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.IO;
using CALREFEN.IO.Aspect;
using CALREFEN.IO.Csv;
using CALREFEN.Math.Compensation;
using CALREFEN.Referencing;
using CALREFEN.UI;

using static CALREFEN.Babel.StringExtensions;

using CALREFEN.Composables.Action;

using CALREFEN.Driver.Exceptions;

#endregion

// ReSharper disable once CheckNamespace

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    /// <summary>
    /// The attribute registers the class under two composable paths, so either catalog entry
    /// creates this same class. The service actions below work on the first spectral unit in
    /// MeasurementUnits. GetProfileAndImportSettingsForOtherProfiles and InitProfile choose which
    /// unit that is by setting ActiveProfile before they read it.
    /// </summary>
    [ComposableType(ComposableKind.Device, @"Spectrometer.Centaurus.Xtrem VIS-NIR DB Oss Motor Ethernet", @"Spectrometer.Corona.Corona process")]
    public class CoronaProcessDevice : ProfiledDevice
    {
        #region fields protected

        /// <summary>
        /// Copied into the HasOssMotor creation flag of every profile that CreateProfile builds, so
        /// a change only affects profiles created afterwards. The constructor sets it to true.
        /// </summary>
        protected bool _hasOssMotor;

        /// <summary>
        /// Template name of the first profile. It is also the measurement unit's name and the key
        /// that CreateProfileSubDeviceHelper matches without regard to case. It serves as the label
        /// in mirror-adjustment file names and messages.
        /// </summary>
        private static readonly string DefaultProfileName = "Default lamp";
        /// <summary>
        /// Template name of the second profile. GetProfileAndImportSettingsForOtherProfiles tells
        /// profiles apart by whether the lower-cased name contains "spare". This name satisfies
        /// that test and DefaultProfileName does not.
        /// </summary>
        private static readonly string ReplacementProfileName = "Spare lamp";

        #endregion

        #region properties 

        public override bool SupportsWaveTrace { get; set; } = true;

        /// <summary>
        /// Registers the two profile templates in the order default, spare; CreateChildComponents
        /// builds the profiles themselves later. _hasOssMotor is set here, before any profile can
        /// be created, so CreateProfile sees it.
        /// </summary>
        public CoronaProcessDevice()
        {
            ConnectionType = DeviceConnectionType.Tcp;
            _hasOssMotor = true;

            CompatibleMu = true;
            CompatibleDio = true;
            CompatibleNic = true;

            _listAvailableProfileTemplates.Add(CoronaProcessDevice.DefaultProfileName);
            _listAvailableProfileTemplates.Add(CoronaProcessDevice.ReplacementProfileName);
        }

        /// <summary>
        /// When the operator reports a replaced lamp, lamp calibration resets the operating hours
        /// itself through ILampOperatingHours.SetPowerOnTimeInHours, regardless of this switch.
        /// </summary>
        public override bool AllowLampOperatingHoursReset => false;

        /// <summary>
        /// Overridden only to attach the persisted Property attribute (category General, sort order
        /// 4). Reading and writing go straight to the base implementation.
        /// </summary>
        [Property("CheckProfileCompatibility", "CheckProfileCompatibility_Name", "General", "CheckProfileCompatibility_Description", true, SortOrder = 4, IsPersisted = true)]
        public override bool CheckProfileCompatibility
        {
            get => base.CheckProfileCompatibility;
            set => base.CheckProfileCompatibility = value;
        }

        #endregion

        #region action 

        /// <summary>
        /// Reset is called directly. Once Reset returns, the action always reports success. An
        /// exception from Reset reaches the caller instead of producing a failed result.
        /// </summary>
        [ComposableAction("ResetConnections", "://L/SReset connection", "://L/SReset connection to hardware")]
        public ComposableActionResult ResetConnectionToHw()
        {
            Reset();
            return new ComposableActionResult(true, "Connection reset successfully.".Localize());
        }

        /// <summary>
        /// This and the following configuration actions are limited to service mode. Each passes
        /// this device to the matching static helper on SpectrometerDeviceBase and returns its
        /// result unchanged.
        /// </summary>
        [ComposableAction("LoadDeviceCfgFromHw", "://L/SLoad device configuration from hardware", "://L/SLoad device configuration from hardware", IsServiceModeOnly = true)]
        public ComposableActionResult LoadDeviceCfgFromHw()
        {
            return SpectrometerDeviceBase.LoadDeviceCfgFromHw(this);
        }

        [ComposableAction("SaveDeviceCfgToHw", "://L/SSave device configuration to hardware", "://L/SSave device configuration to hardware", IsServiceModeOnly = true)]
        public ComposableActionResult SaveDeviceCfgToHw()
        {
            return SpectrometerDeviceBase.SaveDeviceCfgToHw(this, true, "");
        }

        [ComposableAction("SelectDeviceCfgAndSaveToHw", "://L/SSave configuration file to hardware", "://L/S", IsServiceModeOnly = true)]
        public ComposableActionResult SelectDeviceCfgAndSaveToHw()
        {
            return SpectrometerDeviceBase.SelectDeviceCfgAndSaveToHw(this);
        }

        [ComposableAction("SelectDeviceCfgAndPrepareFactoryDevice", "://L/SPrepare configuration file for saving to hardware", "://L/S", IsServiceModeOnly = true)]
        public ComposableActionResult SelectDeviceCfgAndPrepareFactoryDevice()
        {
            return SpectrometerDeviceBase.SelectDeviceCfgAndPrepareFactoryDevice(this);
        }

        [ComposableAction("DeleteDeviceCfgOnHw", "://L/SDelete device configuration on hardware", "://L/SDelete device configuration on hardware", IsServiceModeOnly = true)]
        public ComposableActionResult DeleteDeviceCfgOnHw()
        {
            return SpectrometerDeviceBase.DeleteDeviceCfgOnHw(this);
        }

        #endregion

        #region methods 

        #region overrides

        /// <summary>
        /// Builds both profiles. The default one uses lamp 0 for its behaviour mapping and writes
        /// hardware lamp index 1 into its voltage channel; the spare one uses lamp 1 and hardware
        /// index 2. The spare profile's first spectral unit is then aligned to the default's
        /// spectrum sources, DIOs and numerical inputs. Its lamp-voltage channel is relinked to the
        /// default's frame, so both voltage channels end up on one frame.
        /// </summary>
        public override void CreateChildComponents()
        {
            ISpectrometerDevice profileDev = CreateProfile(CoronaProcessDevice.DefaultProfileName, true, true, 0, 1);
            AddLink(profileDev);

            ISpectrometerDevice profileDev2 = CreateProfile(CoronaProcessDevice.ReplacementProfileName, true, true, 1, 2);
            AddLink(profileDev2);

            // The first spectral unit of each profile forms a source/destination pair, with data
            // flowing from the default profile into the spare one. The ?. yields null when a
            // profile exposes no MeasurementUnits collection.
            var src1 = profileDev.MeasurementUnits?.OfType<ISpectralMeasurementUnit>().FirstOrDefault();
            var src2 = profileDev2.MeasurementUnits?.OfType<ISpectralMeasurementUnit>().FirstOrDefault();
            SpectrometerDeviceBase.AdaptSpectrumSources(src1, src2);
            SpectrometerDeviceBase.AdaptDios(profileDev, profileDev2);
            
            SpectrometerDeviceBase.AdaptNumericalInputs(src1, src2, new[] { typeof(CenLampControllerVoltageChannel) });
            AdaptVoltageFrame(src1, src2);
        }

        /// <summary>
        /// Creates one profile sub-device: a UserDefinedDevice holding a single
        /// ReflectionMeasurementUnit named after the profile, filled with modules, lamps and
        /// multiplexers by PopulateMeasurementUnit and then configured.
        /// indexOfLampToActivateForBehaviour selects which lamp AdaptBehaviour opens and which
        /// tilt-mirror positions it maps. indexOfLampHw becomes the Index of the lamp-controller
        /// voltage channel. The steps must stay in this order, because AdaptBehaviour, the module
        /// loop and AddNumericalChannels all work on objects that PopulateMeasurementUnit creates.
        /// </summary>
        protected ISpectrometerDevice CreateProfile(string profileName, bool detectCheckWavelengthForShiftCompensation, bool internalMaximumReferenceSupport, int indexOfLampToActivateForBehaviour, uint indexOfLampHw)
        {
            UserDefinedDevice device = new UserDefinedDevice
            {
                ShowSlotProperties = false
            };
            ReflectionMeasurementUnit mu = new ReflectionMeasurementUnit();
            device.AddLink(mu);
            mu.Name = profileName;
            mu.ProfileName = profileName;
            mu.DefaultMeasuringBeamState = MeasuringBeamState.On;
            // Fixes the interpolated output grid at 380 to 1650 nm in 2 nm steps. Auto-detection
            // is switched off, so these values are used as set.
            mu.InterpolatedStartWave = 380.0;
            mu.InterpolatedEndWave = 1650.0;
            mu.InterpolatedStepWidth = 2.0;
            mu.InterpolatedWaveAutoDetect = false;

            mu.DeltaTemperatureInGrad = 2.0;
            // 1800 s is 30 minutes for the internal reference refresh time. The remaining
            // thresholds go to the unit unchanged, the percentage ones given in percent.
            mu.MaxRefreshTimeInSecondsForInternalReference = 1800;
            mu.WarningMinSignalLevelPercent = 80.0;
            mu.CriticalBlackLevelPercent = 0.1;
            mu.CriticalIntegrationTime = 180.0;
            mu.CriticalDarkLevelPercent = 20.0;
            mu.MaxRefreshTimeInSecondsForExternalReference = 0;
            mu.CheckProfileCompatibility = true;

            // Hardware description for a double-beam VIS/NIR reflection setup: tilt mirror
            // present, lamp always on, separate DIO board. The motor flag comes from _hasOssMotor
            // and the connection type from this device.
            CentaurusCreationFlags f = new CentaurusCreationFlags
            {
                InternalMaximumReferenceSupport = internalMaximumReferenceSupport,
                IsTransmission = false,
                SupportsExternLamp = false,
                ConnectionType = ConnectionType,
                TiltMirror = true,
                IsGarmerioSS = false,
                HasOssMotor = _hasOssMotor,
                IsLampAlwaysOn = true,
                ForcedDioLength = 0,
                Mcs732 = false,
                HasA10 = false,
                IsCombinedMuxLamp = false,
                UseLedOfCombinedMuxLamp = false,
                SeparateDioBoard = true
            };
            CentaurusDeviceBase.PopulateMeasurementUnit(device, ModulesDescriptorType.VisNirDoubleBeam, f);

            // Maps each operation behaviour onto multiplexer positions and lamp beam states for
            // this profile; it needs the spectrum sources that PopulateMeasurementUnit just
            // created.
            AdaptBehaviour(mu, indexOfLampToActivateForBehaviour);

            // GetModule is called with a post-incremented index starting at 0, so modules 0, 1, 2
            // and so on are visited until the first index that does not yield a
            // CenSpectrometerModule. Each module found reports its temperature as a result.
            int i = 0;
            while (GetModule(i++, mu) is CenSpectrometerModule module)
                module.ProvideTemperatureAsResult = true;

            // The profile relies on lamp 0 and module 0 being present with these types, because
            // the results of the as casts are used without a null check. The module and lamp
            // frames are passed to AddNumericalChannels, which creates the unit's numerical input
            // channels.
            CenSpectrometerContinuousLampBase lamp = GetContinousLamp(0, mu) as CenSpectrometerContinuousLampBase;
            lamp.LampSwitchOnDelay = 1000;
            
            CenSpectrometerModule module1 = GetModule(0, mu) as CenSpectrometerModule;
            SpectrometerDeviceBase.AddNumericalChannels(mu, module1.Frame, lamp.Frame, true, true, true, true);

            // If the populated unit has a lamp-controller voltage channel, its Index is set to the
            // hardware lamp index: 1 for the default profile, 2 for the spare. Without such a
            // channel the profile is returned as it is.
            CenLampControllerVoltageChannel voltageChannel = mu.NumericalInputChannels.OfType<CenLampControllerVoltageChannel>().FirstOrDefault();
            if (voltageChannel != null)
            {
                voltageChannel.Index = indexOfLampHw;
            }
            
            return device;
        }
        
        /// <summary>
        /// Slot properties are hidden on user-defined sub-devices before the base refresh runs.
        /// UseFixedDistanceMm is shown on spectral units after it, so that property ends up visible
        /// whatever the base refresh did. The method reports true whatever the base call returned.
        /// </summary>
        public override bool RefreshConfigurationProperties() {
            foreach (var sdev in this.Devices.OfType<UserDefinedDevice>().Where(sdev => sdev.SpectralUnit != null))
            {
                sdev.ShowSlotProperties = false;
            }

            base.RefreshConfigurationProperties();

            foreach (var sdev in this.Devices.OfType<SpectrometerDeviceBase>().Where(sdev => sdev.SpectralUnit != null))
            {
                ComposableBase.ShowConfigurationProperty(sdev.SpectralUnit.ComposableProperties, "UseFixedDistanceMm", true);
            }
            return true;
        }

        public override bool AllowExternalReferencing => false;

        /// <summary>
        /// Fills four check-list entries in a fixed order: lamp life, motor function, digital
        /// output and digital input. Between steps, a cancellation request sets the state to
        /// Aborted and returns. An exception is logged, and the code falls through to the final
        /// evaluation, where entries whose Ok was never set count as false. Example: lamps at 1200
        /// h (maximum 1000) and 300 h give entry 0 Ok false with message "1200 | 300", so the case
        /// ends as Failed even if the other steps pass.
        /// </summary>
        protected override void RunTestDiagnosticCase(CancellationToken cancellationToken)
        {
            // Every read and write of TestDiagnosticCase happens under a lock on the object
            // itself, while the slow hardware calls run outside the lock.
            lock (TestDiagnosticCase)
            {
                TestDiagnosticCase.TimeStamp = CalrefenDateTime.UtcNow;
                // An uninitialised device fails at once without rebuilding Entries, so any
                // previous entries stay in place.
                if (!IsInitialized)
                {
                    TestDiagnosticCase.State = DiagnosticCaseState.Failed;
                    return;
                }

                // Later steps address these entries by position 0 to 3, so the order here must
                // match.
                TestDiagnosticCase.Entries = new CheckListEntryCollection
                {
                    new CheckListEntry {Header = "Lamp Usage".ToLocalizableText()},                        // 0
                    new CheckListEntry {Header = "Motor Function".ToLocalizableText()},                    // 1
                    new CheckListEntry {Header = "Digital Output Channel State".ToLocalizableText()},      // 2
                    new CheckListEntry {Header = "Digital Input Channel State".ToLocalizableText()}        // 3
                };
            }

            try
            {
                bool lampsAreFine = true;
                List<string> currentLampTimes = new List<string>();
                foreach (ILampControlStatus lamp in GetLamps())
                {
                    // The lifetime values are refreshed from the hardware first. A lamp counts as
                    // worn only when its current hours exceed its maximum hours; equal values
                    // pass.
                    lamp.Refresh(LampStatusRefreshMode.LifeTimeState | LampStatusRefreshMode.OutputVoltageState | LampStatusRefreshMode.MaximumLifeTimeHours | LampStatusRefreshMode.CurrentLifeTimeHours);
                    if (lamp.CurrentLifeTimeHours > lamp.MaximumLifeTimeHours)
                        lampsAreFine = false;
                    currentLampTimes.Add(lamp.CurrentLifeTimeHours.ToString());
                }
                lock (TestDiagnosticCase)
                {
                    TestDiagnosticCase.Entries[0].Ok = lampsAreFine;
                    TestDiagnosticCase.Entries[0].Message = string.Join(" | ", currentLampTimes);
                }
                if (cancellationToken.IsCancellationRequested)
                {
                    lock (TestDiagnosticCase)
                        TestDiagnosticCase.State = DiagnosticCaseState.Aborted;
                    return;
                }

                // ReSharper disable once PossibleNullReferenceException
                // get the first measurement unit for our diagnostic test
                ISpectralMeasurementUnit mu = MeasurementUnits.OfType<ISpectralMeasurementUnit>().FirstOrDefault();
                // The motor step switches the first spectral unit to dark-measurement behaviour,
                // applies it and runs AntiSolarization. The entry is set to Ok once these calls
                // return, and also when no spectral unit exists.
                if (mu != null)
                {
                    mu.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
                    mu.ApplyParameter();

                    mu.AntiSolarization();
                }

                lock (TestDiagnosticCase)
                    TestDiagnosticCase.Entries[1].Ok = true;

                if (cancellationToken.IsCancellationRequested)
                {
                    lock (TestDiagnosticCase)
                        TestDiagnosticCase.State = DiagnosticCaseState.Aborted;
                    return;
                }

                string digitalOutputValue = string.Empty;
                // ReSharper disable once PossibleNullReferenceException
                IDigitalOutputChannel doChannel = DigitalOutputChannels.FirstOrDefault();
                // The first digital output channel is read and its value written as an unsigned
                // integer string. With no output channel the message stays empty.
                if (doChannel != null)
                    digitalOutputValue = doChannel.Read().Data.ConvertValueToUInt().ToString();

                lock (TestDiagnosticCase)
                {
                    TestDiagnosticCase.Entries[2].Ok = true;
                    TestDiagnosticCase.Entries[2].Message = digitalOutputValue;
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    lock (TestDiagnosticCase)
                        TestDiagnosticCase.State = DiagnosticCaseState.Aborted;
                    return;
                }

                // ReSharper disable once PossibleNullReferenceException
                IDigitalInputChannel diChannel = DigitalInputChannels.FirstOrDefault();
                if (diChannel != null)
                    digitalOutputValue = diChannel.Read().Data.ConvertValueToUInt().ToString();

                lock (TestDiagnosticCase)
                {
                    TestDiagnosticCase.Entries[3].Ok = true;
                    TestDiagnosticCase.Entries[3].Message = digitalOutputValue;
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    lock (TestDiagnosticCase)
                        TestDiagnosticCase.State = DiagnosticCaseState.Aborted;
                    return;
                }
            }
            catch (Exception e)
            {
                // Errors do not set the state directly; the state is derived below from the
                // entries. Any step not reached leaves its Ok unset, and the case ends as Failed.
                Logger.Error(e);
            }

            // The case is Succeeded only when all four entries have Ok true; GetValueOrDefault
            // turns an unset Ok into false.
            lock (TestDiagnosticCase)
                TestDiagnosticCase.State = TestDiagnosticCase.Entries.All(x => x.Ok.GetValueOrDefault())
                                               ? DiagnosticCaseState.Succeeded
                                               : DiagnosticCaseState.Failed;
        }

        /// <summary>
        /// Rebuilds a profile sub-device by template name, compared without regard to case. For
        /// example, "SPARE LAMP" creates the spare profile with lamp index 1 and hardware index 2,
        /// and any unknown name returns null. The new profile's first spectral unit is then aligned
        /// to existingProfileDevice, the same way CreateChildComponents aligns the spare profile to
        /// the default, with the existing profile as the source.
        /// </summary>
        protected override ISpectrometerDevice CreateProfileSubDeviceHelper(string profileName, ISpectrometerDevice existingProfileDevice)
        {
            ISpectrometerDevice profileDev = null;
            if (string.Compare(profileName, CoronaProcessDevice.DefaultProfileName, StringComparison.InvariantCultureIgnoreCase) == 0)
                profileDev = CreateProfile(CoronaProcessDevice.DefaultProfileName, true, true, 0, 1);
            else if (string.Compare(profileName, CoronaProcessDevice.ReplacementProfileName, StringComparison.InvariantCultureIgnoreCase) == 0)
                profileDev = CreateProfile(CoronaProcessDevice.ReplacementProfileName, true, true, 1, 2);

            if (profileDev == null)
                return null;

            var src1 = existingProfileDevice.MeasurementUnits?.OfType<ISpectralMeasurementUnit>().FirstOrDefault();
            var src2 = profileDev.MeasurementUnits?.OfType<ISpectralMeasurementUnit>().FirstOrDefault();
            SpectrometerDeviceBase.AdaptSpectrumSources(src1, src2);

            SpectrometerDeviceBase.AdaptDios(existingProfileDevice, profileDev);
            SpectrometerDeviceBase.AdaptNumericalInputs(src1, src2, new[] { typeof(CenLampControllerVoltageChannel) });
            AdaptVoltageFrame(src1, src2);
            return profileDev;
        }

        #endregion

        #region MirrorAdjustment

        /// <summary>
        /// Writes the operation-behaviour mapping of every spectrum source in the unit. For each
        /// distinct SpectralOperationBehavior value, multiplexer 0 gets its position from
        /// GetIndexForReference and every other multiplexer gets the tilt-mirror position from
        /// GetIndexForTiltMirror. Each continuous lamp gets MeasuringBeamOpen true only when its
        /// index equals indexOfLampToActivate. Settings missing for a multiplexer or lamp UniqueID
        /// are skipped. Example for the spare profile (index 1): dark behaviour puts multiplexer 1
        /// on position 3, closes lamp 0 and opens lamp 1.
        /// </summary>
        protected static void AdaptBehaviour(ISpectralMeasurementUnit ch, int indexOfLampToActivate)
        {
            foreach (var ss in ch.SpectrumSources)
            {
                // A bypass source is treated as the reference channel, which changes the
                // reference-multiplexer position for dark and internal maximum behaviour.
                bool isReferenceChannel = ss.SpectralType == SpectralMeasurementChannelType.Bypass;
                var opBehaviourMap = ss.OperationBehaviourMapping;
                opBehaviourMap.Refresh(ss);
                // Distinct removes the repeated values that Enum.GetValues returns for enum
                // members sharing a value, so each behaviour is processed once.
                foreach (SpectralOperationBehavior behaviour in Enum.GetValues(typeof(SpectralOperationBehavior)).Cast<SpectralOperationBehavior>().Distinct())
                {
                    for (int i = 0; i < ss.Multiplexers.Count; i++)
                    {
                        ISpectralMultiplexerControl mux = ss.Multiplexers[i];
                        var mus = opBehaviourMap.MultiplexerSettings.FirstOrDefault(mm => mm.MultiplexerGuid == mux.UniqueID);
                        var set = mus?.Behaviour.FirstOrDefault(p => p.OperationBehaviour == behaviour);
                        if (set != null)
                        {
                            set.Channel = i == 0
                                              ? GetIndexForReference(behaviour, isReferenceChannel)
                                              : GetIndexForTiltMirror(behaviour, isReferenceChannel, indexOfLampToActivate == 0);
                        }
                    }

                    for (int i = 0; i < ss.ContinuousLamps.Count; i++)
                    {
                        ISpectralContinuousLampControl lamp = ss.ContinuousLamps[i];
                        var lampS = opBehaviourMap.LampSettings.FirstOrDefault(ll => ll.LampGuid == lamp.UniqueID);
                        var set = lampS?.Behaviour.FirstOrDefault(p => p.OperationBehaviour == behaviour);
                        if (set != null)
                        {
                            set.MeasuringBeamOpen = indexOfLampToActivate == i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Position on the reference multiplexer (index 0) for a behaviour. A bypass source under
        /// dark or internal maximum reference behaviour gets position 1; every other case gets
        /// position 2. MirrorAdjustment and DetermineIncrements call it with internal maximum and
        /// bypass true, which yields position 1.
        /// </summary>
        protected static uint GetIndexForReference(SpectralOperationBehavior behaviour, bool isBypass)
        {
            uint iMatOnMux;
            switch (behaviour)
            {
                case SpectralOperationBehavior.DarkMeasurementBehaviour:
                    iMatOnMux = (uint)(isBypass ? 1 : 2);
                    break;
                case SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour:
                    iMatOnMux = 2;
                    break;
                case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern:
                    iMatOnMux = (uint)(isBypass ? 1 : 2);
                    break;
                case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour:
                    iMatOnMux = 2;
                    break;
                default:
                    iMatOnMux = 2;
                    break;
            }

            return iMatOnMux;
        }

        /// <summary>
        /// Position on the tilt-mirror multiplexer, depending only on behaviour and defaultLamp.
        /// Dark behaviour gives 4 with the default lamp and 3 with the spare; every other behaviour
        /// gives 2 and 1. The mirror-adjustment actions save increments for these same positions:
        /// bright 2 and dark 4 for the default lamp, bright 1 and dark 3 for the spare.
        /// </summary>
        protected static uint GetIndexForTiltMirror(SpectralOperationBehavior behaviour, bool isBypass, bool defaultLamp)
        {
            uint iMatOnMux;
            switch (behaviour)
            {
                case SpectralOperationBehavior.DarkMeasurementBehaviour:
                    iMatOnMux = (uint)(defaultLamp ? 4 : 3);
                    break;
                case SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour:
                case SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour:
                default:
                    iMatOnMux = (uint)(defaultLamp ? 2 : 1);
                    break;
            }

            return iMatOnMux;
        }

        /// <summary>
        /// Makes the destination's lamp-controller voltage channel use the source channel's frame:
        /// its frame collection is cleared and the source frame linked in. When either unit has no
        /// such channel, nothing changes.
        /// </summary>
        private void AdaptVoltageFrame(ISpectralMeasurementUnit srcUnit, ISpectralMeasurementUnit destUnit)
        {
            var srcVoltChannel = srcUnit.NumericalInputChannels.OfType<CenLampControllerVoltageChannel>().FirstOrDefault();
            if (srcVoltChannel == null)
                return;

            var destVoltChannel = destUnit.NumericalInputChannels.OfType<CenLampControllerVoltageChannel>().FirstOrDefault();
            if (destVoltChannel == null)
                return;

            destVoltChannel.Frames.Clear();
            destVoltChannel.AddLink(srcVoltChannel.Frame);
        }

        /// <summary>
        /// Gathers lamp status controls from the child components of initialised measurement units
        /// only. Contains stops a control found under several units from being listed twice. With
        /// no initialised unit the list is empty, which gives the lamp diagnostic entry Ok true and
        /// an empty message.
        /// </summary>
        private List<ILampControlStatus> GetLamps()
        {
            List<ILampControlStatus> listControls = new List<ILampControlStatus>();
            foreach (var mu in MeasurementUnits)
            {
                if (mu.IsInitialized)
                {
                    foreach (IComposable c in mu.GetChildComponents())
                    {
                        if (c is ILampControlStatus lcs && !listControls.Contains(lcs))
                            listControls.Add(lcs);
                    }
                }
            }

            return listControls;
        }


        #endregion

        #endregion

        #region IsonPerfect

        /// <summary>
        /// This action and RemoveWavelengthFrom3S are service-mode actions that pass this device to
        /// static helpers and return their result unchanged.
        /// </summary>
        [ComposableAction("CheckWavelengthDrift", "://L/SCheck wavelength drift", "://L/SCheck wavelength drift", IsServiceModeOnly = true)]
        public ComposableActionResult CheckWavelengthDrift()
        {
            return CentaurusDeviceBase.CheckWavelengthDrift(this);
        }
        [ComposableAction("RemoveWavelengthFrom3S", "://L/SRemove wavelength from 3S", "://L/SRemove wavelength from 3S compensation on hardware", IsServiceModeOnly = true)]
        public ComposableActionResult RemoveWavelengthFrom3S()
        {
            return CentaurusDeviceBase.RemoveWavelengthFrom3SOnHw(this);
        }

        #endregion

        #region MirrorAdjustment

        /// <summary>
        /// Service-mode action that finds the bright and dark tilt-mirror increments for both lamps
        /// in one run. It checks for at least one module, two lamps and two motors, brings the
        /// first spectral unit up and parks multiplexer 0 on position 1. It then runs
        /// DetermineIncrements for the default lamp and, after re-zeroing motor 1, for the spare
        /// lamp; each successful pass stores its two increments on the hardware. The result is
        /// successful only when both passes succeed, and a failing pass does not stop the other.
        /// </summary>
        [ComposableAction("MirrorAdjustment", "://L/SAdjustMirrorPositions", "://L/SAdjust mirror for dark and bright position", IsServiceModeOnly = true)]
        public ComposableActionResult MirrorAdjustment(ServiceModeActionParameter parameter)
        {
            // parameter.Value acts as the service-mode flag. Only when it is true do the per-lamp
            // detail lines reach the returned message; the summary text file always contains them.
            bool isInServiceMode = parameter.Value;
            ISpectralMeasurementUnit mu = MeasurementUnits.OfType<ISpectralMeasurementUnit>().FirstOrDefault();
            if (mu == null)
            {
                return new ComposableActionResult(false, "Missing configured measurement unit".Localize(), "");
            }

            else if (!mu.IsEnabled)
            {
                return new ComposableActionResult(false, "Configured measurement unit is not enabled".Localize(), "");
            }
            // The native DeviceCtrlBase view is needed to reach module wavelength arrays and
            // serial numbers when the scan files are written.
            IDeviceControl dc = DeviceCtrlBase.CreateDeviceCtrl(mu);
            DeviceCtrlBase nativeDc = dc as DeviceCtrlBase;
            if (dc.GetModuleNumb() < 1)
            {
                return new ComposableActionResult(false, "Missing configured module".Localize(), "VIS and NIR module are required.".Localize());
            }
            else if (dc.GetLampNumb() < 2)
            {
                return new ComposableActionResult(false, "Missing configured lamp".Localize(), "Default and spare lamp are required".Localize());
            }
            else if (dc.GetMotorNumb() < 2)
            {
                return new ComposableActionResult(false, "Missing configured multiplexer".Localize(), "Tilt mirror and internal maximum reference are controlled by separate motors".Localize());
            }

            // The unit's initialisation state and compatibility flag are captured so the finally
            // block can restore them. A unit that was not initialised before is de-initialised
            // again at the end.
            bool wasInit = mu.IsInitialized;
            bool checkCompat = mu.CheckProfileCompatibility;
            bool allSuccessful = true;
            try
            {
                // execute the following without profile compatibility check
                mu.CheckProfileCompatibility = false; 
                // The compatibility check is off only around Init and is restored right after; the
                // finally block restores it again on the exception path. An already initialised
                // unit is not re-initialised; motor 1 is zeroed with FindZeroIncrement instead.
                if (!wasInit)
                {
                    mu.Init();
                }
                else
                {
                    dc.FindZeroIncrement(1);
                }
                mu.CheckProfileCompatibility = checkCompat;
                // Multiplexer 0 goes to position 1 (GetIndexForReference for internal maximum on
                // bypass) before the scans; DetermineIncrements repeats this for each lamp.
                dc.DriveToPosition(0, GetIndexForReference(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, true));
                // Module indices are looked up by spectral range. If VIS and NIR resolve to the
                // same index, the NIR scan files are skipped below.
                uint iModule = GetModule(dc, SpectralRange.VIS);
                uint iModuleNir = GetModule(dc, SpectralRange.NIR);
                // Integration time 20 ms and average 5 are applied to both modules here;
                // DetermineIncrements sets them again with the values it receives.
                double integTimeMs = 20;
                uint average = 5;
                dc.SetIntegrationTimeMs(iModule, integTimeMs);
                dc.SetAverage(iModule, average);
                dc.SetIntegrationTimeMs(iModuleNir, integTimeMs);
                dc.SetAverage(iModuleNir, average);

                List<string> filesToZip = new List<string>();

                // One timestamp is used for every file of this run, so their names share the same
                // suffix.
                var date = CalrefenDateTime.Now;

                // Passed to DetermineIncrements in its average position, so the modules are set to
                // average 5 there as well.
                uint increment = 5;
                string message = string.Empty;
                string messageNoLogging = string.Empty;
                string line;
                try
                {
                    // Runs the full default-lamp pass: lamp 1 off, lamp 0 warmed up, coarse and
                    // fine scan of multiplexer 1, peak fit and increment calculation. Errors, such
                    // as a peak outside the allowed ADC range, arrive as exceptions and are caught
                    // below.
                    bool ok = DetermineIncrements(dc, LampMode.Default, integTimeMs, increment, 1, out List<SpectrometerDeviceBase.PosResult> results,
                        out int pixel4Max, out int secDarkIncrement, out int secBrightIncrement, out double peakY, out double[] sectX, out double[] sectY, mu.ReferenceVerification);

                    var module = nativeDc.GetModule(iModule);
                    // Scan files are written before ok is tested, so the raw scan is kept even
                    // when the pass is not accepted. WriteScanAsAspectFile returns an empty string
                    // on failure, and such names are not zipped.
                    string file = WriteScanAsAspectFile(results, module.WavelengthArray, DefaultProfileName, module.ModuleSerial, average, integTimeMs, date);
                    if (!string.IsNullOrWhiteSpace(file))
                        filesToZip.Add(file);

                    if (iModule != iModuleNir)
                    {
                        var module2 = nativeDc.GetModule(iModuleNir);
                        file = WriteScanAsAspectFile(results, module2.WavelengthArray, DefaultProfileName, module2.ModuleSerial, average, integTimeMs, date, true);
                        if (!string.IsNullOrWhiteSpace(file))
                            filesToZip.Add(file);
                    }
                    if (ok)
                    {
                        // Default-lamp increments go to multiplexer 1, bright on position 2 and
                        // dark on position 4, the positions GetIndexForTiltMirror returns for the
                        // default lamp.
                        dc.SaveIncrementsForPosition(1, 2, secBrightIncrement, false, false);
                        dc.SaveIncrementsForPosition(1, 4, secDarkIncrement, false, false);
                        // The position numbers are literal constants inside the interpolation
                        // holes, and the integer increments print with one decimal. With the
                        // simulated values this gives "dark (Position 4 Motor 2) = -10.0; bright
                        // (Position 2 Motor 2) = 8029.0". The text labels multiplexer index 1 as
                        // Motor 2.
                        string titleMsg = $"{DefaultProfileName}, pixel={pixel4Max}, max={peakY:F1}:";
                        string normalMsg = $"dark (Position {4} Motor 2) = {secDarkIncrement:F1}; bright (Position {2} Motor 2) = {secBrightIncrement:F1}";
                        string fileRt = WriteSectionAsAspectFileToTempPath(sectX, sectY, average, integTimeMs, mu.DeviceSerial, module.ModuleSerial, DefaultProfileName, normalMsg, pixel4Max, date);
                        if (!string.IsNullOrWhiteSpace(fileRt))
                            filesToZip.Add(fileRt);
                        line = "Adjustment of mirror for default lamp ended successfully".Localize() + Environment.NewLine;
                        message += line;
                        messageNoLogging += line;
                        // message collects everything and is written to the summary text file.
                        // messageNoLogging is what the caller sees, and it gets the detail lines
                        // only in service mode.
                        line = titleMsg + Environment.NewLine + normalMsg + Environment.NewLine;
                        message += line;
                        if (isInServiceMode)
                            messageNoLogging += line + Environment.NewLine;
                    }
                    else
                    {
                        allSuccessful = false;
                    }
                }
                catch (Exception err)
                {
                    // An exception in this pass is reported and marks the run unsuccessful, but
                    // the spare-lamp pass still runs.
                    line = string.Format("Error for default lamp: {0}".Localize(), err.Message) + Environment.NewLine;
                    message += line;
                    messageNoLogging += line;
                    allSuccessful = false;
                }

                // Motor 1 is zeroed again before the spare-lamp pass, whatever the outcome of the
                // default-lamp pass.
                dc.FindZeroIncrement(1);
                
                try
                {
                    bool ok = DetermineIncrements(dc, LampMode.Spare, integTimeMs, increment, 1, out List<SpectrometerDeviceBase.PosResult> results,
                        out int pixel4Max, out int secDarkIncrement, out int secBrightIncrement, out double peakY, out double[] sectX, out double[] sectY, mu.ReferenceVerification);

                    var module = nativeDc.GetModule(iModule);
                    string file = WriteScanAsAspectFile(results, module.WavelengthArray, ReplacementProfileName, module.ModuleSerial, average, integTimeMs, date);
                    if (!string.IsNullOrWhiteSpace(file))
                        filesToZip.Add(file);

                    if (iModule != iModuleNir)
                    {
                        var module2 = nativeDc.GetModule(iModuleNir);
                        file = WriteScanAsAspectFile(results, module2.WavelengthArray, ReplacementProfileName, module2.ModuleSerial, average, integTimeMs, date, true);
                        if (!string.IsNullOrWhiteSpace(file))
                            filesToZip.Add(file);
                    }
                    if (ok)
                    {
                        // Spare-lamp increments go to positions 1 (bright) and 3 (dark), matching
                        // GetIndexForTiltMirror with defaultLamp false.
                        dc.SaveIncrementsForPosition(1, 1, secBrightIncrement, false, false);
                        dc.SaveIncrementsForPosition(1, 3, secDarkIncrement, false, false);
                        string titleMsg = $"{ReplacementProfileName}, pixel={pixel4Max}, max={peakY:F1}:";
                        string normalMsg = $"dark (Position {3} Motor 2) = {secDarkIncrement:F1}; bright (Position {1} Motor 2) = {secBrightIncrement:F1}";
                        string fileRt = WriteSectionAsAspectFileToTempPath(sectX, sectY, average, integTimeMs, mu.DeviceSerial, module.ModuleSerial, ReplacementProfileName, normalMsg, pixel4Max, date);
                        if (!string.IsNullOrWhiteSpace(fileRt))
                            filesToZip.Add(fileRt);
                        line = "Adjustment of mirror for spare lamp ended successfully".Localize() + Environment.NewLine;
                        message += line;
                        messageNoLogging += line;
                        line = titleMsg + Environment.NewLine + normalMsg + Environment.NewLine;
                        message += line;
                        if (isInServiceMode)
                            messageNoLogging += line + Environment.NewLine;
                    }
                    else
                    {
                        allSuccessful = false;
                    }
                }
                catch (Exception err)
                {
                    line = string.Format("Error for spare lamp: {0}".Localize(), err.Message) + Environment.NewLine;
                    message += line;
                    messageNoLogging += line;
                    allSuccessful = false;
                }

                // The full message, including lines hidden from the returned text, is saved as a
                // text file tagged Increments.
                string file1 = SpectrometerDeviceBase.WriteResultAsTextFile(mu.DeviceSerial, message, date, "Increments");
                if (!string.IsNullOrWhiteSpace(file1))
                    filesToZip.Add(file1);

                // Zip name pattern: SN<serial>_AdjustedMirrorPositions_<yyyyMMdd-HHmmss>.zip. The
                // zip is saved in the device data directory and also handed back inside the
                // result.
                string zipFileName = $"SN{mu.DeviceSerial}_AdjustedMirrorPositions_{date:yyyyMMdd-HHmmss}.zip";
                var certificateNamed = ZipUtility.GetZipFileAsNamedByteData(zipFileName, filesToZip);

                string filePath = Path.Combine(FileSystemUtility.GetDeviceDataDir(mu.DeviceSerial), zipFileName);

                certificateNamed.Save(filePath);

                messageNoLogging += Environment.NewLine;
                messageNoLogging += Environment.NewLine;
                messageNoLogging += string.Format("Results are saved under '{0}'".Localize(), filePath);

                return new ComposableActionResult(allSuccessful, "AdjustMirrorPositions".Localize(), messageNoLogging,
                                                  true, certificateNamed);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on success, failure and exception alike. It restores the compatibility flag
                // and de-initialises the unit only if this action initialised it.
                mu.CheckProfileCompatibility = checkCompat;
                if (!wasInit)
                {
                    mu.DeInit();
                }
            }
        }

        /// <summary>
        /// Returns the index of the first module whose SpectralRange equals range, or 0 when none
        /// matches. GetWavelength is called on the chosen module and its result discarded, so every
        /// lookup also triggers that call.
        /// </summary>
        private static uint GetModule(IDeviceControl dc, SpectralRange range)
        {
            uint iModule = 0;
            DeviceCtrlBase dcBase = dc as DeviceCtrlBase;
            uint numb = dc.GetModuleNumb();
            for (uint i = 0; i < numb; i++)
            {
                if (dcBase.GetModule(i).SpectralRange == range)
                {
                    iModule = i;
                    break;
                }
            }

            dcBase.GetWavelength(iModule);
            return iModule;
        }

        /// <summary>
        /// Writes the intensity-versus-increment section at pixel4Max as an aspect file in the temp
        /// directory. The name part becomes "TiltMirror &lt;lamp&gt;" and the short info
        /// "&lt;lamp&gt;, section for pixel &lt;n&gt;", for example "Spare lamp, section for pixel
        /// 130".
        /// </summary>
        private static string WriteSectionAsAspectFileToTempPath(double[] sectX, double[] sectY, uint average, double integTimeMs, string deviceSerial, string moduleSerial,
                                                                 string lampName, string extendedNote, int pixel4Max, DateTime date)
        {
            return SpectrometerDeviceBase.WriteAspectFileToTempPath(sectX, sectY, average, integTimeMs, deviceSerial, moduleSerial, "TiltMirror " + lampName, string.Format("{0}, section for pixel {1}", lampName, pixel4Max), extendedNote, date, null);
        }

        /// <summary>
        /// Writes one spectrum per scanned motor position, with the increment as the spectrum's Z
        /// value. It uses VIS values, or NIR values when nir is set, against the given wavelengths.
        /// listData is sorted in place by PosResult's own ordering, so the caller's list is
        /// reordered too. Example name: SN&lt;serial&gt;_Default lamp_NIR_&lt;timestamp&gt;.dat.
        /// Any exception yields an empty string, which callers skip.
        /// </summary>
        private static string WriteScanAsAspectFile(List<SpectrometerDeviceBase.PosResult> listData, double[] waves, string partOfName, string moduleSerial, uint average,
                                                    double integTimeMs, DateTime date, bool nir = false)
        {
            try
            {
                listData.Sort();
                var md = new AspectMetaData
                {
                    TimeStamp = date,
                    SampleAverage = average,
                    SampleIntTime = integTimeMs,
                    XType = "nm",
                    ZType = "inc",
                    SerialNumber = moduleSerial,
                    UserID = Environment.UserName,
                    MachineID = Environment.MachineName,
                    InfoShort = partOfName+(nir? " NIR" : ""),
                    Normalization = SpectrumType.Energy
                };
                
                var specs = new MetaDataSpectrumCollection();
                foreach (SpectrometerDeviceBase.PosResult val in listData)
                {
                    var spec = new Spectrum(nir ? val.ValuesNir : val.Values, waves);
                    specs.Add(new MetaDataSpectrum(spec, md, val.Increment));
                }

                var persistence = new AspectFilePersistence
                {
                    Filename = Path.Combine(Path.GetTempPath(), $"SN{moduleSerial}_{partOfName}{(nir ? "_NIR" : "")}_{date:yyyyMMdd-HHmmss}.dat")
                };
                persistence.Write(specs, false);
                persistence.Dispose();
                return persistence.Filename;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Finds new bright and dark increments for one lamp on multiplexer indexMuxTilt. The other
        /// lamp is switched off, the chosen lamp is switched on and given 5 s, and multiplexer 0 is
        /// set to position 1. A simulated tilt multiplexer returns fixed values with an empty scan
        /// list and null section arrays. Otherwise ScanIncrements, EvaluatePeakPosition,
        /// CalculateBrightIncrement and CalculateDarkIncrement run in sequence, and
        /// CheckNettoSignalRate measures at both results. The method returns true whenever it
        /// completes; problems surface as exceptions.
        /// </summary>
        private static bool DetermineIncrements(IDeviceControl dc, LampMode lampMode, double integTimeMs, uint average, uint indexMuxTilt, out List<SpectrometerDeviceBase.PosResult> resultList,
            out int pixel4Max, out int darkIncrement, out int brightIncrement, out double peakY, out double[] sectX, out double[] sectY, ReferenceMeasurementSettings referenceVerification)
        {
            uint indexModule = GetModule(dc, SpectralRange.VIS);
            uint indexModuleNir = GetModule(dc, SpectralRange.NIR);
            dc.SetIntegrationTimeMs(indexModule, integTimeMs);
            dc.SetAverage(indexModule, average);
            dc.SetIntegrationTimeMs(indexModuleNir, integTimeMs);
            dc.SetAverage(indexModuleNir, average);
            // Default mode warms lamp 0 and switches off lamp 1; spare mode does the reverse.
            uint indexLampWarmup = (uint)(lampMode == LampMode.Spare ? 1 : 0);
            uint indexLampOff = (uint)(lampMode != LampMode.Spare ? 1 : 0);
            dc.SwitchLampOnOff(indexLampOff, false);

            WarmupLamp(dc, indexLampWarmup, 5);

            //drive to bypass
            dc.DriveToPosition(0, GetIndexForReference(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern, true));

            // A missing multiplexer, or one that is not a SpectralMultiplexerBase, counts as not
            // simulated.
            if ((dc.GetMultiplexer(indexMuxTilt) as SpectralMultiplexerBase)?.IsSimulated ?? false)
            {
                resultList = new List<SpectrometerDeviceBase.PosResult>();
                pixel4Max = 130;
                peakY = 19694.4;
                darkIncrement = -10;
                brightIncrement = 8029;
                sectX = null;
                sectY = null;
            }
            else
            {
                ScanIncrements(dc, indexModule, indexModuleNir, indexMuxTilt, out resultList, out pixel4Max, out int incMax);
                EvaluatePeakPosition(resultList, pixel4Max, out double peakX, out peakY, out sectX, out sectY);
                // The fitted peak position becomes the bright increment. The dark increment is
                // derived from it with a minimum magnitude of 10.
                brightIncrement = CalculateBrightIncrement(peakX);
                darkIncrement = CalculateDarkIncrement(brightIncrement, incMax, 10);

                // Both rate arrays are discarded, so this call only moves the motor, measures, and
                // can abort the pass by throwing.
                CheckNettoSignalRate(dc, indexModule, indexModuleNir, indexMuxTilt, brightIncrement, darkIncrement, out _, out _, referenceVerification);

            }

            return true;
        }

        /// <summary>
        /// Measures at brightIncrement and then at darkIncrement, each time on the VIS and then the
        /// NIR module, polling every 20 ms until a result arrives. Per pixel it computes (bright -
        /// dark) / integration time; for example, bright 30000, dark 2000 and 20 ms give 1400 per
        /// ms. The motor returns to its starting increment in finally, even when a measurement
        /// throws.
        /// </summary>
        private static void CheckNettoSignalRate(IDeviceControl dc, uint indexModule, uint indexModuleNir, uint indexMuxTilt, int brightIncrement, int darkIncrement,
                                                 out double[] nettoSignalRate, out double[] nettoSignalRate2, ReferenceMeasurementSettings referenceVerification)
        {
            int incCBefore = dc.GetCurrentIncrement(indexMuxTilt);
            try
            {
                dc.DriveToIncrement(indexMuxTilt, brightIncrement);

                dc.StartMeasurement(indexModule);
                double[] valuesWith = null;
                while (valuesWith == null)
                {
                    Thread.Sleep(20);
                    valuesWith = dc.GetMeasurementResult(indexModule);
                }

                dc.StartMeasurement(indexModuleNir);
                double[] valuesWith2 = null;
                while (valuesWith2 == null)
                {
                    Thread.Sleep(20);
                    valuesWith2 = dc.GetMeasurementResult(indexModuleNir);
                }

                dc.DriveToIncrement(indexMuxTilt, darkIncrement);

                dc.StartMeasurement(indexModule);
                double[] valuesDark = null;
                while (valuesDark == null)
                {
                    Thread.Sleep(20);
                    valuesDark = dc.GetMeasurementResult(indexModule);
                }

                dc.StartMeasurement(indexModuleNir);
                double[] valuesDark2 = null;
                while (valuesDark2 == null)
                {
                    Thread.Sleep(20);
                    valuesDark2 = dc.GetMeasurementResult(indexModuleNir);
                }

                double t = dc.GetIntegrationTimeMs(indexModule);
                nettoSignalRate = new double[valuesWith.Length];
                for (int i = 0; i < valuesWith.Length; i++)
                {
                    nettoSignalRate[i] = (valuesWith[i] - valuesDark[i]) / t;
                }

                t = dc.GetIntegrationTimeMs(indexModuleNir);
                nettoSignalRate2 = new double[valuesWith2.Length];
                for (int i = 0; i < valuesWith2.Length; i++)
                {
                    nettoSignalRate2[i] = (valuesWith2[i] - valuesDark2[i]) / t;
                }
            }
            finally
            {
                dc.DriveToIncrement(indexMuxTilt, incCBefore);
            }
        }

        /// <summary>
        /// Switches the lamp on and blocks the calling thread for waitSeconds * 1000 ms, which is
        /// 5000 ms for the 5 s that DetermineIncrements uses.
        /// </summary>
        private static void WarmupLamp(IDeviceControl dc, uint indexLamp, int waitSeconds)
        {
            dc.SwitchLampOnOff(indexLamp, true);
            Thread.Sleep(1000 * waitSeconds);
        }

        /// <summary>
        /// Two-stage scan of the mirror multiplexer. The coarse pass runs from -incMax/2 to
        /// +incMax/2 in steps of 5 * (incMax/360); with incMax 36000 that is step 500 and 73
        /// positions. The position whose VIS spectrum holds the highest value gives signInc and
        /// pixel4Max. The fine pass re-zeroes the motor and measures signInc +/- 5 * incStep in
        /// steps of incStep, which is 11 positions, +/-500 in the example. The motor returns to its
        /// starting increment in finally.
        /// </summary>
        private static void ScanIncrements(IDeviceControl dc, uint indexModule, uint indexModuleNir, uint indexMuxMirror,
                                           out List<SpectrometerDeviceBase.PosResult> resultList, out int pixel4Max, out int incMax)
        {
            int incCBefore = dc.GetCurrentIncrement(indexMuxMirror);
            try
            {
                incMax = dc.GetMaxIncrement(indexMuxMirror);
                int halfInc = incMax / 2;

                int incStep = incMax / 360;
                int induMlplr = 5;
                int inc = induMlplr * incStep;

                resultList = new List<SpectrometerDeviceBase.PosResult>();
                double maxY = 0;
                pixel4Max = -1;
                int j = -1;
                for (int i = -halfInc; i <= halfInc; i += inc)
                {
                    dc.DriveToIncrement(indexMuxMirror, i);
                    dc.StartMeasurement(indexModule);
                    // The NIR module is started only when it is a different module; otherwise
                    // ValuesNir stays null for every position.
                    if (indexModule != indexModuleNir)
                        dc.StartMeasurement(indexModuleNir);

                    double[] values = null;
                    double[] valuesNir = null;
                    while (values == null)
                    {
                        Thread.Sleep(20);
                        values = dc.GetMeasurementResult(indexModule);
                    }
                    if (indexModule != indexModuleNir)
                    {
                        while (valuesNir == null)
                        {
                            Thread.Sleep(20);
                            valuesNir = dc.GetMeasurementResult(indexModuleNir);
                        }
                    }

                    resultList.Add(new SpectrometerDeviceBase.PosResult
                    {
                        Increment = i,
                        Values = values,
                        ValuesNir = valuesNir
                    });
                }

                // Only VIS values decide the peak. The strict comparison keeps the first position
                // on ties, and pixel4Max is the pixel of that maximum within its spectrum.
                for (int i = 0; i < resultList.Count; i++)
                {
                    SpectrometerDeviceBase.PosResult val = resultList[i];
                    double max = val.Values.Max();
                    if (max > maxY)
                    {
                        maxY = max;
                        pixel4Max = Array.IndexOf(val.Values, max);
                        j = i;
                    }
                }

                DeviceCtrlBase dcb = (dc as DeviceCtrlBase);
                double adcMax = dcb.GetModule(indexModule).AdcMax;
                double adcMin = dcb.GetModule(indexModule).AdcMin;
                // Accepted range for the peak, relative to the ADC span. With AdcMin 0 and AdcMax
                // 65535 the maximum must lie between 13107 and 62258.25; otherwise the scan is
                // aborted with DataServiceException.
                double minLimit = 0.2 * (adcMax - adcMin) + adcMin;
                double maxLimit = 0.95 * (adcMax - adcMin) + adcMin;

                if (maxY < minLimit || maxY > maxLimit)
                {
                    throw new DataServiceException(string.Format("Maximum {0:F2} outside of range {1:F2}-{2:F2}", maxY, minLimit, maxLimit));
                }
                var newResult = resultList[j];
                var prevResult = j - 1 >= 0 ? resultList[j - 1] : null;
                var nextResult = j + 1 < resultList.Count ? resultList[j + 1] : null;

                int signInc = newResult.Increment;


                // The motor is zeroed before the fine pass, which then drives to absolute
                // increments around signInc.
                dc.FindZeroIncrement(indexMuxMirror);

                for (int im = -induMlplr; im <= induMlplr; im++)
                {
                    int i = signInc + im * incStep;
                    dc.DriveToIncrement(indexMuxMirror, i);
                    dc.StartMeasurement(indexModule);
                    if (indexModule != indexModuleNir)
                        dc.StartMeasurement(indexModuleNir);
                    double[] values = null;
                    double[] valuesNir = null;
                    while (values == null)
                    {
                        Thread.Sleep(20);
                        values = dc.GetMeasurementResult(indexModule);
                    }
                    if (indexModule != indexModuleNir)
                    {
                        while (valuesNir == null)
                        {
                            Thread.Sleep(20);
                            valuesNir = dc.GetMeasurementResult(indexModuleNir);
                        }
                    }
                    // The coarse step equals 5 * incStep, so the coarse peak and its two
                    // neighbours sit exactly at im = 0 and im = +/-5. Those coarse entries are
                    // removed as their fine counterparts are added, so no increment appears twice
                    // in resultList.
                    if (im == 0)
                        resultList.Remove(newResult);
                    else if (im == induMlplr && nextResult != null)
                        resultList.Remove(nextResult);
                    else if (im == -induMlplr && prevResult != null)
                        resultList.Remove(prevResult);
                    resultList.Add(new SpectrometerDeviceBase.PosResult
                    {
                        Increment = i,
                        Values = values,
                        ValuesNir = valuesNir
                    });
                }
            }
            finally
            {
                dc.DriveToIncrement(indexMuxMirror, incCBefore);
            }
        }

        /// <summary>
        /// Builds a section through the scans at pixel pixel4Max: X holds the sorted increments, Y
        /// the VIS value at that pixel for each increment. The peak is refined with a parabola
        /// through the highest point and its two neighbours: peakX = x0 + (x+ - x-)(y+ - y-) /
        /// (4(2y0 - y- - y+)) and peakY = y0 + (y+ - y-)^2 / (8(2y0 - y- - y+)). Example: x
        /// 900/1000/1100 and y 80/100/90 give 1016.67 and 100.42. When the denominator is 0, the
        /// highest point itself is used, with its X rounded up.
        /// </summary>
        private static void EvaluatePeakPosition(List<SpectrometerDeviceBase.PosResult> resultList, int pixel4Max, out double peakX, out double peakY, out double[] sectX, out double[] sectY)
        {
            List<int> listIncrement = resultList.Select(rrr => rrr.Increment).ToList();
            listIncrement.Sort();
            sectX = new double[listIncrement.Count];
            sectY = new double[listIncrement.Count];
            for (int i = 0; i < resultList.Count; i++)
            {
                sectX[i] = listIncrement[i];
                sectY[i] = resultList.Where(rrr => rrr.Increment == listIncrement[i]).Select(rrr => rrr.Values[pixel4Max]).FirstOrDefault();
            }

            double max = sectY.Max();
            var maxPix = Array.IndexOf(sectY, max) - 1;
            peakX = (int)System.Math.Ceiling(sectX[maxPix + 1]);
            peakY = sectY[maxPix + 1];
            double div = 2.0 * sectY[maxPix + 1];
            div -= sectY[maxPix];
            div -= sectY[maxPix + 2];
            if (div != 0.0)
            {
                div *= 4.0;
                double plus = sectY[maxPix + 2];
                plus -= sectY[maxPix];
                plus /= div;

                div = sectX[maxPix + 2];
                div -= sectX[maxPix];
                div *= plus;
                div += sectX[maxPix + 1];
                peakX = div;

                div = sectY[maxPix + 2];
                div -= sectY[maxPix];
                div *= plus;
                div /= 2.0;
                div += sectY[maxPix + 1];
                peakY = div;
            }
        }

        /// <summary>
        /// Shifts the bright increment by tol = incMax * 110 / 360 towards the opposite sign and
        /// keeps the result at least incTol away from zero. With incMax 36000 (tol 11000) and
        /// incTol 10: bright -3000 gives 8000, 8029 gives -2971, 500 gives -10500, and 10995 gives
        /// -10. A bright value at or beyond -11000 gives 10; at or beyond 11000 it gives -10.
        /// </summary>
        private static int CalculateDarkIncrement(int brightIncrement, int incMax, int incTol)
        {
            double tol = incMax * 110;
            tol /= 360.0;
            if (brightIncrement <= -tol)
                return incTol;
            if (brightIncrement >= tol)
                return -incTol;
            if (brightIncrement <= 0)
                return (int)System.Math.Max(System.Math.Ceiling(brightIncrement + tol), incTol);
            return (int)System.Math.Min(System.Math.Floor(brightIncrement - tol), -incTol);
        }

        /// <summary>
        /// Rounds the fitted peak up to an integer and enforces a magnitude of at least incTol. For
        /// example, 1016.67 gives 1017 and 3.2 gives 10, while -0.5 rounds to 0, which is not
        /// positive and so gives -10.
        /// </summary>
        private static int CalculateBrightIncrement(double brightIncrement, int incTol = 10)
        {
            int val = (int)System.Math.Ceiling(brightIncrement);
            if (System.Math.Abs(val) >= incTol)
                return val;
            if (val > 0)
                return incTol;
            return -incTol;
        }

        #endregion

        #region calibration

        /// <summary>
        /// Selects lamp and mirror positions: Default uses lamp 0 with bright position 2 and dark
        /// 4, Spare uses lamp 1 with bright 1 and dark 3.
        /// </summary>
        enum LampMode
        {
            Default,
            Spare
        }

        #endregion

        #region DefaultLampAdjustment

        /// <summary>
        /// Both calibration actions pass parameter.Value as the service-mode flag, which turns on
        /// the extra confirmation dialogs and detail lines.
        /// </summary>
        [ComposableAction("DefaultLampCalibration", "://L/SCalibrate default lamp", "")]
        public ComposableActionResult DefaultLampAdjustment(ServiceModeActionParameter parameter) =>
            MirrorAdjustmentAndDistanceCalibration(parameter.Value, LampMode.Default);

        [ComposableAction("SpareLampCalibration", "://L/SCalibrate spare lamp", "")]
        public ComposableActionResult SpareLampAdjustment(ServiceModeActionParameter parameter) =>
            MirrorAdjustmentAndDistanceCalibration(parameter.Value, LampMode.Spare);

        /// <summary>
        /// Interactive calibration of one lamp profile. The other profiles are initialised once,
        /// the operator says whether the lamp was replaced, InitProfile activates this lamp's
        /// profile and settles the white certificate, and the unit is initialised. An optional
        /// mirror adjustment then stores new bright and dark increments, and an optional distance
        /// calibration fits and stores distance coefficients. Outside service mode both steps and
        /// both saves run without questions; in service mode each one is confirmed. IsSuccessful
        /// requires measurementSuccess, saveCompensation and saveIncrements all to be true.
        /// </summary>
        private ComposableActionResult MirrorAdjustmentAndDistanceCalibration(bool isInServiceMode, LampMode lampMode)
        {
            // The foreground window handle becomes the parent of the certificate file dialog that
            // InitProfile may open.
            var hwnd = Framework.Create<IWin32UiExtensions>().GetForegroundWindow();
            string messageAbort = @"Aborted by user or error. No changes were made.";
            string currentActiveProfile = lampMode == LampMode.Spare ? ReplacementProfileName : DefaultProfileName;
            string actionTitle = "Lamp calibration".Localize() + " (" + currentActiveProfile.Localize() + ")";

            string profileRelatedTitleMessage = GetProfileAndImportSettingsForOtherProfiles(lampMode);

            int result = SpectrometerDeviceBase.MsgBox("LampReplacement_Title".Localize(),
                "LampReplacement_Text".Localize(), MessageDialogStyle.Ok, 0,
                new[] { "Button_Yes".Localize(), "Button_No".Localize(), "Button_Cancel".Localize() });
            // The result is the chosen button's position: 0 is Yes (lamp replaced), 1 is No and 2
            // is Cancel. A negative value is handled like Cancel.
            if (result == 2 || result < 0)
            {
                return new ComposableActionResult(false, messageAbort.Localize(), "");
            }
            bool lampReplaced = result == 0;


            // A non-null result means InitProfile failed or was cancelled, and it is returned as
            // is. On null, mu, dc and the certificate copy are all set.
            ComposableActionResult resInit = InitProfile(profileRelatedTitleMessage, hwnd, actionTitle, out var mu, out var dc, out NamedByteData certificate);
            if (resInit != null)
            {
                return resInit;
            }

            DeviceCtrlBase dcBase = dc as DeviceCtrlBase;
            
            string serialNumber = "";

            // Perform profile related operations
            string message = string.Empty;
            string line;
            string messageNoLogging = string.Empty;
            List<string> filesToZip = new List<string>();
            bool measurementSuccess = false;

            // Initialises the unit with the compatibility check suspended only for the Init call.
            var checkProfileCompat = mu.CheckProfileCompatibility;
            mu.CheckProfileCompatibility = false;
            mu.Init();
            mu.CheckProfileCompatibility = checkProfileCompat;

            result = SpectrometerDeviceBase.MsgBox("DeviceAdjustment_Title".Localize(),
                "DeviceAdjustment_Text".Localize(), MessageDialogStyle.Ok, 0,
                new[] { "Button_Continue".Localize(), "Button_Cancel".Localize() });
            // Any answer other than Continue de-initialises the unit and aborts before any
            // measurement or change.
            if (result != 0)
            {
                mu.DeInit();
                return new ComposableActionResult(false, messageAbort.Localize(), "");
            }



            var date = CalrefenDateTime.Now;
            bool saveIncrements = false;
            bool saveCompensation = false;
            try
            {
                uint indexModule = GetModule(dc, SpectralRange.VIS);
                uint indexModuleNir = GetModule(dc, SpectralRange.NIR);
                // Determine serial number
                serialNumber = mu.DeviceSerial;

                // The current device profile is zipped before any hardware change, so the old and
                // new profiles can be compared afterwards.
                SaveDeviceProfileInZip(filesToZip, $"SN{serialNumber}_OldDeviceProfile_{date:yyyyMMdd-HHmmss}.oscx");

                #region adjustment

                // Outside service mode the mirror adjustment always runs. In service mode the
                // operator is asked, and only the first button (Yes) runs it.
                bool bMirrorAdjustment = !isInServiceMode || SpectrometerDeviceBase.MsgBox("Perform mirror adjustment ?".Localize(),
                        message, MessageDialogStyle.Ok, 1, new[] { "Button_Yes".Localize(), "Button_No".Localize() }) == 0;
                if (bMirrorAdjustment)
                {
                    uint indexMuxMinIncr = lampMode != LampMode.Spare ? (uint)4 : (uint)3;
                    uint indexMuxMaxIncr = lampMode != LampMode.Spare ? (uint)2 : (uint)1;
                    uint indexLamp = lampMode == LampMode.Spare ? (uint)1 : (uint)0;
                    // The lamp's operating hours are read first. When the operator reported a
                    // replaced lamp they are reset to 0, and both values go into the report.
                    var lamcs = dcBase.GetContinousLamp(indexLamp) as ILampOperatingHours;
                    var onTime = lamcs.GetPowerOnTimeInHours();
                    string sss = $"old powerontime in hours: {onTime}" + Environment.NewLine;
                    if (lampReplaced)
                    {
                        lamcs.SetPowerOnTimeInHours(0);
                        sss += "new powerontime in hours: 0" + Environment.NewLine;
                    }

                    // On a simulated tilt multiplexer the stored increments are not read, and the
                    // old-increments line is left out of the report.
                    bool isSimulated = (dc.GetMultiplexer(1) as SpectralMultiplexerBase)?.IsSimulated ?? false;

                    int? val1 = isSimulated ? null : new int?(dc.GetIncrementsForPosition(1, indexMuxMinIncr, false));
                    int? val2 = isSimulated ? null : new int?(dc.GetIncrementsForPosition(1, indexMuxMaxIncr, false));
                    double integTimeMs = 20;
                    uint average = 5;
                    // Runs one mirror pass for the chosen lamp with 20 ms and average 5. An
                    // exception skips to the catch below and ends the calibration.
                    measurementSuccess = DetermineIncrements(dc, lampMode, integTimeMs, average, 1, out var results,
                        out var pixel4Max, out var newDarkIncrement, out var newBrightIncrement, out var peakY, out var sectX, out var sectY, mu.ReferenceVerification);

                    var module = dcBase.GetModule(indexModule);
                    // A simulated run returns an empty scan list, so no scan files are written.
                    if (results.Count > 0)
                    {
                        string file = WriteScanAsAspectFile(results, module.WavelengthArray, currentActiveProfile, module.ModuleSerial, average, integTimeMs, date);
                        if (!string.IsNullOrWhiteSpace(file))
                        {
                            filesToZip.Add(file);
                        }

                        if (indexModule != indexModuleNir)
                        {
                            var module2 = dcBase.GetModule(indexModuleNir);
                            file = WriteScanAsAspectFile(results, module2.WavelengthArray, currentActiveProfile, module2.ModuleSerial, average, integTimeMs, date, true);
                            if (!string.IsNullOrWhiteSpace(file))
                            {
                                filesToZip.Add(file);
                            }
                        }
                    }

                    if (measurementSuccess)
                    {
                        line = $"dark=Position {indexMuxMinIncr} Motor 2, bright=Position {indexMuxMaxIncr} Motor 2, pixel={pixel4Max}, max={peakY:F1}:" + Environment.NewLine;
                        message += line;
                        if (isInServiceMode)
                            messageNoLogging += line;

                        line = $"new motor increments (dark; bright) = ({newDarkIncrement}; {newBrightIncrement})" + Environment.NewLine;
                        message += line;
                        if (isInServiceMode)
                            messageNoLogging += line;
                        if (sectX != null && sectY != null)
                        {
                            var filertmp = WriteSectionAsAspectFileToTempPath(sectX, sectY, average, integTimeMs, serialNumber, module.ModuleSerial, profileRelatedTitleMessage, message, pixel4Max, date);
                            if (!string.IsNullOrWhiteSpace(filertmp))
                                filesToZip.Add(filertmp);
                        }
                        if (!isSimulated)
                        {
                            line = $"old motor increments (dark; bright) = ({val1}; {val2})" + Environment.NewLine;
                            message += line;
                            if (isInServiceMode)
                                messageNoLogging += line;
                        }
                        message += sss;
                        if (isInServiceMode)
                            messageNoLogging += sss;
                        // Outside service mode the increments are saved without asking. Bright is
                        // written before dark, and only the dark call passes true as its fourth
                        // argument.
                        saveIncrements = !isInServiceMode || SpectrometerDeviceBase.MsgBox("Save new increments on hardware ?".Localize(), message, MessageDialogStyle.Ok, 1,
                            new[] { "Button_Yes".Localize(), "Button_No".Localize() }) == 0;
                        if (saveIncrements)
                        {
                            dc.SaveIncrementsForPosition(1, indexMuxMaxIncr, newBrightIncrement, false, false);
                            dc.SaveIncrementsForPosition(1, indexMuxMinIncr, newDarkIncrement, true, false);
                            line = "Increments stored on device.".Localize();
                        }
                        else
                        {
                            line = messageAbort.Localize() + Environment.NewLine;
                        }

                        message += line;
                        messageNoLogging += line;
                    }
                }

                #endregion

                // Distance calibration runs only if the mirror step succeeded or was skipped, and
                // in service mode only after the operator confirms it.
                if ((measurementSuccess || !bMirrorAdjustment) && (!isInServiceMode ||
                    SpectrometerDeviceBase.MsgBox("Perform distance calibration ?".Localize(),
                        message, MessageDialogStyle.Ok, 1, new[] { "Button_Yes".Localize(), "Button_No".Localize() }) == 0))
                {
                    // After a mirror step the report text gets a blank line, while the returned
                    // text gets a dashed separator.
                    if (bMirrorAdjustment)
                    {
                        message += Environment.NewLine;
                        messageNoLogging += "----------------------------------------" + Environment.NewLine;
                    }

                    #region dist calib
                    // Measures the reflection at twelve distances and derives the distance
                    // coefficients. On failure its message is reported and nothing is saved.
                    var res = AdjustForProfileLamp(mu, ref serialNumber, profileRelatedTitleMessage, actionTitle, messageAbort, out List<DistanceData> results,
                        out DistanceResult calibResult, filesToZip, isInServiceMode, date);
                    measurementSuccess = res.IsSuccessful;
                    if (measurementSuccess)
                    {
                        // Each EvaluateMaxDiff call overwrites valuesCompensated in every
                        // DistanceData, so the V1 file must be written before the V2 evaluation
                        // runs.
                        double maxDiffV1 = EvaluateMaxDiff(results, calibResult, mu.MergeWavelength, false, out var diffsV1);

                        string file = WriteCompensatedDistancesAsAspectFile(mu, results, serialNumber, profileRelatedTitleMessage, date, false);
                        filesToZip.Add(file);

                        double maxDiffV2 = EvaluateMaxDiff(results, calibResult, mu.MergeWavelength, true, out var diffsV2);

                        string file2 = WriteCompensatedDistancesAsAspectFile(mu, results, serialNumber, profileRelatedTitleMessage, date, true);
                        filesToZip.Add(file2);

                        line = profileRelatedTitleMessage + ": distance coefficients" + Environment.NewLine;
                        // FormatDlgLine prints each coefficient array on its own line in exponent
                        // notation.
                        line += FormatDlgLine("P =", calibResult.p);
                        line += FormatDlgLine("M =", calibResult.m);
                        line += FormatDlgLine("N =", calibResult.n);
                        line += FormatDlgLine("Q_V2 =", calibResult.qV2);
                        line += FormatDlgLine("M_V2 =", calibResult.mV2);
                        line += FormatDlgLine("N_V2 =", calibResult.nV2);
                        line += FormatDlgLine("A =", calibResult.a);
                        line += FormatDlgLine("B =", calibResult.b);
                        // NIR coefficients are listed only when they have as many entries as the
                        // V2 ones; a null array counts as length 0.
                        if ((calibResult.qNir?.Length ?? 0) == calibResult.qV2.Length)
                            line += FormatDlgLine("Q_NIR =", calibResult.qNir);
                        if ((calibResult.mNir?.Length ?? 0) == calibResult.mV2.Length)
                            line += FormatDlgLine("M_NIR =", calibResult.mNir);
                        if ((calibResult.nNir?.Length ?? 0) == calibResult.nV2.Length)
                            line += FormatDlgLine("N_NIR =", calibResult.nNir);

                        // The differences are reflectance fractions, shown as %R with three
                        // decimals in invariant culture; for example, 0.0123 prints as 1.230.
                        line += FormattableString.Invariant($"maximum difference in %R (V1/V2): {maxDiffV1 * 100:F3} / {maxDiffV2 * 100:F3}{Environment.NewLine}");
                        message += line;
                        if (isInServiceMode)
                            messageNoLogging += line;

                        string file3 = CreateAspectFileWithRfbAndDistanceInTempPath(calibResult, serialNumber, date);
                        filesToZip.Add(file3);

                        // The calibration passes when either variant stays below 5 %. V1 0.062
                        // with V2 0.031 passes. V1 0.062 with V2 0.055 fails, and the error
                        // message quotes the smaller value, 5.5.
                        double tol = 0.05;//< 5%
                        measurementSuccess = maxDiffV1 < tol || maxDiffV2 < tol;
                        if (!measurementSuccess)
                        {
                            line = string.Format("ErrorLampCalib{0}{1}".Localize(),
                                System.Math.Min(maxDiffV1, maxDiffV2) * 100, tol * 100) + Environment.NewLine;
                            message += line;
                            messageNoLogging += line;
                            line = @"(v1 in %: " + string.Join(@" / ", diffsV1.Select(x => (x * 100).ToString("F3", CultureInfo.InvariantCulture))) + @")" + Environment.NewLine;
                            message += line;
                            if (isInServiceMode)
                                messageNoLogging += line;
                            line = @"(v2 in %: " + string.Join(@" / ", diffsV2.Select(x => (x * 100).ToString("F3", CultureInfo.InvariantCulture))) + @")" + Environment.NewLine;
                            message += line;
                            if (isInServiceMode)
                                messageNoLogging += line;
                        }
                        else
                        {
                            // Saving stores the Rfb file as the unit's RfbCertificateData and
                            // de-initialises the unit before SaveDeviceCfgToHw writes the
                            // configuration. The new profile is zipped only when that save
                            // succeeds.
                            saveCompensation = !isInServiceMode || SpectrometerDeviceBase.MsgBox("Save distance compensation on hardware ?".Localize(),
                                message, MessageDialogStyle.Ok, 1, new[] { "Button_Yes".Localize(), "Button_No".Localize() }) == 0;
                            if (saveCompensation)
                            {
                                (mu as IReflectionMeasurementUnit).RfbCertificateData = NamedByteData.Load(file3);
                                mu.DeInit();
                                ComposableActionResult resL = SpectrometerDeviceBase.SaveDeviceCfgToHw(this, false, "");
                                if (resL.IsSuccessful)
                                {
                                    SaveDeviceProfileInZip(filesToZip, $"SN{serialNumber}_NewDeviceProfile_{date:yyyyMMdd-HHmmss}.oscx");
                                    line = "Distance compensation stored on device.".Localize();
                                }
                                else
                                {
                                    line = resL.Message;
                                }
                                line += Environment.NewLine;
                            }
                            else
                            {
                                line = messageAbort.Localize() + Environment.NewLine;
                            }

                            message += line;
                            messageNoLogging += line;
                        }
                    }
                    else
                    {
                        line = res.Message + Environment.NewLine;
                        message += line;
                        messageNoLogging += line;
                    }

                    #endregion
                }
            }
            catch (Exception e)
            {
                // Any exception ends the calibration as unsuccessful. Its message is reported, and
                // the files gathered so far are still zipped below.
                measurementSuccess = false;
                line = e.Message + Environment.NewLine;
                message += line;
                messageNoLogging += line;
            }
            finally
            {
                // De-initialises the unit unless the compensation save already did so.
                if (mu.IsInitialized)
                    mu.DeInit();
            }


            // The full message, including lines hidden from the returned text, is saved as a text
            // file tagged with the profile name.
            string file5 = SpectrometerDeviceBase.WriteResultAsTextFile(serialNumber, message, date, profileRelatedTitleMessage);
            if (!string.IsNullOrWhiteSpace(file5))
                filesToZip.Add(file5);

            // The certificate copy taken by InitProfile is saved next to the results as
            // SN<serial>_WhiteCertificate_<certificate name> and added to the zip.
            string path = Path.Combine(Path.GetTempPath(), @"SN" + serialNumber + @"_WhiteCertificate_" + certificate.Name);
            certificate.Save(path);
            filesToZip.Add(path);

            // Zip name pattern: SN<serial>_<profile name>_<yyyyMMdd-HHmmss>.zip, saved in the
            // device data directory.
            string zipFileName = $"SN{serialNumber}_{currentActiveProfile}_{date:yyyyMMdd-HHmmss}.zip";
            var certificateNamed = ZipUtility.GetZipFileAsNamedByteData(zipFileName, filesToZip);
            // A null zip while there are files to pack is reported as an error and turns the
            // result into a failure.
            if (certificateNamed != null)
            {
                string filePath = Path.Combine(FileSystemUtility.GetDeviceDataDir(serialNumber), zipFileName);

                certificateNamed.Save(filePath);
                messageNoLogging += Environment.NewLine;
                messageNoLogging += string.Format("Results are saved under '{0}'".Localize(), filePath);
            }
            else if (filesToZip.Count > 0)
            {
                messageNoLogging += Environment.NewLine;
                messageNoLogging += string.Format("Error building zipped file".Localize());
                measurementSuccess = false;
            }

            if (measurementSuccess)
            {
                actionTitle = string.Format("LampCalibrationSuccess_Title{0}".Localize(), currentActiveProfile.Localize());
            }
            return new ComposableActionResult(measurementSuccess && saveCompensation && saveIncrements, actionTitle, messageNoLogging,
                true, null);
        }

        /// <summary>
        /// Picks the first active profile that belongs to lampMode and returns its name, or null if
        /// none matches. A profile belongs to Spare mode when its lower-cased name contains
        /// "spare", and to Default mode when it does not. Every other active profile is activated
        /// in turn, and its first spectral unit is initialised and de-initialised with the
        /// compatibility check suspended. Example: with "Default lamp" and "Spare lamp" in Spare
        /// mode, "Spare lamp" is returned after "Default lamp" has been cycled. ActiveProfile is
        /// left on the last profile cycled; InitProfile switches it afterwards.
        /// </summary>
        private string GetProfileAndImportSettingsForOtherProfiles(LampMode lampMode)
        {
            string profileToExclude = null;
            foreach (string profile in this.ActiveProfileList)
            {
                bool isSpareProfile = profile.ToLower().Contains("spare");
                if ((lampMode == LampMode.Spare && isSpareProfile) || (lampMode != LampMode.Spare && !isSpareProfile))
                {
                    profileToExclude = profile;
                    break;
                }
            }

            foreach (string profile in this.ActiveProfileList)
            {
                if (profile != profileToExclude)
                {
                    ActiveProfile = profile;
                    var mu = MeasurementUnits.OfType<ISpectralMeasurementUnit>().FirstOrDefault();
                    if (mu != null)
                    {
                        bool checkProfileS = mu.CheckProfileCompatibility;
                        mu.CheckProfileCompatibility = false;
                        mu.Init();
                        mu.CheckProfileCompatibility = checkProfileS;
                        mu.DeInit();
                    }
                }
            }

            return profileToExclude;
        }

        /// <summary>
        /// Activates destProfile and prepares its first spectral unit: the same hardware checks as
        /// MirrorAdjustment, then the white certificate. Without a certificate the operator must
        /// continue and pick a file; with one, Continue keeps it, Load replaces it and Cancel
        /// aborts. On success it returns null and sets certificate to a clone of the unit's
        /// certificate. Any other return is a failure result to pass back, with certificate left as
        /// an empty NamedByteData.
        /// </summary>
        private ComposableActionResult InitProfile(string destProfile, IntPtr hwnd, string actionTitle, out ISpectralMeasurementUnit mu,
            out IDeviceControl dc, out NamedByteData certificate)
        {
            certificate = new NamedByteData();

            ActiveProfile = destProfile;

            dc = null;
            mu = MeasurementUnits.OfType<ISpectralMeasurementUnit>().FirstOrDefault();
            if (mu == null)
            {
                return new ComposableActionResult(false, "Missing configured measurement unit".Localize(), "");
            }
            else if (!mu.IsEnabled)
            {
                return new ComposableActionResult(false, actionTitle, "Configured measurement unit is not enabled".Localize());
            }
            dc = DeviceCtrlBase.CreateDeviceCtrl(mu);

            if (dc.GetModuleNumb() < 1)
            {
                return new ComposableActionResult(false, "Missing configured module".Localize(), "VIS and NIR module are required.".Localize());
            }
            else if (dc.GetLampNumb() < 2)
            {
                return new ComposableActionResult(false, "Missing configured lamp".Localize(), "Default and spare lamp are required".Localize());
            }
            else if (dc.GetMotorNumb() < 2)
            {
                return new ComposableActionResult(false, "Missing configured multiplexer".Localize(), "Tilt mirror and internal maximum reference are controlled by separate motors".Localize());
            }

            var refU = mu as IReflectionMeasurementUnit;

            bool loadCertificate;
            if (!NamedByteData.HasData(refU.MaximumCertificateData))
            {
                if (SpectrometerDeviceBase.MsgBox("MissingWhiteCertificate_Title".Localize(), "MissingWhiteCertificate_Text".Localize(), MessageDialogStyle.Ok, 0,
                        new[] { "Button_Continue".Localize(), "Button_Cancel".Localize() }) != 0)
                {
                    return new ComposableActionResult(false, "Aborted by user or error. No changes were made.".Localize(), "");
                }
                loadCertificate = true;
            }
            else
            {
                int result = SpectrometerDeviceBase.MsgBox("AlreadyLoadedWhiteCertificate_Title".Localize(),
                    string.Format("AlreadyLoadedWhiteCertificate_Text{0}".Localize(), Path.GetFileNameWithoutExtension(refU.MaximumCertificateData.Name)),
                    MessageDialogStyle.Ok, 0, new[] { "Button_Continue".Localize(), "Button_LoadCertificate".Localize(), "Button_Cancel".Localize() });
                if (result != 0 && result != 1)
                {
                    return new ComposableActionResult(false, "Aborted by user or error. No changes were made.".Localize(), "");
                }
                loadCertificate = result == 1;
            }

            if (loadCertificate)
            {
                // The dialog filters with the SpectralFilesMask text and the "dat" extension. A
                // path that does not exist fails the calibration before the unit's certificate is
                // touched.
                string filePath = Framework
                    .Create<IWin32UiExtensions>().SelectFile("Select certificate file for maximum reference".Localize(),
                        "SpectralFilesMask".Localize(), null, "dat", true, hwnd);
                if (!CalrefenFile.Exists(filePath))
                {
                    return new ComposableActionResult(false, actionTitle, "Missing configured maximum certificate (white standard)".Localize());
                }
                else
                {
                    refU.MaximumCertificateData = NamedByteData.Load(filePath);
                }
            }
            certificate = (NamedByteData)refU.MaximumCertificateData.Clone();
            return null;
        }

        /// <summary>
        /// Appends each value after the prefix as an exponent string ending in a semicolon,
        /// left-padded to 15 characters, then a newline. Example: prefix "P =" with 0.0123 and
        /// -4.5E-05 gives "P =   1.23000E-02;  -4.50000E-05;".
        /// </summary>
        public static string FormatDlgLine(string prefix, double[] values)
        {
            StringBuilder sb = new StringBuilder(prefix);
            foreach (double val in values)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, $"{val:0.00000E+00};".PadLeft(15));
            }

            sb.Append(Environment.NewLine);
            return sb.ToString();
        }

        /// <summary>
        /// Copies the current device profile into the temp directory under the given name,
        /// replacing any existing file of that name, and adds it to the zip list. With no profile
        /// data, nothing is added.
        /// </summary>
        private void SaveDeviceProfileInZip(List<string> filesToZip, string fileNameWithoutPath)
        {
            if (NamedByteData.HasData(DeviceProfile))
            {
                //save old/new clone of profile for reference diagnosis
                string file = Path.Combine(Path.GetTempPath(), fileNameWithoutPath);
                if (CalrefenFile.Exists(file))
                    CalrefenFile.Delete(file);

                DeviceProfile.Save(file);
                filesToZip.Add(file);
            }
        }

        /// <summary>
        /// Per-distance record, filled in stages. MeasureReflection sets distanceZ,
        /// valuesReflection and extendedInfo; CalcFinDistanceResult sets valuesF and valueFint;
        /// CalcPinDistanceResult sets valueFintFromP; CalcFspekInDistanceResult sets valuesFspek;
        /// EvaluateMaxDiff sets valuesCompensated. The static members are shared by every instance
        /// and call. a1 to Rfb0 are constants, while waves and certificateR hold the wavelength
        /// grid and the interpolated certificate of the current calibration.
        /// </summary>
        public class DistanceData
        {
            public double distanceZ;
            public double[] valuesReflection;
            public double[] valuesF;
            public double valueFint;
            public double valueFintFromP;
            public double[] valuesFspek;
            public SpectrumInformation extendedInfo;
            public double[] valuesCompensated;
            public static readonly double a1 = 0;
            public static readonly double a2 = 0;
            /// <summary>
            /// b1 and b2 shape zf = Rfb0 / (1 + z(b1 + z*b2)) in CalcFinDistanceResult: z = 0 gives
            /// 0.108, and z = 100 gives 0.108 / 14, about 0.00771.
            /// </summary>
            public static readonly double b1 = 0.03;
            public static readonly double b2 = 0.001;
            public static readonly double Rfb0 = 0.108;
            public static double[] waves;
            public static double[] certificateR;
        }

        /// <summary>
        /// Coefficients of one distance calibration. a and b copy the DistanceData constants, p
        /// comes from CalcPinDistanceResult, m and n from the order-1 fit, and the V2 and NIR sets
        /// from order-2 fits. Both AssignV1Result and AssignV2Result write wavesForQs, so after
        /// AdjustForProfileLamp it holds the V2 grid. v1Qs and v2Qs keep the raw per-wavelength
        /// coefficients.
        /// </summary>
        public class DistanceResult
        {
            public double[] a;
            public double[] b;
            public double[] p;
            public double[] q;
            public double[] m;
            public double[] n;
            public double rfb0;
            public string profile;

            public double[] qV2;
            public double[] mV2;
            public double[] nV2;

            public double[] wavesForQs;
            public double[][] v1Qs;
            public double[][] v2Qs;

            public double[] qNir;
            public double[] mNir;
            public double[] nNir;

            public double[] wavesForQsNir;
            public double[][] QsNir;
        }

        /// <summary>
        /// Formats name=value&lt;sep&gt;value&lt;sep&gt; followed by the line separator, with
        /// invariant-culture numbers. It uses the first element of
        /// MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR between values. Example: P with 0.001 and
        /// -2E-06 gives "P=0.001&lt;sep&gt;-2E-06&lt;sep&gt;" plus the line separator.
        /// </summary>
        private static string BuildCoefficientsLine(string name, double[] coefficients)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(name + "=");
            foreach (double cc in coefficients)
            {
                sb.Append($"{cc.ToString(CultureInfo.InvariantCulture)}{MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR.FirstOrDefault()}");
            }

            sb.Append(MyExtension.NOTES_LINE_SEPERATOR);
            return sb.ToString();
        }

        /// <summary>
        /// Writes the Rfb file that the compensation save loads into the unit: 144 points from 290
        /// to 1720 nm in 10 nm steps, all equal to rfb0, with the coefficient lines in the extended
        /// note. NIR lines are added only when their length matches the V2 arrays. The file is
        /// SN&lt;serial&gt;_Rfb &lt;profile&gt;_&lt;timestamp&gt;.dat in the temp directory.
        /// </summary>
        private static string CreateAspectFileWithRfbAndDistanceInTempPath(DistanceResult res, string deviceSerial, DateTime date)
        {
            double[] waves = new double[144];
            double[] values = new double[waves.Length];
            double wave = 290;
            for (int i = 0; i < waves.Length; i++)
            {
                waves[i] = wave;
                values[i] = res.rfb0;
                wave += 10;
            }

            StringBuilder extendedNote = new StringBuilder();
            extendedNote.Append(BuildCoefficientsLine("P", res.p));
            extendedNote.Append(BuildCoefficientsLine("A", res.a));
            extendedNote.Append(BuildCoefficientsLine("B", res.b));
            extendedNote.Append(BuildCoefficientsLine("M", res.m));
            extendedNote.Append(BuildCoefficientsLine("N", res.n));
            extendedNote.Append(BuildCoefficientsLine("Q_V2", res.qV2));
            extendedNote.Append(BuildCoefficientsLine("M_V2", res.mV2));
            extendedNote.Append(BuildCoefficientsLine("N_V2", res.nV2));
            if ((res.qNir?.Length ?? 0) == res.qV2.Length)
                extendedNote.Append(BuildCoefficientsLine("Q_NIR", res.qNir));
            if ((res.mNir?.Length ?? 0) == res.mV2.Length)
                extendedNote.Append(BuildCoefficientsLine("M_NIR", res.mNir));
            if ((res.nNir?.Length ?? 0) == res.nV2.Length)
                extendedNote.Append(BuildCoefficientsLine("N_NIR", res.nNir));

            return SpectrometerDeviceBase.WriteAspectFile(Path.Combine(Path.GetTempPath(), string.Format("SN{0}_Rfb {1}_{2:yyyyMMdd-HHmmss}.dat", deviceSerial, res.profile, date)),
                waves, values, 0, 0, deviceSerial, "", "", extendedNote.ToString(), date, System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// Runs the referencing and distance measurements for one profile together with the
        /// operator. It requires a reflection unit with a white certificate and records white,
        /// black and internal references, each of which must end Reference_Ok. It then asks the
        /// operator to place the sample at each nominal distance. The changed verification settings
        /// and beam state are restored in finally, along with the compatibility flag and
        /// initialisation state. Only a complete run saves the references.
        /// </summary>
        private static ComposableActionResult MeasureReflection(ISpectralMeasurementUnit mu, ref string deviceSerial, string profile,
            uint average, string actionTitle, string abortMsg, out List<DistanceData> listData,
            ref double? integTimeMs, ref double? integTimeMsNir,
            bool isInServiceMode, List<string> filesToZip, DateTime date)
        {
            listData = new List<DistanceData>();
            bool? verifyIntegTime = null;
            double? critiIntegTime = null;
            MeasuringBeamState? measBeamDef = null;
            bool wasInit = mu.IsInitialized;
            bool checkCompat = mu.CheckProfileCompatibility;

            try
            {
                // execute the following without profile compatibility check
                if (!wasInit)
                {
                    mu.CheckProfileCompatibility = false;
                    mu.Init();
                    mu.CheckProfileCompatibility = checkCompat;
                }

                // deviceSerial is filled from the unit only when the caller passed null; an
                // existing value is kept.
                if (deviceSerial == null)
                {
                    deviceSerial = mu.DeviceSerial;
                }

                if (!(mu is IReflectionMeasurementUnit refU) || !NamedByteData.HasData(refU.MaximumCertificateData))
                {
                    return new ComposableActionResult(false, profile, "Missing configured maximum certificate (white standard)".Localize());
                }


                // The original values are captured before they are overwritten, and finally
                // restores only what was captured. An early return above therefore leaves them
                // untouched.
                verifyIntegTime = mu.ReferenceVerification.VerifyIntegrationTime;
                critiIntegTime = mu.ReferenceVerification.CriticalIntegrationTime;
                measBeamDef = mu.DefaultMeasuringBeamState;

                var param = mu.GetUnitParameter() as SpectralUnitParameter;
                param.OperationBehaviour = SpectralOperationBehavior.SampleMeasurementBehaviour;

                foreach (SpectrumSourceParameter mod in param.ModuleParameters)
                {
                    // Every module's average is set to 10 for this run.
                    mod.Average.Value = 10;
                }

                mu.SetUnitParameter(param);
                // While measuring, integration time verification is enforced with critical value
                // 100, and the measuring beam defaults to off.
                mu.ReferenceVerification.VerifyIntegrationTime = true;
                mu.ReferenceVerification.CriticalIntegrationTime = 100;
                mu.DefaultMeasuringBeamState = MeasuringBeamState.Off;
                mu.ClearReferences();
                // The referencing service works on this single unit. It is always de-initialised
                // and disposed in finally, including on the cancel returns.
                var resService = new CalrefenReferencingService("ReferencingService", new[] { mu });
                try
                {
                    resService.Init();
                    mu.ClearReferences();

                    if (SpectrometerDeviceBase.MsgBox("PrepareWhite_Title".Localize(),
                        "PrepareWhite_Text".Localize(), MessageDialogStyle.Ok, 0,
                        new[] { "Button_Continue".Localize(), "Button_Cancel".Localize() }) != 0)
                    {
                        return new ComposableActionResult(false, actionTitle, abortMsg.Localize());
                    }
                    // External maximum (white) comes first, then external minimum (black), then
                    // internal reference. Each must finish with Reference_Ok or the calibration stops.
                    var res = resService.ExternalMaximumReference().First() as SpectralReferenceMeasurementResult;
                    if (res == null || res.StatusFlags != CALREFEN.Driver.Constants.ReferenceStatusFlags.Reference_Ok)
                    {
                        return new ComposableActionResult(false, actionTitle, res.DetailedError.Localize());
                    }

                    if (SpectrometerDeviceBase.MsgBox("PrepareBlack_Title".Localize(),
                        "PrepareBlack_Text".Localize(), MessageDialogStyle.Ok, 0,
                        new[] { "Button_Continue".Localize(), "Button_Cancel".Localize() }) != 0)
                    {
                        return new ComposableActionResult(false, actionTitle, abortMsg.Localize());
                    }
                    var res2 = resService.ExternalMinimumReference().First() as SpectralReferenceMeasurementResult;
                    
                    if (res2 == null || res2.StatusFlags != CALREFEN.Driver.Constants.ReferenceStatusFlags.Reference_Ok)
                    {
                        return new ComposableActionResult(false, actionTitle, res2.DetailedError.Localize());
                    }
                    var res3 = resService.InternalReference().First() as SpectralReferenceMeasurementResult;
                    if (res3 == null || res3.StatusFlags != CALREFEN.Driver.Constants.ReferenceStatusFlags.Reference_Ok)
                    {
                        return new ComposableActionResult(false, actionTitle, res3.DetailedError.Localize());
                    }
                }
                finally
                {
                    resService.DeInit();
                    resService.Dispose();
                }

                // When the unit is a SpectralMeasurementUnitBase, merged reference files for dark,
                // external maximum and external minimum are written from its current references
                // and zipped.
                if (mu is SpectralMeasurementUnitBase smu)
                {
                    var refss = smu.GetReferences().ToList();
                    string tmpPath = Path.GetTempPath();
                    string file = Path.Combine(tmpPath,
                        $"SN{deviceSerial}_Dark_{date:yyyyMMdd-HHmmss}.dat");
                    smu.SaveReferenceAsMergedAspectFile(SpectralOperationBehavior.DarkMeasurementBehaviour, file, refss);
                    filesToZip.Add(file);
                    file = Path.Combine(tmpPath,
                        $"SN{deviceSerial}_ExternMax_{date:yyyyMMdd-HHmmss}.dat");
                    smu.SaveReferenceAsMergedAspectFile(SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour, file, refss);
                    filesToZip.Add(file);
                    file = Path.Combine(tmpPath,
                        $"SN{deviceSerial}_ExternMin_{date:yyyyMMdd-HHmmss}.dat");
                    smu.SaveReferenceAsMergedAspectFile(SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour, file, refss);
                    filesToZip.Add(file);
                }

                // Straylight compensation variants are requested and then masked out again with
                // ~straylightCompensations, so the distance spectra are taken without straylight correction.
                ModuleCompensationFlags straylightCompensations = ModuleCompensationFlags.StraylightDiffuse | ModuleCompensationFlags.Matrix;

                // Resulting set: RevisionPixelCompensated, WavelengthShift,
                // MeasurementVerification, Nonlinearity, AdditionalCorrection and Normalized.
                mu.RequestedCompensations =
                    (ModuleCompensationFlags.RevisionPixelCompensated | ModuleCompensationFlags.WavelengthShift |
                     ModuleCompensationFlags.MeasurementVerification | ModuleCompensationFlags.Nonlinearity |
                     ModuleCompensationFlags.StraylightDiffuse | ModuleCompensationFlags.Matrix |
                     ModuleCompensationFlags.AdditionalCorrection |
                     ModuleCompensationFlags.Normalized) & ~straylightCompensations;
                mu.ResultMode = ModuleResultFlags.None;

                double lastZ = 0;
                double lastDistance = 0;
                int iPos = 1;
                // Nominal distances run from 0 to 600 mm in 50 mm steps with 50 skipped, which
                // gives 12 positions (0, 100, 150, ..., 600). iPos numbers them 1 to 12 for the
                // dialogs.
                for (int z = 0; z <= 600; z += 50)
                {
                    if (z != 50)
                    {
                        string title = string.Format("PreparePos_Title{0}".Localize(), iPos);
                        string info1;
                        if (iPos == 1)
                            info1 = "PreparePos1_Text".Localize();
                        else if (iPos == 2)
                            info1 = "PreparePos2_Text".Localize();
                        else
                            info1 = string.Format("PreparePos_Text{0}".Localize(), iPos);
                        // In service mode, each prompt after the first also shows the previous
                        // nominal distance and the distance the unit measured there.
                        if (isInServiceMode && z > 0)
                        {
                            info1 += Environment.NewLine;
                            info1 += string.Format("PreparePos_Append{0}{1}{2}".Localize(), profile, lastZ, lastDistance);
                        }

                        if (SpectrometerDeviceBase.MsgBox(title, info1, MessageDialogStyle.Ok, 0,
                                new[] { "Button_Continue".Localize(), "Button_Cancel".Localize() }) != 0)
                        {
                            return new ComposableActionResult(false, actionTitle, abortMsg.Localize());
                        }

                        Spectrum spectr;
                        bool positionOk;
                        // Each attempt reads an internal maximum and a dark spectrum before the
                        // sample spectrum, so a retry repeats all three. continue inside this
                        // do-while jumps to the loop test, and since positionOk is false the
                        // attempt is repeated.
                        do
                        {
                            var spUnitParam = mu.GetUnitParameter() as SpectralUnitParameter;
                            spUnitParam.OperationBehaviour = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern;
                            mu.SetUnitParameter(spUnitParam);
                            mu.Read().GetSpectralChannelDataArray();
                            spUnitParam = mu.GetUnitParameter() as SpectralUnitParameter;
                            spUnitParam.OperationBehaviour = SpectralOperationBehavior.DarkMeasurementBehaviour;
                            mu.SetUnitParameter(spUnitParam);
                            mu.Read().GetSpectralChannelDataArray();

                            spUnitParam = mu.GetUnitParameter() as SpectralUnitParameter;
                            spUnitParam.OperationBehaviour = SpectralOperationBehavior.SampleMeasurementBehaviour;
                            mu.SetUnitParameter(spUnitParam);

                            spectr = mu.Read().GetSpectralChannelDataArray().First().Data;
                            // An invalid spectrum aborts at once without a retry. Warning-limit
                            // violations add a hint about the raw signal limit.
                            if (spectr.ExtendedInfo.IsInvalid)
                            {
                                var title1 = string.Format("IncorrectMeasPos_Title{0}".Localize(), iPos);
                                var msg = spectr.ExtendedInfo.GetReasonsFromSpectrumFlags().Localize();
                                if ((spectr.ExtendedInfo.StatusFlags & (SpectralStatusFlags.Unsafe_UpperWarnLimitViolation | SpectralStatusFlags.Unsafe_LowerWarnLimitViolation)) != 0)
                                    msg += "\n" + "CheckUpperWarningLimitRawSignal".Localize();
                                SpectrometerDeviceBase.MsgBox(title1, msg, MessageDialogStyle.Ok | MessageDialogStyle.Error, 0, new[] { "Button_Ok".Localize() });
                                return new ComposableActionResult(false, actionTitle, title1);
                            }
                            // An unsafe spectrum can be ignored with the first button; any other
                            // choice aborts.
                            if (spectr.ExtendedInfo.IsUnsafe)
                            {
                                string errorTitle = string.Format("IncorrectMeasPos_Title{0}".Localize(), iPos);
                                string msg = spectr.ExtendedInfo.GetReasonsFromSpectrumFlags().Localize();
                                if (SpectrometerDeviceBase.MsgBox(errorTitle, msg, MessageDialogStyle.OkCancel, 0,
                                        new[] { "Button_Ignore".Localize(), "Button_Cancel".Localize() }) != 0)
                                {
                                    return new ComposableActionResult(false, actionTitle, errorTitle);
                                }
                            }

                            // A reading needs a measured distance. At z = 0 the distance is forced
                            // to 0 and accepted. Elsewhere it must be 0 or lie strictly between z
                            // - 35 and z + 15, for example 166 to 214 for z = 200.
                            positionOk = spectr.ExtendedInfo.DistanceInMm.HasValue;
                            if (positionOk)
                            {
                                if (z == 0)
                                    spectr.ExtendedInfo.DistanceInMm = 0;
                                int? distance = spectr.ExtendedInfo.DistanceInMm;
                                positionOk = distance == 0 || (z - 35 < distance && distance < z + 15);
                            }

                            if (!positionOk)
                            {
                                string errorTitle = string.Format("IncorrectMeasPos_Title{0}".Localize(), iPos);
                                string info2 = string.Format("IncorrectMeasPos_Text{0}{1}{2}".Localize(), spectr.ExtendedInfo.DistanceInMm, z, iPos);
                                if (SpectrometerDeviceBase.MsgBox(errorTitle, info2, MessageDialogStyle.OkCancel, 0,
                                        new[] { "Button_Retry".Localize(), "Button_Cancel".Localize() }) == 0) continue;
                                return new ComposableActionResult(false, actionTitle, errorTitle);
                            }

                            // The smallest spectrum value times 100 must reach 50. A minimum of
                            // 0.42 gives 42 and asks for a retry, which repeats the whole attempt.
                            double energy = spectr.Min * 100;
                            double minEnergy = 50;
                            positionOk = energy >= minEnergy;
                            if (!positionOk)
                            {
                                string errorTitle = string.Format("IncorrectMeasPos_Title{0}".Localize(), iPos);
                                string info2 = string.Format("IncorrectMeasEnergy_Text{0}{1}".Localize(), energy, minEnergy);
                                if (SpectrometerDeviceBase.MsgBox(errorTitle, info2, MessageDialogStyle.OkCancel, 0,
                                        new[] { "Button_Retry".Localize(), "Button_Cancel".Localize() }) != 0)
                                {
                                    return new ComposableActionResult(false, actionTitle, errorTitle);
                                }
                            }
                        } while (!positionOk);

                        // The stored distance is the measured one, not the nominal z.
                        var dataRes = new DistanceData
                        {
                            distanceZ = spectr.ExtendedInfo.DistanceInMm.Value,
                            valuesReflection = spectr.Data.First(),
                            extendedInfo = spectr.ExtendedInfo
                        };
                        // The first recorded spectrum's wavelength array becomes the shared
                        // DistanceData.waves grid when none is set yet.
                        if (DistanceData.waves == null)
                        {
                            DistanceData.waves = (double[])spectr.WavelengthArray;
                        }

                        listData.Add(dataRes);
                        lastZ = z;
                        lastDistance = dataRes.distanceZ;
                        iPos++;
                    }
                }

                // Integration times are returned through the ref parameters from the reflection
                // sources, NIR and other ranges separately. If several sources match, the last one
                // wins.
                foreach (var ss in mu.SpectrumSources)
                {
                    if (ss.SpectralType == SpectralMeasurementChannelType.Reflection)
                    {
                        if (ss.SpectralRange == SpectralRange.NIR)
                            integTimeMsNir = ss.IntegrationTimeMs;
                        else
                            integTimeMs = ss.IntegrationTimeMs;
                    }
                }

                // References are saved only when every position was measured.
                mu.SaveReferences();
                return new ComposableActionResult(true, actionTitle);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (verifyIntegTime.HasValue)
                    mu.ReferenceVerification.VerifyIntegrationTime = verifyIntegTime.Value;
                if (critiIntegTime.HasValue)
                    mu.ReferenceVerification.CriticalIntegrationTime = critiIntegTime.Value;
                if (measBeamDef.HasValue)
                    mu.DefaultMeasuringBeamState = measBeamDef.Value;
                // AntiSolarization runs on every exit path before the unit's settings and state
                // are restored.
                mu.AntiSolarization();

                mu.CheckProfileCompatibility = checkCompat;
                if (!wasInit)
                {
                    mu.DeInit();
                }
            }
        }

        /// <summary>
        /// For each position, computes F per wavelength as (R/C - R*zf) / (1 - C*Rfb0), where R is
        /// the measured reflection, C the interpolated certificate and zf = Rfb0 / (1 + z(b1 +
        /// z*b2)). It then averages F over 960 to 1650 nm, leaving out wavelengths strictly between
        /// 1300 and 1450 nm (0.01 nm tolerance). Example at z = 0: R 0.5 and C 0.98 give (0.5102 -
        /// 0.054) / 0.8942, about 0.5102. DistanceData.waves and certificateR must be set first.
        /// With no wavelength in the band, count stays 0 and valueFint becomes NaN.
        /// </summary>
        public static void CalcFinDistanceResult(List<DistanceData> listData, DistanceResult distanceResult)
        {
            double tol = 0.01;
            int waveLen = DistanceData.waves?.Length ?? 0;
            foreach (var dataRes in listData)
            {
                double zf = DistanceData.Rfb0 /
                            (1 + dataRes.distanceZ * (DistanceData.b1 + dataRes.distanceZ * DistanceData.b2));
                dataRes.valuesF ??= new double[waveLen];
                if (dataRes.valuesFspek == null)
                {
                    dataRes.valuesFspek = new double[waveLen];
                }

                int count = 0;
                for (int i = 0; i < dataRes.valuesF.Length; i++)
                {
                    double v = dataRes.valuesReflection[i];
                    double v1 = DistanceData.certificateR[i];
                    double v2 = DistanceData.Rfb0;
                    dataRes.valuesF[i] = (v / v1 - v * zf) / (1 - v1 * v2);
                    double w = DistanceData.waves[i];
                    if (w >= 960 - tol && w <= 1650 + tol && !(w > 1300 + tol && w < 1450 - tol))
                    {
                        dataRes.valueFint += dataRes.valuesF[i];
                        count++;
                    }
                }

                dataRes.valueFint /= count;
            }
        }

        /// <summary>
        /// Normalises each position's F by its fitted value: Fspek = F / valueFintFromP, for
        /// example 0.55 / 1.1 = 0.5. It must run after CalcPinDistanceResult; the first entry
        /// divides by 1.
        /// </summary>
        public static void CalcFspekInDistanceResult(List<DistanceData> listData, DistanceResult distanceResult)
        {
            foreach (var dataRes in listData)
            {
                for (int i = 0; i < dataRes.valuesF!.Length; i++)
                {
                    dataRes.valuesFspek![i] = dataRes.valuesF[i] / dataRes.valueFintFromP;
                }
            }
        }

        /// <summary>
        /// Fits the band-averaged F against distance for every position except the first (the z = 0
        /// one). CalcCoeff with order 4 models F - 1 = p0*z + p1*z^2 + p2*z^3 + p3*z^4 with no
        /// constant term. valueFintFromP is then evaluated with Horner's scheme as 1 + z(p0 + z(p1
        /// + z(p2 + z*p3))); for example, p = (0.001, 0, 0, 0) at z = 100 gives 1.1. The first
        /// entry gets 1, the model's value at z = 0.
        /// </summary>
        public static void CalcPinDistanceResult(List<DistanceData> listData, DistanceResult distanceResult)
        {
            int numb = listData.Count - 1;
            double[] yy = new double[numb];
            double[] zz = new double[numb];
            for (int i = 0; i < numb; i++)
            {
                var dataRes = listData[i + 1];
                zz[i] = dataRes.distanceZ;
                yy[i] = dataRes.valueFint;
            }

            distanceResult.p = CalcCoeff(zz, yy, 4);
            for (int i = 0; i < numb; i++)
            {
                var dataRes = listData[i + 1];
                dataRes.valueFintFromP = 0;
                for (int j = distanceResult.p.Length - 1; j >= 0; j--)
                {
                    dataRes.valueFintFromP *= dataRes.distanceZ;
                    dataRes.valueFintFromP += distanceResult.p[j];
                }

                dataRes.valueFintFromP *= dataRes.distanceZ;
                dataRes.valueFintFromP += 1;
            }

            listData[0].valueFintFromP = 1;
        }

        /// <summary>
        /// For every wavelength inside at least one limit range (default 400 to 945 nm, 0.01 nm
        /// tolerance), fits Fspek against distance with CalcCoeff of order + 1, skipping the first
        /// position; this gives order + 1 coefficients per wavelength. Each coefficient is then
        /// smoothed across wavelength by a MathNet polynomial fit of degree order, whose result
        /// lists the constant term first. For order 2 the result is three rows of three numbers. qs
        /// keeps the raw per-wavelength coefficients and wavesReduced the wavelengths used.
        /// </summary>
        public static double[][] CalcQmnFit(List<DistanceData> listData, int order, out double[] wavesReduced, out double[][] qs,
            List<(double fromWav, double toWav)> listLimits = null)
        {
            List<double> waves = new List<double>();
            List<double[]> qq = new List<double[]>();
            double tolerance = 0.01;

            int numb = listData.Count - 1;
            if (listLimits == null)
                listLimits = new List<(double fromWav, double toWav)> { (400, 945) };
            double[] zz = new double[numb];
            double[] yy = new double[numb];
            for (int k = 0; k < DistanceData.waves.Length; k++)
            {
                double wav = DistanceData.waves[k];
                // All(outside) is true only when the wavelength lies outside every range, so the
                // negation keeps wavelengths inside any one range.
                if (!listLimits.All(x => wav < x.fromWav - tolerance || wav > x.toWav + tolerance))
                {
                    waves.Add(wav);
                    for (int i = 0; i < numb; i++)
                    {
                        DistanceData dataRes = listData[i + 1];
                        zz[i] = dataRes.distanceZ;
                        yy[i] = dataRes.valuesFspek![k];
                    }

                    var q = CalcCoeff(zz, yy, order + 1);
                    qq.Add(q);
                }
            }

            var fits = new double[order + 1][];
            qs = new double[order + 1][];
            wavesReduced = waves.ToArray();
            for (int i = 0; i < order + 1; i++)
            {
                double[] xxx = qq.Select(x => x[i]).ToArray();
                qs[i] = xxx;
                fits[i] = Fit.Polynomial(wavesReduced, xxx, order, DirectRegressionMethod.QR);
            }

            return fits;
        }

        /// <summary>
        /// Row i holds the wavelength polynomial of distance coefficient i: n takes its constant
        /// term and m its linear term. Also records this fit's wavelengths and raw coefficients.
        /// </summary>
        public static void AssignV1Result(double[][] fits, DistanceResult distanceResult, double[] waves, double[][] qs)
        {
            int len = fits.GetLength(0);
            distanceResult.m = new double[len];
            distanceResult.n = new double[len];
            distanceResult.q = new double[len];
            for (int i = 0; i < len; i++)
            {
                distanceResult.n[i] = fits[i][0];
                distanceResult.m[i] = fits[i][1];
            }

            distanceResult.wavesForQs = waves;
            distanceResult.v1Qs = qs;
        }

        /// <summary>
        /// Same mapping for the order-2 fit, adding qV2 as the quadratic term. wavesForQs is
        /// overwritten with this fit's wavelengths.
        /// </summary>
        public static void AssignV2Result(double[][] fits, DistanceResult distanceResult, double[] waves, double[][] qs)
        {
            int len = fits.GetLength(0);
            distanceResult.nV2 = new double[len];
            distanceResult.mV2 = new double[len];
            distanceResult.qV2 = new double[len];
            for (int i = 0; i < len; i++)
            {
                distanceResult.nV2[i] = fits[i][0];
                distanceResult.mV2[i] = fits[i][1];
                distanceResult.qV2[i] = fits[i][2];
            }

            distanceResult.wavesForQs = waves;
            distanceResult.v2Qs = qs;
        }

        /// <summary>
        /// Same mapping as AssignV2Result, but into the NIR fields, which keep their own wavelength
        /// grid.
        /// </summary>
        public static void AssignNirResult(double[][] fits, DistanceResult distanceResult, double[] waves, double[][] qs)
        {
            int len = fits.GetLength(0);
            distanceResult.nNir = new double[len];
            distanceResult.mNir = new double[len];
            distanceResult.qNir = new double[len];
            for (int i = 0; i < len; i++)
            {
                distanceResult.nNir[i] = fits[i][0];
                distanceResult.mNir[i] = fits[i][1];
                distanceResult.qNir[i] = fits[i][2];
            }

            distanceResult.wavesForQsNir = waves;
            distanceResult.QsNir = qs;
        }

        /// <summary>
        /// Resets the shared wavelength grid and certificate, seeds the result with the constant
        /// Rfb0, a and b, and runs MeasureReflection. Whatever positions were recorded are written
        /// as an uncompensated file, even when the measurement failed. On success, the white
        /// certificate is interpolated onto the measured grid and the calculation chain runs in its
        /// required order: F, p, Fspek, then the V1, V2 and NIR fits. The NIR fit is limited to
        /// 952-1100, 1200-1300 and 1500-1650 nm.
        /// </summary>
        private static ComposableActionResult AdjustForProfileLamp(ISpectralMeasurementUnit mu, ref string deviceSerial, string profile, string actionTitle, string abortMsg,
            out List<DistanceData> listData, out DistanceResult distanceResult, List<string> filesToZip, bool isInServiceMode, DateTime date)
        {
            // Clearing the statics makes MeasureReflection take the grid from this run's first
            // spectrum rather than from an earlier calibration.
            DistanceData.waves = null;
            DistanceData.certificateR = null;

            distanceResult = new DistanceResult
            {
                profile = profile,
                rfb0 = DistanceData.Rfb0,
                a = new[] { DistanceData.a1, DistanceData.a2 },
                b = new[] { DistanceData.b1, DistanceData.b2 }
            };
            double? d1 = null;
            double? d2 = null;
            // This average is also recorded in the uncompensated file's metadata.
            uint average = 20;
            ComposableActionResult resM = MeasureReflection(mu, ref deviceSerial, profile, average, actionTitle, abortMsg, out listData, ref d1, ref d2, isInServiceMode, filesToZip, date);

            if (listData?.Count > 0)
            {
                string file = WriteDistancesAsAspectFile(listData, deviceSerial, profile, average, d1.GetValueOrDefault(), d2.GetValueOrDefault(), date);
                if (file != null)
                    filesToZip.Add(file);
            }

            if (!resM.IsSuccessful)
            {
                return resM;
            }

            var smu = mu as SpectralMeasurementUnitBase;
            var refU = mu as IReflectionMeasurementUnit;
            // ReSharper disable once PossibleNullReferenceException
            var data = smu.ReadCertificateFile(refU.MaximumCertificateData);
            // A certificate whose smallest value exceeds 1.5 is taken as percent and scaled to
            // fractions, for example 95.2 becomes 0.952. Fractional data is left as is.
            if (data.Min > 1.5)
                data /= 100;
            DistanceData.certificateR = AdaptSpectrumToTargetLambdas.CalculateCubic(data.Data[0], (double[])data.WavelengthArray, DistanceData.waves);

            CalcFinDistanceResult(listData, distanceResult);
            CalcPinDistanceResult(listData, distanceResult);
            CalcFspekInDistanceResult(listData, distanceResult);
            AssignV1Result(CalcQmnFit(listData, 1, out var waves1, out var qs), distanceResult, waves1, qs);
            AssignV2Result(CalcQmnFit(listData, 2, out var waves2, out var qs2), distanceResult, waves2, qs2);
            AssignNirResult(
                CalcQmnFit(listData, 2, out var waves3, out var qs3, new List<(double a, double b)>
                {
                    (952, 1100), (1200, 1300), (1500, 1650)
                }), distanceResult, waves3, qs3);

            return new ComposableActionResult(true, actionTitle);
        }

        /// <summary>
        /// Returns the largest absolute difference between the certificate and the spectrum's first
        /// channel. If the shared grid or certificate is unset, both are loaded from this
        /// spectrum's wavelengths and the unit's certificate, using the same percent rule as
        /// AdjustForProfileLamp.
        /// </summary>
        private static double EvaluateDiffToCertificate(ISpectralMeasurementUnit mu, Spectrum toCheck)
        {
            if (DistanceData.waves == null || DistanceData.certificateR == null)
            {
                DistanceData.waves = (double[])toCheck.WavelengthArray;
                var spec = (mu as SpectralMeasurementUnitBase).ReadCertificateFile((mu as SpectralMeasurementUnitBase).MaximumCertificateData);
                if (spec.Min > 1.5)
                    spec /= 100;
                DistanceData.certificateR = AdaptSpectrumToTargetLambdas.CalculateCubic(spec.Data[0], (double[])spec.WavelengthArray, DistanceData.waves);
            }

            double maxDiff = 0;
            for (int i = 0; i < DistanceData.certificateR.Length; i++)
            {
                double diff = System.Math.Abs(DistanceData.certificateR[i] - toCheck.Data[0][i]);
                if (diff > maxDiff)
                    maxDiff = diff;
            }

            return maxDiff;
        }

        /// <summary>
        /// Reads an aspect file into DistanceData entries, using each spectrum's cycle value as the
        /// distance; values below 30 become 0, so 12 becomes 0 and 100 stays 100. The first
        /// spectrum's wavelengths become DistanceData.waves when unset. A missing file returns
        /// null.
        /// </summary>
        public static List<DistanceData> ReadReflectionFromFile(string fileName)
        {
            if (!CalrefenFile.Exists(fileName))
                return null;
            var file = new AspectFilePersistence { Filename = fileName };
            file.Read();
            var specs = file.Spectra.ToList();
            file.Dispose();
            var ret = new List<DistanceData>();
            for (int i = 0; i < specs.Count; i++)
            {
                var spec = specs[i];
                var data = new DistanceData();
                double z = file.CycleArray[i];
                data.distanceZ = z >= 30 ? z : 0;
                data.valuesReflection = spec.Data.FirstOrDefault();
                DistanceData.waves ??= (double[])spec.WavelengthArray;
                ret.Add(data);
            }

            return ret;
        }

        /// <summary>
        /// Least-squares fit, without a constant term, of y - 1 against z, z^2, ..., z^order, using
        /// MathNet's QR regression; coefficient j multiplies z^(j+1). Subtracting 1 fixes the
        /// model's value at z = 0 to 1. Example row for z = 100 and order 2: [100, 10000].
        /// </summary>
        public static double[] CalcCoeff(double[] z, double[] y, int order, bool excel = false)
        {
            int len = y.Length;
            double[][] zz = new double[len][];
            double[] yy = new double[len];
            for (int i = 0; i < len; i++)
            {
                yy[i] = y[i] - 1;
                double v = 1.0;
                zz[i] = new double[order];
                for (int j = 0; j < order; j++)
                {
                    v *= z[i];
                    zz[i][j] = v;
                }
            }

            return MathNet.Numerics.LinearRegression.MultipleRegression.QR(zz, yy, false);
        }

        /// <summary>
        /// Writes the raw reflection of each position as one spectrum, with the measured distance
        /// as the Z value. The metadata holds the VIS integration time and the compensation
        /// description of that measurement. Any exception returns an empty string.
        /// </summary>
        public static string WriteDistancesAsAspectFile(List<DistanceData> listData, string deviceSerial, string profile, uint average, double integTimeMs, double integTimeMsNir, DateTime date)
        {
            try
            {
                var specs = new MetaDataSpectrumCollection();
                foreach (var val in listData)
                {
                    var md = new AspectMetaData
                    {
                        TimeStamp = date,
                        SampleAverage = average,
                        SampleIntTime = integTimeMs,
                        XType = "nm",
                        ZType = "mm",
                        SerialNumber = deviceSerial,
                        UserID = Environment.UserName,
                        MachineID = Environment.MachineName,
                        InfoShort = profile,
                        Normalization = SpectrumType.Absorbance,
                        InfoLong = val.extendedInfo?.ExecutionStep.GetCompensationsDescription() ?? ""
                    };
                    var spec = new Spectrum(val.valuesReflection, DistanceData.waves);
                    specs.Add(new MetaDataSpectrum(spec, md, val.distanceZ));
                }

                var persistence = new AspectFilePersistence
                {
                    Filename = Path.Combine(Path.GetTempPath(), $"SN{deviceSerial}_NotDistanceCompensated {profile}_{date:yyyyMMdd-HHmmss}.dat")
                };
                persistence.Write(specs, false);
                persistence.Dispose();
                return persistence.Filename;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes the valuesCompensated arrays left by the most recent EvaluateMaxDiff call, tagged
        /// V1 or V2 in the file name. Integration time and average come from the unit's reflection
        /// sources, the last one found. Each spectrum's description adds RfbCorrected and Distance
        /// to the compensation steps of its measurement.
        /// </summary>
        private static string WriteCompensatedDistancesAsAspectFile(ISpectralMeasurementUnit mu, List<DistanceData> listData, string deviceSerial, string profile, DateTime date, bool v2)
        {
            try
            {
                var md = new AspectMetaData
                {
                    TimeStamp = date,
                    SampleIntTime = 0,
                    SampleAverage = 1
                };
                foreach (var ss in mu.SpectrumSources)
                {
                    if (ss.SpectralType == SpectralMeasurementChannelType.Reflection)
                    {
                        md.SampleIntTime = ss.IntegrationTimeMs;
                        md.SampleAverage = ss.Average;
                    }
                }
                md.XType = "nm";
                md.ZType = "mm";
                md.SerialNumber = deviceSerial;
                md.UserID = Environment.UserName;
                md.MachineID = Environment.MachineName;
                md.InfoShort = profile;
                md.Normalization = SpectrumType.Absorbance;
                var specs = new MetaDataSpectrumCollection();
                foreach (var val in listData)
                {
                    var spec = new Spectrum(val.valuesCompensated, DistanceData.waves);
                    var flags = val.extendedInfo.ExecutionStep | ModuleCompensationFlags.RfbCorrected |
                                ModuleCompensationFlags.Distance;
                    md.InfoLong = flags.GetCompensationsDescription();
                    specs.Add(new MetaDataSpectrum(spec, md, val.distanceZ));
                }

                var persistence = new AspectFilePersistence
                {
                    Filename = Path.Combine(Path.GetTempPath(), $"SN{deviceSerial}_DistanceCompensated V{(v2 ? "2" : "1")} {profile}_{date:yyyyMMdd-HHmmss}.dat")
                };
                persistence.Write(specs, false);
                persistence.Dispose();
                return persistence.Filename;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes each position's Fspek array with the measured distance as the Z value, in the
        /// same layout as the compensated distance file.
        /// </summary>
        private static string WriteFspekAsAspectFile(ISpectralMeasurementUnit mu, List<DistanceData> listData, string deviceSerial, string profile, DateTime date)
        {
            try
            {
                var md = new AspectMetaData
                {
                    TimeStamp = date,
                    SampleIntTime = 0,
                    SampleAverage = 1
                };
                foreach (var ss in mu.SpectrumSources)
                {
                    if (ss.SpectralType == SpectralMeasurementChannelType.Reflection)
                    {
                        md.SampleIntTime = ss.IntegrationTimeMs;
                        md.SampleAverage = ss.Average;
                    }
                }
                md.XType = "nm";
                md.ZType = "mm";
                md.SerialNumber = deviceSerial;
                md.UserID = Environment.UserName;
                md.MachineID = Environment.MachineName;
                md.InfoShort = profile;
                md.Normalization = SpectrumType.Pct;
                var specs = new MetaDataSpectrumCollection();
                foreach (var val in listData)
                {
                    var spec = new Spectrum(val.valuesFspek, DistanceData.waves);
                    specs.Add(new MetaDataSpectrum(spec, md, val.distanceZ));
                }

                var persistence = new AspectFilePersistence { Filename = Path.Combine(Path.GetTempPath(), $"SN{deviceSerial}_Fspek {profile}_{date:yyyyMMdd-HHmmss}.dat") };
                persistence.Write(specs, false);
                persistence.Dispose();
                return persistence.Filename;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes a coefficient table as a column-aligned CSV: yy becomes a multi-row spectrum over
        /// x. The file goes to the temp directory and its path is returned.
        /// </summary>
        public static string WriteQsAsCsv(string deviceSerial, string profile, DateTime date, double[] x, double[][] yy, bool v2)
        {
            var csv = new CsvSpectralFilePersistence();
            csv.CsvFormatInfo.SpectraAlignment = CsvSpectraAlignment.Column;
            csv.Filename = Path.Combine(Path.GetTempPath(), $"SN{deviceSerial}_Qs V{(v2 ? "2" : "1")} {profile}_{date:yyyyMMdd-HHmmss}.csv");
            var specs = new MetaDataSpectrumCollection();
            var spec = new Spectrum(yy, x);
            specs.Add(new MetaDataSpectrum(spec, new SpectralMetaDataBase()));

            csv.Write(specs, false);
            return csv.Filename;
        }

        /// <summary>
        /// Checks a fitted coefficient set by compensating every measured spectrum and comparing it
        /// with the certificate. V1 uses m and n with no quadratic term and no NIR set; V2 uses the
        /// V2 and NIR arrays. The reference values are Rfb0 at every wavelength, and the distance
        /// is truncated to an int, so 148.7 mm is evaluated at 148. For each position, the largest
        /// absolute difference within 380 to 1650 nm, leaving out 1300 to 1450 nm, is kept, and the
        /// compensated spectrum is stored in valuesCompensated. Returns the largest of these, for
        /// example 0.03 for 0.01, 0.03 and 0.02.
        /// </summary>
        public static double EvaluateMaxDiff(List<DistanceData> listData, DistanceResult distanceResult, double mergeWavelength, bool v2, out double[] maxDiffs)
        {
            DistanceCompensationInfo distInfo =
                v2
                    ? new DistanceCompensationInfo(distanceResult.a, distanceResult.b, distanceResult.qV2, distanceResult.mV2,
                        distanceResult.nV2, distanceResult.p, mergeWavelength, distanceResult.qNir, distanceResult.mNir, distanceResult.nNir)
                    : new DistanceCompensationInfo(distanceResult.a, distanceResult.b, null, distanceResult.m,
                        distanceResult.n, distanceResult.p, mergeWavelength);
            double[] refCalVals = new double[DistanceData.waves.Length];
            for (int i = 0; i < refCalVals.Length; i++)
            {
                refCalVals[i] = DistanceData.Rfb0;
            }
            distInfo.Init(DistanceData.waves, refCalVals);

            double tol = 0.01;
            maxDiffs = new double[listData.Count];
            for (int i = 0; i < listData.Count; i++)
            {
                var dataRes = listData[i];
                distInfo.CalcRfbAndF((int)dataRes.distanceZ);
                double[] spectrum = CALREFEN.Math.Compensation.RfbCorrection.Calculate4ReflectionDistanceCompensated(dataRes.valuesReflection, refCalVals, 
                    DistanceData.certificateR, null,
                    false, distInfo.RfbZ, distInfo.F);
                double maxDiff = 0;
                for (int j = 0; j < spectrum.Length; j++)
                {
                    double w = DistanceData.waves[j];
                    if (w >= 380 - tol && w <= 1650 + tol && !(w > 1300 + tol && w < 1450 - tol))
                    {
                        double diff = System.Math.Abs(spectrum[j] - DistanceData.certificateR[j]);
                        if (diff > maxDiff)
                            maxDiff = diff;
                    }
                }

                maxDiffs[i] = maxDiff;
                dataRes.valuesCompensated = spectrum;
            }

            return maxDiffs.Max();
        }

        #endregion
    }
}
