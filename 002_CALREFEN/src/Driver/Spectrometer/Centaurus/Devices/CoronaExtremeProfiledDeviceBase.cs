/*
 * Base class for Corona extreme profiled devices that builds each profile as a user-defined
 * sub-device holding a reflection measurement unit set up for a NIR double-beam Centaurus module
 * layout. Subclass constructors set the protected hardware flags, which CreateDeviceTemplate
 * copies into the creation flags. CreateStandardProfile adds numerical channels to a new profile.
 * CreateAdditionalProfile instead copies spectrum sources, DIOs and numerical inputs from an
 * existing profile. RunTestDiagnosticCase fills four checklist entries in a fixed order under a
 * lock on the case, checking for cancellation between steps. The actions pass this device to
 * static helpers of SpectrometerDeviceBase and CentaurusDeviceBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Interface;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    public class CoronaExtremeProfiledDeviceBase : ProfiledDevice
    {
        public override bool SupportsWaveTrace { get; set; } = true;

        /// <summary>
        /// These flags are read only in CreateDeviceTemplate, mapping to HasOssMotor,
        /// UseLedOfCombinedMuxLamp, IsCombinedMuxLamp and SeparateDioBoard; a subclass must set
        /// them before profiles are created.
        /// </summary>
        protected bool _hasOssMotor;
        protected bool _hasLed;
        protected bool _isCombinedMuxLamp;
        protected bool _hasDioBoard = true;

        /// <summary>
        /// Display names; ManureProfileName is used here only to select tighter verification limits
        /// in CreateDeviceTemplate.
        /// </summary>
        public static readonly string DefaultProfileName = "Standard";
        public static readonly string TurnstepProfileName = "TURNSTEP";
        public static readonly string GeaProfileName = "GEA";
        public static readonly string SampleBowlProfileName = "SAMPLE BOWL";
        public static readonly string ManureProfileName = "Manure";

        /// <summary>
        /// Identifiers stored as ProfileName on each reflection unit.
        /// </summary>
        public static readonly string ProfileFlangeS = "PROFILE_FLANGE_S";
        public static readonly string ProfileTurnstep = "PROFILE_TURNSTEP";
        public static readonly string ProfileGea = "PROFILE_GEA";
        public static readonly string ProfileSampleBowl = "PROFILE_SAMPLE_BOWL";

        public CoronaExtremeProfiledDeviceBase()
        {
            CompatibleMu = false;
            CompatibleDio = true;
            CompatibleNic = true;

            // CreateDeviceTemplate copies this connection type into the creation flags of every
            // profile.
            ConnectionType = DeviceConnectionType.Tcp;
        }

        /// <summary>
        /// Re-declared only to attach the persisted General property attribute with sort order 4;
        /// get and set go straight to the base.
        /// </summary>
        [Property("CheckProfileCompatibility", "CheckProfileCompatibility_Name", "General", "CheckProfileCompatibility_Description", true, SortOrder = 4, IsPersisted = true)]
        public override bool CheckProfileCompatibility
        {
            get => base.CheckProfileCompatibility;
            set => base.CheckProfileCompatibility = value;
        }

        [ComposableAction("ResetConnections", "://L/SReset connection", "://L/SReset connection to hardware",
            IsServiceModeOnly = false)]
        public ComposableActionResult ResetConnectionToHw()
        {
            // Any exception from Reset propagates; once it returns, success is reported without
            // any further check.
            Reset();
            return new ComposableActionResult(true, "Connection reset successfully.".Localize());
        }

        protected ISpectrometerDevice CreateStandardProfile(string profileName, string rfbName, byte[] rfbData, bool checkProfileCompatibility)
        {
            // The unit name is empty for the standard profile.
            CreateDeviceTemplate(string.Empty, profileName, out var dev, out var unit, rfbName, rfbData, checkProfileCompatibility);

            AddNumericalChannels(unit);

            return dev;
        }

        protected ISpectrometerDevice CreateAdditionalProfile(string deviceName, string profileName, ISpectrometerDevice existingProfileDevice, string rfbName, byte[] rfbData, bool checkProfileCompatibility)
        {
            CreateDeviceTemplate(deviceName, profileName, out var dev, out var unit, rfbName, rfbData, checkProfileCompatibility);

            // The cast throws if the existing device is not an IMeasurementDevice; if it has no
            // units or no spectral unit, existingUnit is null and is passed on to the adapt
            // helpers as null.
            var existingUnit = ((IMeasurementDevice)existingProfileDevice).MeasurementUnits?.OfType<ISpectralMeasurementUnit>().FirstOrDefault();
            SpectrometerDeviceBase.AdaptSpectrumSources(existingUnit, unit, true, true);
            SpectrometerDeviceBase.AdaptDios(existingProfileDevice, dev);
            SpectrometerDeviceBase.AdaptNumericalInputs(existingUnit, unit, null);

            return dev;
        }

        /// <summary>
        /// RfbCertificateData is set only when the data is non-null and the name is non-empty.
        /// Interpolation covers 950 to 1650 at a step of 2.0, and the internal reference may age up
        /// to 30 * 60 = 1800 seconds.
        /// </summary>
        private void CreateDeviceTemplate(string deviceName, string profileName, out UserDefinedDevice dev, out ISpectralMeasurementUnit unit, string rfbName, byte[] rfbData, bool checkProfileCompatibility)
        {
            dev = new UserDefinedDevice
            {
                ShowSlotProperties = false
            };

            unit = new ReflectionMeasurementUnit
            {
                Name = deviceName,
                ProfileName = profileName,
                DefaultMeasuringBeamState = MeasuringBeamState.InHighVisionMode,
                RfbCertificateData = (rfbData != null && !String.IsNullOrEmpty(rfbName) ? new NamedByteData { Name = rfbName, Data = rfbData } : null),

                InterpolatedStartWave = 950.0,
                InterpolatedEndWave = 1650.0,
                InterpolatedStepWidth = 2.0,
                InterpolatedWaveAutoDetect = false,
                DeltaTemperatureInGrad = 2,
                MaxRefreshTimeInSecondsForInternalReference = 30 * 60,
                MaxRefreshTimeInSecondsForExternalReference = 0,
                CriticalIntegrationTime = 33.0,
                CriticalBlackLevelPercent = 0.02,
                CriticalDarkLevelPercent = 20.0,
                CheckProfileCompatibility = checkProfileCompatibility
            };

            // The comparison is case-sensitive, unlike ConvertProfileName. Flange S or "Standard"
            // lowers the critical integration time from 33.0 to 30.0. "Manure" raises it to 90.0
            // and the dark level to 30.0. Every other profile keeps 33.0 and 20.0.
            if ((profileName == ProfileFlangeS) || (profileName == DefaultProfileName))
            {
                ((IReferenceMeasurementVerificationSettings)unit).CriticalIntegrationTime = 30.0;
            }
            else if (profileName == ManureProfileName)
            {
                ((IReferenceMeasurementVerificationSettings)unit).CriticalIntegrationTime = 90.0;
                ((IReferenceMeasurementVerificationSettings)unit).CriticalDarkLevelPercent = 30.0;
            }

            // The unit is linked before PopulateMeasurementUnit, which receives only the device
            // and the flags.
            dev.AddLink(unit);
            var creationFlags = new CentaurusCreationFlags
            {
                InternalMaximumReferenceSupport = true,
                IsTransmission = false,
                SupportsExternLamp = false,
                ConnectionType = ConnectionType,
                TiltMirror = false,
                IsGarmerioSS = false,
                HasOssMotor = _hasOssMotor,
                IsLampAlwaysOn = true,
                ForcedDioLength = 4,
                Mcs732 = false,
                HasA10 = false,
                IsCombinedMuxLamp = _isCombinedMuxLamp,
                UseLedOfCombinedMuxLamp = _hasLed,
                SeparateDioBoard = _hasDioBoard
		};

            Centaurus.Devices.CentaurusDeviceBase.PopulateMeasurementUnit(dev, ModulesDescriptorType.NirDoubleBeam, creationFlags);
        }

        private void AddNumericalChannels(ISpectralMeasurementUnit unit)
        {
            CenSpectrometerModule module = null;
            CenSpectrometerModule loopModule;
            // Requests modules at index 0, 1, 2 and so on until a result is not a
            // CenSpectrometerModule. With modules at 0 and 1 the loop stops at index 2, and module
            // is the one at index 1. At least one module and a continuous lamp at index 0 are
            // needed, because their Frame is dereferenced below.
            for (var i = 0; (loopModule = GetModule(i++, unit) as CenSpectrometerModule) != null;)
            {
                module = loopModule;
                module.ProvideTemperatureAsResult = true;
            }

            var lamp = GetContinousLamp(0, unit) as CenSpectrometerContinuousLampBase;
            SpectrometerDeviceBase.AddNumericalChannels(unit, module.Frame, lamp.Frame, true, false, true, true);
        }

        public override bool RefreshConfigurationProperties()
        {
            // Runs after any subclass renaming, since derived overrides call this one last.
            foreach (var dev in Devices.OfType<UserDefinedDevice>().Where(sdev => sdev.SpectralUnit != null))
            {
                dev.ShowSlotProperties = false;
            }

            return base.RefreshConfigurationProperties();
        }

        /// <summary>
        /// Skips units that are not initialized; Contains keeps a lamp shared by several units to
        /// one entry. Units must implement IIsInitialized and IComposable, or the casts throw.
        /// </summary>
        private IEnumerable<ILampControlStatus> GetLamps()
        {
            List<ILampControlStatus> list = new List<ILampControlStatus>();

            foreach (var measurementUnit in MeasurementUnits)
            {
                if (!((IIsInitialized)measurementUnit).IsInitialized)
                    continue;

                foreach (var component in ((IComposable)measurementUnit).GetChildComponents())
                {
                    if (component is ILampControlStatus lamp && !list.Contains(lamp))
                    {
                        list.Add(lamp);
                    }
                }
            }

            return list;
        }

        protected override void RunTestDiagnosticCase(CancellationToken cancellationToken)
        {
            // Every read or write of the case happens under this lock. An uninitialized device is
            // marked Failed with its entries left untouched.
            lock (TestDiagnosticCase)
            {
                TestDiagnosticCase.TimeStamp = CalrefenDateTime.UtcNow;

                if (!IsInitialized)
                {
                    TestDiagnosticCase.State = DiagnosticCaseState.Failed;
                    return;
                }

                // Entry indices 0 to 3 used below rely on this order: lamp, motor, digital output,
                // digital input.
                TestDiagnosticCase.Entries = new CheckListEntryCollection
                {
                    new CheckListEntry {Header = "Lamp Usage".ToLocalizableText()},
                    new CheckListEntry {Header = "Motor Function".ToLocalizableText()},
                    new CheckListEntry {Header = "Digital Output Channel State".ToLocalizableText()},
                    new CheckListEntry {Header = "Digital Input Channel State".ToLocalizableText()}
                };
            }

            try
            {
                var isCorrectLampLife = true;
                var lamplifes = new List<string>();
                foreach (var lampCtrl in GetLamps())
                {
                    lampCtrl.Refresh(LampStatusRefreshMode.LifeTimeState |
                                     LampStatusRefreshMode.OutputVoltageState |
                                     LampStatusRefreshMode.MaximumLifeTimeHours |
                                     LampStatusRefreshMode.CurrentLifeTimeHours);
                    // Only hours strictly above the maximum fail; two lamps at 1200 and 300 hours
                    // give the message "1200 | 300", and no lamps gives Ok true with an empty
                    // message.
                    if (lampCtrl.CurrentLifeTimeHours > lampCtrl.MaximumLifeTimeHours)
                        isCorrectLampLife = false;

                    lamplifes.Add(lampCtrl.CurrentLifeTimeHours.ToString()); 
                }

                lock (TestDiagnosticCase)
                {
                    TestDiagnosticCase.Entries[0].Ok = isCorrectLampLife;
                    TestDiagnosticCase.Entries[0].Message = String.Join(" | ", lamplifes);
                }

                // An abort returns before the final pass/fail evaluation, so the state stays
                // Aborted.
                if (cancellationToken.IsCancellationRequested)
                {
                    lock (TestDiagnosticCase)
                        TestDiagnosticCase.State = DiagnosticCaseState.Aborted;
                    return;
                }

                // The motor entry is marked Ok once these calls return without throwing, and also
                // when there is no spectral unit at all.
                var unit = MeasurementUnits.OfType<ISpectralMeasurementUnit>().FirstOrDefault();
                if (unit != null)
                {
                    unit.OperationBehaviour = SpectralOperationBehavior.UseLocalReference;
                    ((IParameterizable)unit).ApplyParameter();
                    unit.AntiSolarization();
                }

                lock (TestDiagnosticCase)
                    TestDiagnosticCase.Entries[1].Ok = true;

                if (cancellationToken.IsCancellationRequested)
                {
                    lock (TestDiagnosticCase)
                        TestDiagnosticCase.State = DiagnosticCaseState.Aborted;
                    return;
                }

                // The first output channel's value is shown as decimal text, or an empty message
                // if there is none; the entry is Ok either way.
                var output = string.Empty;
                var digOutput = DigitalOutputChannels.FirstOrDefault();
                if (digOutput != null)
                    output = digOutput.Read().Data.ConvertValueToUInt().ToString();
               
                lock (TestDiagnosticCase)
                {
                    TestDiagnosticCase.Entries[2].Ok = true;
                    TestDiagnosticCase.Entries[2].Message = output;
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    lock (TestDiagnosticCase)
                        TestDiagnosticCase.State = DiagnosticCaseState.Aborted;
                    return;
                }

                // Same as the output step, using the first digital input channel.
                var input = string.Empty;
                var digInput = DigitalInputChannels.FirstOrDefault();
                if (digInput != null)
                    input = digInput.Read().Data.ConvertValueToUInt().ToString();

                lock (TestDiagnosticCase)
                {
                    TestDiagnosticCase.Entries[3].Ok = true;
                    TestDiagnosticCase.Entries[3].Message = input;
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    lock (TestDiagnosticCase)
                        TestDiagnosticCase.State = DiagnosticCaseState.Aborted;
                    return;
                }
            }
            catch (Exception exception)
            {
                // After an exception, entries not yet reached keep their initial Ok value, and a
                // null counts as false below.
                Logger.Error(exception);
            }

            // Passed only if every entry's Ok is true; a null counts as false.
            lock (TestDiagnosticCase)
                TestDiagnosticCase.State = TestDiagnosticCase.Entries.All(x => x.Ok.GetValueOrDefault()) ? DiagnosticCaseState.Passed : DiagnosticCaseState.Failed;

        }

        public override bool AllowExternalReferencing => false;

        #region Actions

        /// <summary>
        /// All actions in this region are service-mode only and pass this device to static helpers.
        /// </summary>
        [ComposableAction("LoadDeviceCfgFromHw",
            "://L/SLoad device configuration from hardware",
            "://L/SLoad device configuration from hardware",
            IsServiceModeOnly = true)]
        public ComposableActionResult LoadDeviceCfgFromHw()
        {
            return SpectrometerDeviceBase.LoadDeviceCfgFromHw(this);
        }

        [ComposableAction("SaveDeviceCfgToHw",
            "://L/SSave device configuration to hardware",
            "://L/SSave device configuration to hardware",
            IsServiceModeOnly = true)]
        public ComposableActionResult SaveDeviceCfgToHw()
        {
            return SpectrometerDeviceBase.SaveDeviceCfgToHw(this, true, string.Empty);
        }

        [ComposableAction("SelectDeviceCfgAndSaveToHw",
            "://L/SSave configuration file to hardware",
            "://L/S",
            IsServiceModeOnly = true)]
        public ComposableActionResult SelectDeviceCfgAndSaveToHw()
        {
            return SpectrometerDeviceBase.SelectDeviceCfgAndSaveToHw(this);
        }

        [ComposableAction("SelectDeviceCfgAndPrepareFactoryDevice",
            "://L/SPrepare configuration file for saving to hardware",
            "://L/S",
            IsServiceModeOnly = true)]
        public ComposableActionResult SelectDeviceCfgAndPrepareFactoryDevice()
        {
            return SpectrometerDeviceBase.SelectDeviceCfgAndPrepareFactoryDevice(this);
        }

        [ComposableAction("DeleteDeviceCfgOnHw",
            "://L/SDelete device configuration on hardware",
            "://L/SDelete device configuration on hardware",
            IsServiceModeOnly = true)]
        public ComposableActionResult DeleteDeviceCfgOnHw()
        {
            return SpectrometerDeviceBase.DeleteDeviceCfgOnHw(this);
        }
        
        /// <summary>
        /// The two wavelength actions delegate to CentaurusDeviceBase rather than
        /// SpectrometerDeviceBase.
        /// </summary>
        [ComposableAction("CheckWavelengthDrift",
            "://L/SCheck wavelength drift",
            "://L/SCheck wavelength drift",
            IsServiceModeOnly = true)]
        public ComposableActionResult CheckWavelengthDrift()
        {
            return CentaurusDeviceBase.CheckWavelengthDrift(this);
        }

        [ComposableAction("RemoveWavelengthFrom3S",
            "://L/SRemove wavelength from 3S",
            "://L/SRemove wavelength from 3S compensation on hardware",
            IsServiceModeOnly = true)]
        public ComposableActionResult RemoveWavelengthFrom3S()
        {
            return CentaurusDeviceBase.RemoveWavelengthFrom3SOnHw(this);
        }
        #endregion
    }
}
