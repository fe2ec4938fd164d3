/*
 * Builds AgriSens spectrometer profiles as user-defined devices, each holding one reflection
 * measurement unit whose limits depend on the profile name, and exposes service actions that pass
 * this device to shared static helpers. CreateStandardProfile and CreateAdditionalProfile both go
 * through CreateDeviceTemplate. The standard one then adds numerical channels, while the
 * additional one copies spectrum sources, DIOs and numerical inputs from an existing profile
 * device. Operating time, temperature and power readings go to three wrapper classes in this file.
 * Each wrapper finds a hardware frame lazily through delegates, probes it once with its command
 * and caches whether the feature is supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Babel;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.AgriSens;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl;
using CALREFEN.Driver.Spectrometer.Centaurus.Measurements;
using CALREFEN.Driver.Spectrometer.Centaurus.Wavelengths;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    /// <summary>
    /// Implements the three source interfaces by forwarding to the wrapper fields, so every reading
    /// follows that wrapper's probe-and-cache rules.
    /// </summary>
    public abstract class AgriSensDeviceBase : ProfiledDevice, IOperatingTimeSource, IDeviceTemperatureSource, IDevicePowerSource
    {
        /// <summary>
        /// Profile names are compared by value in CreateDeviceTemplate to choose limits.
        /// TurnstepProfileName and ProfileTurnstep match no branch there and keep the template
        /// defaults.
        /// </summary>
        public static readonly string DefaultProfileName = "Standard";
        public static readonly string TurnstepProfileName = "TURNSTEP";
        public static readonly string ManureProfileName = "Manure";
        public static readonly string ProfileFlangeS = "PROFILE_FLANGE_S";
        public static readonly string ProfileTurnstep = "PROFILE_TURNSTEP";

        /// <summary>
        /// Each wrapper owns its own frame reference and cached support flag, so one feature being
        /// unsupported does not disable the others.
        /// </summary>
        private readonly OperatingTimeSourceWrapper _operatingTimeSourceWrapper;
        private readonly DeviceTemperatureWrapper _deviceTemperatureWrapper;
        private readonly DevicePowerWrapper _devicePowerWrapper;

        /// <summary>
        /// Zero means no DIO. CreateDeviceTemplate sets UseDio only when a derived class overrides
        /// this with a non-zero length, and it passes the same value on as ForcedDioLength.
        /// </summary>
        protected virtual uint ForcedDioLength => 0;

        /// <summary>
        /// Returns null whenever the wrapper cannot reach an initialized frame or the counter
        /// command fails.
        /// </summary>
        public TimeSpan? GetOperatingTime()
        {
            return _operatingTimeSourceWrapper.GetOperatingTime();
        }

        /// <summary>
        /// Returns false if the frame is missing or uninitialized, if it rejects the command, or if
        /// the time is negative. The time is written in whole minutes, rounded as described in
        /// OperatingTimeSourceWrapper.SetOperatingTime.
        /// </summary>
        public bool SetOperatingTime(TimeSpan operatingTime)
        {
            return _operatingTimeSourceWrapper.SetOperatingTime(operatingTime);
        }

        public double? GetDeviceTemperature()
        {
            return _deviceTemperatureWrapper.GetDeviceTemperature();
        }

        /// <summary>
        /// Voltage and current are read by separate calls, and each call runs the power command
        /// again, so the two values can come from different readings.
        /// </summary>
        public double? GetVoltage()
        {
            return _devicePowerWrapper.GetVoltage();
        }

        public double? GetCurrent()
        {
            return _devicePowerWrapper.GetCurrent();
        }

        /// <summary>
        /// Overridden to attach the Property attribute (sort order 4, persisted). Get and set go
        /// straight to the base.
        /// </summary>
        [Property(nameof(CheckProfileCompatibility), "CheckProfileCompatibility_Name", "General", "CheckProfileCompatibility_Description", true, SortOrder = 4, IsPersisted = true)]
        public override bool CheckProfileCompatibility
        {
            get => base.CheckProfileCompatibility;
            set => base.CheckProfileCompatibility = value;
        }

        /// <summary>
        /// Plain auto-property defaulting to false, overriding the base member.
        /// </summary>
        public override bool SupportsWaveTrace { get; set; }

        /// <summary>
        /// An exception thrown by Reset propagates to the action's caller. Otherwise the action
        /// reports success.
        /// </summary>
        [ComposableAction("ResetConnections", "://L/SReset connection", "://L/SReset connection to hardware", IsServiceModeOnly = false)]
        public ComposableActionResult ResetConnectionToHw()
        {
            Reset();

            return new ComposableActionResult(true, "Connection reset successfully.".Localize());
        }

        /// <summary>
        /// Creates a profile with an empty unit name. It then adds numerical channels built from
        /// the frames of the last spectrometer module and the first continuous lamp found in the
        /// new unit.
        /// </summary>
        protected ISpectrometerDevice CreateStandardProfile(string profileName, string rfbName, byte[] rfbData, bool checkProfileCompatibility)
        {
            CreateDeviceTemplate("", profileName, out UserDefinedDevice dev, out ISpectralMeasurementUnit unit, rfbName, rfbData, checkProfileCompatibility);

            AddNumericalChannels(unit);

            return dev;
        }

        /// <summary>
        /// Builds a fresh template, then copies spectrum sources, DIO settings and numerical inputs
        /// from the first spectral unit of existingProfileDevice. existingProfileDevice must not be
        /// null. Its MeasurementUnits may be null, and then null is passed as the source unit.
        /// </summary>
        protected ISpectrometerDevice CreateAdditionalProfile(string deviceName, string profileName, ISpectrometerDevice existingProfileDevice, string rfbName, byte[] rfbData, bool checkProfileCompatibility)
        {
            CreateDeviceTemplate(deviceName, profileName, out UserDefinedDevice dev, out ISpectralMeasurementUnit unit, rfbName, rfbData, checkProfileCompatibility);

            SpectrometerDeviceBase.AdaptSpectrumSources(existingProfileDevice.MeasurementUnits?.OfType<ISpectralMeasurementUnit>().FirstOrDefault(), unit, true, true);

            SpectrometerDeviceBase.AdaptDios(existingProfileDevice, dev);

            SpectrometerDeviceBase.AdaptNumericalInputs(existingProfileDevice.MeasurementUnits?.OfType<ISpectralMeasurementUnit>().FirstOrDefault(), unit, null);

            return dev;
        }

        /// <summary>
        /// Shared by both profile factories. It creates the device and its
        /// ReflectionMeasurementUnit, applies per-profile limits, links the unit, and then has
        /// CentaurusDeviceBase populate modules for a NIR double-beam layout.
        /// </summary>
        private void CreateDeviceTemplate(string deviceName, string profileName, out UserDefinedDevice dev, out ISpectralMeasurementUnit unit, string rfbName, byte[] rfbData, bool checkProfileCompatibility)
        {
            dev = new UserDefinedDevice
            {
                ShowSlotProperties = false,
            };

            ReflectionMeasurementUnit tmpUnit = new ReflectionMeasurementUnit
            {
                Name = deviceName,
                ProfileName = profileName,
                DefaultMeasuringBeamState = MeasuringBeamState.On,
                RfbCertificateData = rfbData == null || string.IsNullOrEmpty(rfbName)
                                         ? null
                                         : new NamedByteData { Name = rfbName, Data = rfbData },
                InterpolatedStartWave = 950.0,
                InterpolatedEndWave = 1650.0,
                InterpolatedStepWidth = 2,
                InterpolatedWaveAutoDetect = false,
                DeltaTemperatureInGrad = 2.0,
                MaxRefreshTimeInSecondsForInternalReference = (int)TimeSpan.FromMinutes(30).TotalSeconds,
                MaxRefreshTimeInSecondsForExternalReference = 0,
                CriticalIntegrationTime = 33.0,
                CriticalBlackLevelPercent = 0.02,
                CriticalDarkLevelPercent = 20.0,
                CheckProfileCompatibility = checkProfileCompatibility

            };

            // The limits below are set through the interface reference after the object
            // initializer has run, so they override the defaults above.
            unit = tmpUnit;

            // String == is an ordinal, case-sensitive comparison. PROFILE_FLANGE_S and Standard
            // get 30 instead of 33, while Manure gets 90 and a dark-level limit of 30 instead of
            // 20. A name such as "standard" keeps the defaults.
            if (profileName == ProfileFlangeS || profileName == DefaultProfileName)
            {
                unit.CriticalIntegrationTime = 30.0;
            }

            else if (profileName == ManureProfileName)
            {
                unit.CriticalIntegrationTime = 90;
                unit.CriticalDarkLevelPercent = 30.0;
            }

            // The unit is linked before population, so it already belongs to dev when
            // PopulateMeasurementUnit receives dev.
            dev.AddLink(unit, false);

            // These flags are the same for every AgriSens profile. ConnectionType is read from
            // this device, so each profile uses the parent's connection.
            var creationFlags = new CentaurusCreationFlags
            {
                InternalMaximumReferenceSupport = true,
                ConnectionType = ConnectionType,
                HasOssMotor = true,
                IsLampAlwaysOn = true,
                UseDio = ForcedDioLength != 0,
                ForcedDioLength = ForcedDioLength,
                IsCombinedMuxLamp = true
            };

            CentaurusDeviceBase.PopulateMeasurementUnit(dev, ModulesDescriptorType.NirDoubleBeam, creationFlags);
        }

        /// <summary>
        /// Walks modules by index from 0 until GetModule returns something that is not a
        /// CenSpectrometerModule, marking each module found to provide its temperature as a result.
        /// The last one found supplies the spectrometer frame. For example, with spectrometer
        /// modules at 0 and 1, both get the flag and module 1's frame is used.
        /// </summary>
        private void AddNumericalChannels(ISpectralMeasurementUnit unit)
        {
            CenSpectrometerModule spectroModule = null;

            // Because of the i++ inside the call, indexes 0, 1, 2 and so on are tried in order,
            // and the loop header needs no separate increment.
            for (int i = 0; GetModule(i++, unit) is CenSpectrometerModule module;)
            {
                spectroModule = module;
                spectroModule.ProvideTemperatureAsResult = true;
            }

            // Only lamp index 0 is used. It is cast to the continuous lamp base type to reach its
            // frame.
            var lamp = GetContinousLamp(0, unit) as CenSpectrometerContinuousLampBase;

            SpectrometerDeviceBase.AddNumericalChannels(unit, spectroModule.Frame, lamp.Frame, true, false, true, true);
        }

        /// <summary>
        /// Re-applies ShowSlotProperties = false on every user-defined child device that has a
        /// spectral unit, matching the value set at creation. It does this before running the base
        /// refresh and returns the base result.
        /// </summary>
        public override bool RefreshConfigurationProperties()
        {
            IEnumerable<UserDefinedDevice> specsDevices = Devices.OfType<UserDefinedDevice>()
                .Where(sdev => sdev.SpectralUnit != null);

            foreach (UserDefinedDevice device in specsDevices)
            {
                device.ShowSlotProperties = false;
            }

            return base.RefreshConfigurationProperties();
        }

        /// <summary>
        /// Collects each distinct ILampControlStatus child of the initialized measurement units,
        /// skipping units that are not initialized yet. A lamp shared by several units appears
        /// once, in first-seen order.
        /// </summary>
        private IEnumerable<ILampControlStatus> GetLamps()
        {
            var lamps = new List<ILampControlStatus>();
            foreach (IMeasurementUnit specsUnit in MeasurementUnits)
            {
                if (!specsUnit.IsInitialized)
                {
                    continue;
                }

                foreach (IComposable component in specsUnit.GetChildComponents())
                {
                    if (!(component is ILampControlStatus lamp) || lamps.Contains(lamp))
                    {
                        continue;
                    }

                    lamps.Add(lamp);
                }
            }

            return lamps;
        }

        public override bool AllowExternalReferencing
        {
            get => false;
        }

        /// <summary>
        /// The service-mode actions below only forward this device to static helpers on
        /// SpectrometerDeviceBase or CentaurusDeviceBase and return their result unchanged.
        /// </summary>
        [ComposableActionAttribute("LoadDeviceCfgFromHw", "://L/SLoad device configuration from hardware", "://L/SLoad device configuration from hardware", IsServiceModeOnly = true)]
        public ComposableActionResult LoadDeviceCfgFromHw()
        {
            return SpectrometerDeviceBase.LoadDeviceCfgFromHw(this);
        }

        [ComposableActionAttribute("SaveDeviceCfgToHw", "://L/SSave device configuration to hardware", "://L/SSave device configuration to hardware", IsServiceModeOnly = true)]
        public ComposableActionResult SaveDeviceCfgToHw()
        {
            return SpectrometerDeviceBase.SaveDeviceCfgToHw(this, true, "");
        }

        [ComposableActionAttribute("SelectDeviceCfgAndSaveToHw", "://L/SSave configuration file to hardware", "://L/S", IsServiceModeOnly = true)]
        public ComposableActionResult SelectDeviceCfgAndSaveToHw()
        {
            return SpectrometerDeviceBase.SelectDeviceCfgAndSaveToHw(this);
        }

        [ComposableActionAttribute("SelectDeviceCfgAndPrepareFactoryDevice", "://L/SPrepare configuration file for saving to hardware", "://L/S", IsServiceModeOnly = true)]
        public ComposableActionResult SelectDeviceCfgAndPrepareFactoryDevice()
        {
            return SpectrometerDeviceBase.SelectDeviceCfgAndPrepareFactoryDevice(this);
        }

        [ComposableActionAttribute("DeleteDeviceCfgOnHw", "://L/SDelete device configuration on hardware", "://L/SDelete device configuration on hardware", IsServiceModeOnly = true)]
        public ComposableActionResult DeleteDeviceCfgOnHw()
        {
            return SpectrometerDeviceBase.DeleteDeviceCfgOnHw(this);
        }

        [ComposableActionAttribute("CheckWavelengthDrift", "://L/SCheck wavelength drift", "://L/SCheck wavelength drift", IsServiceModeOnly = true)]
        public ComposableActionResult CheckWavelengthDrift()
        {
            return CentaurusDeviceBase.CheckWavelengthDrift(this);
        }

        [ComposableActionAttribute("RemoveWavelengthFrom3S", "://L/SRemove wavelength from 3S", "://L/SRemove wavelength from 3S compensation on hardware", IsServiceModeOnly = true)]
        public ComposableActionResult RemoveWavelengthFrom3S()
        {
            return CentaurusDeviceBase.RemoveWavelengthFrom3SOnHw(this);
        }
    }

    /// <summary>
    /// Reads and writes the device's operating-time counter in minutes through one lazily found
    /// frame. Get and set use separate command objects, each with MaxRetryCount 3.
    /// </summary>
    public class OperatingTimeSourceWrapper : IOperatingTimeSource
    {
        /// <summary>
        /// Null until first resolved. Once set, it is never replaced, even if the frame later stops
        /// being initialized.
        /// </summary>
        private ICenFrame _operatingTimeFrame;
        /// <summary>
        /// Null means not yet decided. Once true or false, it short-circuits
        /// IsOperatingTimeFrameAvailable for the lifetime of the wrapper.
        /// </summary>
        private bool? _operatingTimeSupported;

        private readonly OperatingTimeCounterCmd _operatingTimeCounterGetCommand = new OperatingTimeCounterCmd
        {
            MaxRetryCount = 3
        };
        private readonly OperatingTimeCounterCmd _operatingTimeCounterSetCommand = new OperatingTimeCounterCmd
        {
            IsSetCmd = true,
            MaxRetryCount = 3
        };

        private readonly Func<ICenFrame> _getFrameFunc;
        private readonly Func<bool> _canGetFrameFunc;

        /// <summary>
        /// A null getFrameFunc makes the frame resolve to null, which caches the feature as
        /// unsupported. A null canGetFrameFunc allows lookup immediately.
        /// </summary>
        public OperatingTimeSourceWrapper(Func<ICenFrame> getFrameFunc, Func<bool> canGetFrameFunc)
        {
            _getFrameFunc = getFrameFunc ?? (() => null);
            _canGetFrameFunc = canGetFrameFunc ?? (() => true);
        }

        /// <summary>
        /// Re-checks IsInitialized because a cached true skips the probe's own check. On the first
        /// successful call the get command runs twice: once as the probe and once here.
        /// </summary>
        public TimeSpan? GetOperatingTime()
        {
            if (!IsOperatingTimeFrameAvailable())
            {
                return null;
            }

            if (!_operatingTimeFrame.IsInitialized)
            {
                return null;
            }

            if (!_operatingTimeFrame.ExecuteCmd(_operatingTimeCounterGetCommand))
            {
                return null;
            }

            // OperatingMinutes is taken as minutes, so 1500 becomes 1 day 1 hour.
            return TimeSpan.FromMinutes(_operatingTimeCounterGetCommand.OperatingMinutes);
        }

        public bool SetOperatingTime(TimeSpan operatingTime)
        {
            if (!IsOperatingTimeFrameAvailable())
            {
                return false;
            }

            if (!_operatingTimeFrame.IsInitialized)
            {
                return false;
            }

            // Negative durations are rejected before conversion, because Convert.ToUInt32 would
            // throw on them.
            if (operatingTime < TimeSpan.Zero)
            {
                return false;
            }

            // Convert.ToUInt32 rounds to the nearest whole minute with ties to even, so 90.5
            // minutes is written as 90 and 91.5 as 92. More than uint.MaxValue minutes throws
            // OverflowException.
            _operatingTimeCounterSetCommand.OperatingMinutes = Convert.ToUInt32(operatingTime.TotalMinutes);

            return _operatingTimeFrame.ExecuteCmd(_operatingTimeCounterSetCommand);
        }

        /// <summary>
        /// Decides support once and caches the answer. While lookup is not allowed or the frame is
        /// not initialized, it returns false without caching, so later calls try again. It caches
        /// false when the frame resolves to null or the probe fails, and caches true after one
        /// successful probe.
        /// </summary>
        private bool IsOperatingTimeFrameAvailable()
        {
            if (_operatingTimeSupported.HasValue)
            {
                return _operatingTimeSupported.Value;
            }

            if (_operatingTimeFrame == null)
            {
                if (_canGetFrameFunc())
                {
                    _operatingTimeFrame = _getFrameFunc();
                }
                else
                {
                    return false;
                }
            }

            if (_operatingTimeFrame == null)
            {
                _operatingTimeSupported = false;
                return _operatingTimeSupported.Value;
            }

            if (!_operatingTimeFrame.IsInitialized)
            {
                return false;
            }

            // A single failed probe, after the command's configured retries, marks the feature
            // unsupported permanently.
            if (!_operatingTimeFrame.ExecuteCmd(_operatingTimeCounterGetCommand))
            {
                _operatingTimeSupported = false;
                return _operatingTimeSupported.Value;
            }

            _operatingTimeSupported = true;
            return true;
        }
    }

    /// <summary>
    /// Uses the same probe-and-cache pattern to read a temperature in degrees Celsius from the
    /// system temperature command.
    /// </summary>
    public class DeviceTemperatureWrapper : IDeviceTemperatureSource
    {
        private ICenFrame _deviceTemperatureFrame;
        private bool? _deviceTemperatureSupported;

        private readonly SystemTemperatureCmd _systemTemperatureCommand = new SystemTemperatureCmd
        {
            MaxRetryCount = 3
        };

        private readonly Func<ICenFrame> _getFrameFunc;
        private readonly Func<bool> _canGetFrameFunc;

        public DeviceTemperatureWrapper(Func<ICenFrame> getFrameFunc, Func<bool> canGetFrameFunc)
        {
            _getFrameFunc = getFrameFunc ?? (() => null);
            _canGetFrameFunc = canGetFrameFunc ?? (() => true);
        }

        /// <summary>
        /// Returns null whenever the frame is unavailable, not initialized, or the command fails.
        /// The first successful read runs the command twice.
        /// </summary>
        public double? GetDeviceTemperature()
        {
            if (!IsDeviceTemperatureFrameAvailable())
            {
                return null;
            }

            if (!_deviceTemperatureFrame.IsInitialized)
            {
                return null;
            }

            if (!_deviceTemperatureFrame.ExecuteCmd(_systemTemperatureCommand))
            {
                return null;
            }

            return _systemTemperatureCommand.TemperatureInC;
        }

        /// <summary>
        /// Caches false on a null frame or a failed probe and caches true on success. It leaves the
        /// cache empty while lookup is not allowed or the frame is uninitialized.
        /// </summary>
        private bool IsDeviceTemperatureFrameAvailable()
        {
            if (_deviceTemperatureSupported.HasValue)
            {
                return _deviceTemperatureSupported.Value;
            }

            if (_deviceTemperatureFrame == null)
            {
                if (_canGetFrameFunc())
                {
                    _deviceTemperatureFrame = _getFrameFunc();
                }
                else
                {
                    return false;
                }
            }

            if (_deviceTemperatureFrame == null)
            {
                _deviceTemperatureSupported = false;
                return _deviceTemperatureSupported.Value;
            }

            if (!_deviceTemperatureFrame.IsInitialized)
            {
                return false;
            }

            if (!_deviceTemperatureFrame.ExecuteCmd(_systemTemperatureCommand))
            {
                _deviceTemperatureSupported = false;
                return _deviceTemperatureSupported.Value;
            }

            _deviceTemperatureSupported = true;
            return true;
        }
    }

    /// <summary>
    /// Uses the same pattern for supply voltage and current, both read from one SystemPowerCmd
    /// instance.
    /// </summary>
    public class DevicePowerWrapper : IDevicePowerSource
    {
        private ICenFrame _devicePowerFrame;
        private bool? _devicePowerSupported;

        private readonly SystemPowerCmd _systemPowerCommand = new SystemPowerCmd
        {
            MaxRetryCount = 3
        };

        private readonly Func<ICenFrame> _getFrameFunc;
        private readonly Func<bool> _canGetFrameFunc;

        /// <summary>
        /// Takes a delegate returning CenCombinedLampMuxFrame, which delegate covariance lets it
        /// store as Func&lt;ICenFrame&gt;. Only that frame type can supply power readings.
        /// </summary>
        public DevicePowerWrapper(Func<CenCombinedLampMuxFrame> getFrameFunc, Func<bool> canGetFrameFunc)
        {
            _getFrameFunc = getFrameFunc ?? (() => null);
            _canGetFrameFunc = canGetFrameFunc ?? (() => true);
        }
        /// <summary>
        /// GetVoltage and GetCurrent each execute the power command afresh and return one field of
        /// the reply, so reading both means two executions.
        /// </summary>
        public double? GetVoltage()
        {
            if (!IsDevicePowerFrameAvailable())
            {
                return null;
            }

            if (!_devicePowerFrame.IsInitialized)
            {
                return null;
            }

            if (!_devicePowerFrame.ExecuteCmd(_systemPowerCommand))
            {
                return null;
            }

            return _systemPowerCommand.Voltage;
        }

        public double? GetCurrent()
        {
            if (!IsDevicePowerFrameAvailable())
            {
                return null;
            }

            if (!_devicePowerFrame.IsInitialized)
            {
                return null;
            }

            if (!_devicePowerFrame.ExecuteCmd(_systemPowerCommand))
            {
                return null;
            }

            return _systemPowerCommand.Current;
        }

        /// <summary>
        /// Same caching rules as the other wrappers: false is cached only for a null frame or a
        /// failed probe.
        /// </summary>
        private bool IsDevicePowerFrameAvailable()
        {
            if (_devicePowerSupported.HasValue)
            {
                return _devicePowerSupported.Value;
            }

            if (_devicePowerFrame == null)
            {
                if (_canGetFrameFunc())
                {
                    _devicePowerFrame = _getFrameFunc();
                }
                else
                {
                    return false;
                }
            }

            if (_devicePowerFrame == null)
            {
                _devicePowerSupported = false;
                return _devicePowerSupported.Value;
            }

            if (!_devicePowerFrame.IsInitialized)
            {
                return false;
            }

            if (!_devicePowerFrame.ExecuteCmd(_systemPowerCommand))
            {
                _devicePowerSupported = false;
                return _devicePowerSupported.Value;
            }

            _devicePowerSupported = true;
            return true;
        }
    }
}
