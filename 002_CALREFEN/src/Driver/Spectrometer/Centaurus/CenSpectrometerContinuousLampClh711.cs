/*
 * Controls a CLH 711 continuous lamp through device commands sent via its frame. A motorised
 * selector closes the beam or opens it through no filter, the blue filter or the reduction filter,
 * and a lamp state command switches the lamp itself. PreSubcomponentsInit clears the temperature
 * history, derives Type from Filter and stamps DeviceId on the commands. PostSubcomponentsInit
 * then resets cached state, refreshes status and sends lamp state 1. The command objects are
 * single reused instances, so each method sets their flags and retry counts before executing, and
 * locks serialise status and power-on-time access. A service action switches the target voltage
 * between 5 V and 10 V and reinitialises the device afterwards.
 */
namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    using LiteDB;

    using CALREFEN.Babel;
    using CALREFEN.Composables;
    using CALREFEN.Composables.Action;
    using CALREFEN.Composables.Limitations;
    using CALREFEN.Driver.Core;
    using CALREFEN.Driver.Exceptions;
    using CALREFEN.Driver.Spectrometer.Centaurus.Element;
    using CALREFEN.LocalizationService;
    using CALREFEN.Common;
    using CALREFEN.Common.Constants;
    using CALREFEN.Common.UI;
    using CALREFEN.Common.Utility;
    using static CALREFEN.Driver.Core.SpectralContinuousLampBase;
    using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
    using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl;
    using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.MotorOss;
    using SolvoTia.Constants;

    [ComposableType(
        ComposableKind.SpectrometerContinuousLamp,
        "Cen Lamp CLH 711",
        "CLH 711")]
    public class CenSpectrometerContinuousLampClh711
        : CenSpectrometerContinuousLampBase,
          ILampControlStatus
    {
        [CALREFEN.Common.Reflection.ReflectionKnownType]
        public enum LampFilter
        {
            [LocalizedDescription("no filter")]
            None,
            [LocalizedDescription("filter 1")]
            Blue,
            [LocalizedDescription("filter 2")]
            Reduction
        }

        /// <summary>
        /// The numeric values are what SwitchMotorInternal sends as the position byte, so
        /// renumbering changes the position the motor drives to; SwitchLamp never chooses
        /// ZeroPosition.
        /// </summary>
        [CALREFEN.Common.Reflection.ReflectionKnownType]
        public enum MotorPosition
        {
            OpenWithNoFilter = 1,
            Closed = 2,
            OpenWithBlueFilter = 3,
            OpenWithReductionFilter = 4,
            ZeroPosition = 5
        }

        [Property(
            "index",
            "Index",
            "Hardware Reference",
            "Index of lamp",
            1u,
            AvailableValues = new object[]
                                  {
                                      1u,
                                      2u
                                  },
            EditorType = EditorType.ReadOnlyDropDown)]
        public override uint Index { get; set; }

        [Property(
            "hasshutter",
            "Shutter available",
            "Hardware Reference",
            "Does lamp have a shutter",
            true,
            IsVisible = false)]
        public override bool LampHasShutter { get; set; }

        /// <summary>
        /// Selects which open motor position SwitchLamp drives to and, through FilterToType, which
        /// lamp Type is reported.
        /// </summary>
        [Property(
            "filter",
            "Lamp filter",
            "Hardware Reference",
            "Used filter",
            LampFilter.None,
            AvailableValues = new object[]
                                  {
                                      LampFilter.None,
                                      LampFilter.Blue,
                                      LampFilter.Reduction
                                  },
            EditorType = EditorType.ReadOnlyDropDown,
            MayAffectOtherProperties = true)]
        public LampFilter Filter { get; set; }

        /// <summary>
        /// Not persisted; FilterToType recomputes it from Filter during PreSubcomponentsInit and
        /// UpdateComposableProperties.
        /// </summary>
        [Property(
            "LampHwType",
            "Lamp Type",
            "Hardware Reference",
            "LampType_Description",
            LampTypeContinousCLH711.Unspecified,
            IsReadonly = true,
            IsPersisted = false)]
        public SpectralContinuousLampBase.LampTypeContinousCLH711 Type { get; set; }

        [Property(
            "initopensmeasuringbeam",
            "Default state (open/on)",
            "Hardware Reference",
            "Is measuring beam open after initialization",
            true)]
        public override bool InitOpensMeasuringbeam { get; set; }

        [Property(
            "LampSwitchExtendedDelay",
            "LampSwitchExtendedDelayMs",
            "Switching times",
            "LampSwitchExtendedDelayMs_Description",
            0u)]
        public override uint LampSwitchExtendedDelay { get; set; }

        [Property(
            "shutteropendelay",
            "Shutter open delay in ms",
            "Switching times",
            "Switching time in milliseconds",
            0u)]
        public override uint ShutterOpenDelay { get; set; }

        [Property(
            "shutterclosedelay",
            "Shutter close delay in ms",
            "Switching times",
            "Switching time in milliseconds",
            0u)]
        public override uint ShutterCloseDelay { get; set; }

        /// <summary>
        /// Casts Type by its underlying value, so the numbering of the two enums must line up for
        /// range detection to see the right lamp.
        /// </summary>
        public override AutoWaveRangeDetection.LampType LampType => (AutoWaveRangeDetection.LampType)this.Type;

        [ComposableLink(
            ComposableKind.SpectrometerFrame,
            new[] { "Cen Clh711 Frame" },
            ComposableLinkChanging.NotChangeable,
            1,
            1)]
        public override IComposableCollection<ICenFrame> Frames { get; set; }

        #region Private


        /// <summary>
        /// Command objects are created once and reused for every call; their IsSetCmd, retry count
        /// and payload fields carry over between calls, so each use sets them first.
        /// </summary>
        private readonly LampInitCmd _lampInitCmd = new LampInitCmd();
        private readonly LampStateCmd _lampStateCmd = new LampStateCmd();

        private readonly LampPowerOnTimeCmd _lampPowerOnCmd = new LampPowerOnTimeCmd();

        private readonly LampGetStatusCmd _lampGetStateCmd = new LampGetStatusCmd();

        private readonly LampGetActualCmd _lampGetActualCmd = new LampGetActualCmd();

        private readonly LampGetTemperatureCmd _lampGetTemperatureCmd = new LampGetTemperatureCmd();

        private readonly MotorOssInitCmd _initOssCmd = new MotorOssInitCmd();

        private readonly MotorOssPositionSyncCmd _positionOssSyncCmd = new MotorOssPositionSyncCmd();

        /// <summary>
        /// Guards _lampPowerOnCmd, which SetPowerOnTimeInHours and GetPowerOnTimeInHours both
        /// reconfigure and read.
        /// </summary>
        private readonly object powerOnTimeLockObject = new object();

        /// <summary>
        /// Becomes true once MaximumLifeTimeHours has been read with a nonzero value, so Refresh
        /// reads it only once per initialization; PostSubcomponentsInit clears it.
        /// </summary>
        private bool _maximumLifeTimeHoursAvailable;
        /// <summary>
        /// Serialises Refresh so concurrent callers do not interleave on the shared status,
        /// actual-value and temperature commands.
        /// </summary>
        protected readonly object RefreshLockObject = new object();
        /// <summary>
        /// Int value of the motor position last reached successfully; -1 after
        /// PostSubcomponentsInit, so the first move is never skipped.
        /// </summary>
        private int _lastChannel;
        /// <summary>
        /// Absolute UtcNow tick count, set after each successful motor move to the move time plus
        /// the position command timeout.
        /// </summary>
        protected long _switchingTimeoutInTicks;
        /// <summary>
        /// Holds at most the three newest temperatures, oldest first; null until ClearTemperatures
        /// runs.
        /// </summary>
        private ConcurrentQueue<double> _lastTemperatures;
        /// <summary>
        /// Newest queued temperature as captured by RefreshTemperatureOfLastInternalRef; null after
        /// ClearTemperatures.
        /// </summary>
        private double? _temperatureOfLastInternalRef;

        #endregion

        #region ComposableBase members

        /// <summary>
        /// Runs before subcomponents initialise. It also forces LampHasShutter to true regardless
        /// of the persisted value.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            base.PreSubcomponentsInit();

            this.ClearTemperatures();
            this.FilterToType();
            this.SetDeviceIdOfCommands();

            this.LampHasShutter = true;
        }

        public override bool PostSubcomponentsInit()
        {
            // Cached state is reset before the base init, so a reinitialisation drives the motor
            // again and rereads the maximum lifetime.
            this._lastChannel = -1;
            this._maximumLifeTimeHoursAvailable = false;

            this.IsInitialized = base.PostSubcomponentsInit();
            if (this.IsInitialized)
            {
                // ReSharper disable once VirtualMemberCallInContructor
                this.Refresh(this.SupportedRefreshModes);
                // TemperatureInC converts to a non-null double?, so RefreshTemperatures queues the
                // current value (NaN after ClearTemperatures unless a refresh has read one) rather
                // than querying the device.
                this.RefreshTemperatures(this.TemperatureInC);
                this.RefreshTemperatureOfLastInternalRef();

                // Sends lamp state 1 after a successful base init, whatever InitOpensMeasuringbeam
                // says.
                this.SwitchLampInternal(true);
                this.SerialNo = this.ReadSerialNo();
            }

            return this.IsInitialized;
        }

        public override void SetDeviceIdOfCommands()
        {
            base.SetDeviceIdOfCommands();

            _lampInitCmd.DeviceId = DeviceId;
            _lampStateCmd.DeviceId = DeviceId;
            _lampPowerOnCmd.DeviceId = DeviceId;
            _lampGetStateCmd.DeviceId = DeviceId;
            _lampGetActualCmd.DeviceId = DeviceId;
            _lampGetTemperatureCmd.DeviceId = DeviceId;

            // Five lamp commands get a 2000 ms timeout; _lampInitCmd and the two motor commands
            // keep whatever timeout they already have.
            _lampStateCmd.TimeoutMs = 2000;
            _lampPowerOnCmd.TimeoutMs = 2000;
            _lampGetStateCmd.TimeoutMs = 2000;
            _lampGetActualCmd.TimeoutMs = 2000;
            _lampGetTemperatureCmd.TimeoutMs = 2000;

            _initOssCmd.DeviceId = DeviceId;
            _positionOssSyncCmd.DeviceId = DeviceId;
        }

        /// <summary>
        /// Reads the lamp state first and then writes state 1 or 0, each with up to three retries.
        /// The read only has to succeed, since this method does not use its result. Either failure
        /// throws DataServiceException.
        /// </summary>
        protected void SwitchLampInternal(bool openMeasuringBeam)
        {
            _lampStateCmd.IsSetCmd = false;
            _lampStateCmd.MaxRetryCount = 3;
            if (!ExecuteCmd(_lampStateCmd))
            {
                throw new DataServiceException(UniqueID, "error getting lamp status ", Name);
            }

            _lampStateCmd.State = (byte)(openMeasuringBeam ? 1 : 0);
            _lampStateCmd.IsSetCmd = true;
            _lampStateCmd.MaxRetryCount = 3;
            if (!ExecuteCmd(_lampStateCmd))
            {
                throw new DataServiceException(UniqueID, "error switching lamp", Name);
            }
        }

        /// <summary>
        /// Drives the filter and shutter motor with a synchronous position command sent through the
        /// frame.
        /// </summary>
        protected void SwitchMotorInternal(MotorPosition channel)
        {
            // Drive to position is quite slow (1.2 sec, with startup & initialization more than 2secs).
            // So only switch when another channel shall be set  
            if (_lastChannel == (int)channel)
            {
                return;
            }

            var sw = new Stopwatch();
            sw.Start();
            _positionOssSyncCmd.IsSetCmd = true;
            _positionOssSyncCmd.Position = Convert.ToByte(channel);
            if (!Frame.ExecuteCmd(_positionOssSyncCmd))
            {
                // A nonzero Status means the device answered with an error code; otherwise the
                // failure is reported as a timeout of the configured TimeoutMs.
                if (_positionOssSyncCmd.Status != 0)
                {
                    throw new DataServiceException(
                        UniqueID,
                        $"Error DriveToPositionSync {_positionOssSyncCmd.DestAddr:X}, Error: 0x{_positionOssSyncCmd.Status:X} ({_positionOssSyncCmd.StatusAsEnum})",
                        Name);
                }

                throw new DataServiceException(
                    UniqueID,
                    $"Error DriveToPositionSync {_positionOssSyncCmd.DestAddr:X}, Timeout: {_positionOssSyncCmd.TimeoutMs} ms",
                    Name);
            }

            var elapsedTime = sw.ElapsedMilliseconds;
            // Recorded only after success, so a failed move is attempted again on the next call
            // for the same position.
            _lastChannel = (int)channel;

            // For example, a TimeoutMs of 3000 adds 3000 × 10000 = 30,000,000 ticks to the current
            // time.
            _switchingTimeoutInTicks = CalrefenDateTime.UtcNow.Ticks + (_positionOssSyncCmd.TimeoutMs * TimeSpan.TicksPerMillisecond);
        }

        /// <summary>
        /// Maps openMeasuringBeam and Filter to a motor position, then drives the motor only if
        /// switchShutter is set and switches the lamp only if switchLamp is set, motor first.
        /// </summary>
        protected override void SwitchLamp(
            bool openMeasuringBeam,
            bool switchLamp,
            bool switchShutter)
        {
            var targetPosition = MotorPosition.Closed;

            if (openMeasuringBeam)
            {
                if (this.Filter == LampFilter.Blue)
                {
                    targetPosition = MotorPosition.OpenWithBlueFilter;
                }
                else if (this.Filter == LampFilter.Reduction)
                {
                    targetPosition = MotorPosition.OpenWithReductionFilter;
                }
                else
                {
                    targetPosition = MotorPosition.OpenWithNoFilter;
                }
            }

            if (switchShutter)
            {
                this.SwitchMotorInternal(targetPosition);
            }

            if (switchLamp)
            {
                // While LampHasShutter is true, as PreSubcomponentsInit sets it, state 1 is sent
                // even when closing the beam, so only the motor's Closed position shuts it.
                this.SwitchLampInternal(openMeasuringBeam || this.LampHasShutter);
            }
        }

        /// <summary>
        /// Sets the default shown for the LampHwType property to the Type derived from the current
        /// Filter; First throws InvalidOperationException if the base list has no such property.
        /// </summary>
        protected override List<PropertyAttribute> UpdateComposableProperties(List<PropertyAttribute> properties)
        {
            properties = base.UpdateComposableProperties(properties);

            var defectiveStatusProperty = properties.First(x => x.Name == "LampHwType");
            this.FilterToType();
            defectiveStatusProperty.DefaultValue = this.Type;

            return properties;
        }

        /// <summary>
        /// Fails with both wavelengths at 0 when Type is Unspecified, which FilterToType yields for
        /// the reduction filter; otherwise looks up the range by the integer value of Type.
        /// </summary>
        public override bool AutoRangeDetect(int rangeIndex, out double minWave, out double maxWave, bool cooledNir)
        {
            if (this.Type == LampTypeContinousCLH711.Unspecified)
            {
                minWave = maxWave = 0;
                return false;
            }
            AutoWaveRangeDetection.GetLampRange(rangeIndex, (int)this.Type, out minWave, out maxWave, cooledNir);
            return true;
        }

        /// <summary>
        /// None gives CLH, Blue gives CLHBLUE, and Reduction or any other value gives Unspecified.
        /// </summary>
        private void FilterToType()
        {
            switch (this.Filter)
            {
                case LampFilter.None:
                    this.Type = LampTypeContinousCLH711.CLH;
                    break;
                case LampFilter.Blue:
                    this.Type = LampTypeContinousCLH711.CLHBLUE;
                    break;
                default:
                    this.Type = LampTypeContinousCLH711.Unspecified;
                    break;
            }
        }

        /// <summary>
        /// Writes identification, firmware, setpoint, lifetime and temperature values into the
        /// given section. Any exception ends writing silently and leaves the entries already
        /// written.
        /// </summary>
        public override void WriteHardwareInfoToIni(IIniFileWrapper ini, string section)
        {
            try
            {
                // The firmware bundle version is read before any entry is written, so if that read
                // fails nothing is written at all.
                var bundleVersion = this.ReadFirmwareBundleVersion().ToString();

                ini.WriteIniValue(section, "CAN-address", _descriptorAndDevicePropertyHandling.DestAddressCan.ToString("X"));
                if (!string.IsNullOrWhiteSpace(this.SerialNo))
                {
                    ini.WriteIniValue(section, "BoardSerial", this.SerialNo);
                }

                ini.WriteIniValue(section, "HardwareVersion", this.ReadHwName());

                ini.WriteIniValue(section, "FW-version", this.Frame.FwVersion);
                ini.WriteIniValue(section, "FW-Name", this.Frame.FwName);
                ini.WriteIniValue(section, "FW-Date", this.Frame.FwDate);
                ini.WriteIniValue(section, "Firmware bundle version", bundleVersion);
                var firmwareBundleInfo = this.ReadFirmwareBundleInfo();
                if (!string.IsNullOrWhiteSpace(firmwareBundleInfo))
                {
                    ini.WriteIniValue(section, "Firmware bundle info", firmwareBundleInfo);
                }

                ini.WriteIniValue(section, "Device revision", this.ReadDeviceRevision().ToString());
                var sapNo = this.ReadSapNo();
                if (!string.IsNullOrWhiteSpace(sapNo))
                {
                    ini.WriteIniValue(section, "SAP number", sapNo);
                }

                // Setpoints and temperature use two decimals with the invariant culture, so the
                // separator is always a dot, e.g. 12.5 becomes 12.50.
                ini.WriteIniValue(section, DescriptorDefinitions.DescriptorEntrySpecialNames.LampDefaultSetPoint1, _descriptorAndDevicePropertyHandling.ReadLampDefaultSetPoint1().ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
                ini.WriteIniValue(section, DescriptorDefinitions.DescriptorEntrySpecialNames.LampDefaultSetPoint2, _descriptorAndDevicePropertyHandling.ReadLampDefaultSetPoint2().ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
                ini.WriteIniValue(section, "Life time in hours", GetPowerOnTimeInHours().ToString());
                ini.WriteIniValue(section, DescriptorDefinitions.DescriptorEntrySpecialNames.MaximumLifeTime, _descriptorAndDevicePropertyHandling.ReadLampMaximumLifeTimeHours().ToString());

                ini.WriteIniValue(section, "TemperatureInC", GetTemperatureInternal(DeviceId).ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region ILampControlStatus
        /// <summary>
        /// Status values filled in by Refresh for the flags it is asked for; values not refreshed
        /// keep their last reading.
        /// </summary>
        public LampElectricCurrentState ElectricCurrentState { get; private set; }
        public LampLifetimeState LifetimeState { get; private set; }
        public LampOutputVoltageState OutputVoltageState { get; private set; }
        public LampTemperatureState TemperatureState { get; private set; }
        public uint MaximumLifeTimeHours { get; private set; }
        public uint CurrentLifeTimeHours { get; private set; }
        public uint VoltageMv { get; private set; }
        public uint CurrentMa { get; private set; }
        public double TemperatureInC { get; private set; }

        /// <summary>
        /// Refreshes only the members whose flags are set in mode, under RefreshLockObject. It
        /// throws NotInitializedException before touching the device if the lamp is not
        /// initialised.
        /// </summary>
        public void Refresh(LampStatusRefreshMode mode)
        {
            lock (RefreshLockObject)
            {
                if (!IsInitialized)
                {
                    throw new NotInitializedException(UniqueID, "", Name);
                }

                // One status command serves all four state flags, so it is sent once when any of
                // them is requested.
                if ((mode & (LampStatusRefreshMode.ElectricCurrentState | LampStatusRefreshMode.LifeTimeState
                    | LampStatusRefreshMode.OutputVoltageState | LampStatusRefreshMode.TemperatureState)) != 0)
                {
                    _lampGetStateCmd.MaxRetryCount = 3u;
                    if (!this.Frame.ExecuteCmd(_lampGetStateCmd))
                    {
                        throw new DataServiceException(UniqueID, "error receiving status of lamp", Name);
                    }

                    if (mode.HasFlag(LampStatusRefreshMode.ElectricCurrentState))
                    {
                        ElectricCurrentState = _lampGetStateCmd.ElectricCurrentState;
                    }

                    if (mode.HasFlag(LampStatusRefreshMode.LifeTimeState))
                    {
                        LifetimeState = _lampGetStateCmd.LifetimeState;
                    }

                    if (mode.HasFlag(LampStatusRefreshMode.OutputVoltageState))
                    {
                        OutputVoltageState = _lampGetStateCmd.OutputVoltageState;
                    }

                    if (mode.HasFlag(LampStatusRefreshMode.TemperatureState))
                    {
                        TemperatureState = _lampGetStateCmd.TemperatureState;
                    }
                }

                // Comes from the descriptor and is read at most once per initialization. A value
                // of 0 counts as a read failure and leaves the flag unset, so the next request
                // reads again.
                if (mode.HasFlag(LampStatusRefreshMode.MaximumLifeTimeHours) && !_maximumLifeTimeHoursAvailable)
                {
                    this.MaximumLifeTimeHours = _descriptorAndDevicePropertyHandling.ReadLampMaximumLifeTimeHours();
                    if (MaximumLifeTimeHours == 0)
                    {
                        throw new DataServiceException(UniqueID, "error receiving recommended maximum life time of lamp", Name);
                    }

                    _maximumLifeTimeHoursAvailable = true;
                }

                if (mode.HasFlag(LampStatusRefreshMode.CurrentLifeTimeHours))
                {
                    this.CurrentLifeTimeHours = GetPowerOnTimeInHours();
                }

                // Voltage and current come from one command, so requesting either flag updates
                // both.
                if (mode.HasFlag(LampStatusRefreshMode.VoltageMv) || mode.HasFlag(LampStatusRefreshMode.CurrentMa))
                {
                    _lampGetActualCmd.MaxRetryCount = 3u;
                    if (!this.Frame.ExecuteCmd(_lampGetActualCmd))
                    {
                        throw new DataServiceException(UniqueID, "error receiving voltage and current of lamp", Name);
                    }

                    VoltageMv = _lampGetActualCmd.Voltage;
                    CurrentMa = _lampGetActualCmd.Current;
                }

                if (mode.HasFlag(LampStatusRefreshMode.TemperatureInC))
                {
                    this.TemperatureInC = this.GetTemperatureInternal(DeviceId);
                }
            }
        }

        /// <summary>
        /// Sets the temperature command's DeviceId to the argument, and that id stays on the shared
        /// command for later calls.
        /// </summary>
        protected virtual double GetTemperatureInternal(byte deviceId)
        {
            _lampGetTemperatureCmd.IsSetCmd = false;
            _lampGetTemperatureCmd.MaxRetryCount = 3;
            _lampGetTemperatureCmd.DeviceId = deviceId;
            if (!Frame.ExecuteCmd(_lampGetTemperatureCmd))
            {
                throw new DataServiceException(UniqueID, "error receiving temperature of lamp", Name);
            }
            return _lampGetTemperatureCmd.TemperatureInC;
        }


        /// <summary>
        /// Refresh does not consult this value; it acts on whatever flags are passed to it.
        /// </summary>
        public LampStatusRefreshMode SupportedRefreshModes
        {
            get
            {
                // No status modes are supported
                return LampStatusRefreshMode.None;
            }
        }

        /// <summary>
        /// Service-mode action. It shows the measured output voltage and lets the user choose a 5 V
        /// or 10 V target for this lamp's slot. When the change is accepted, it writes the target,
        /// reinitialises the device and reports the newly measured voltage. It initialises the
        /// device for the action only if needed, and deinitialises it afterwards only in that case.
        /// </summary>
        [ComposableAction(
            "ChangeLampVoltage",
            "://L/SChangeLampVoltage",
            "://L/S",
            IsServiceModeOnly = true)]
        public ComposableActionResult ChangeLampVoltage(ServiceModeActionParameter parameter)
        {
            // When Value is set, even lowering the voltage asks for confirmation.
            var silent = parameter.Value;
            var title = "ChangeLampVoltage".Localize();
            var abortMessage = "Aborted by user or error. No changes were made.".Localize();

            var wasAlreadyInitialized = IsInitialized;
            try
            {
                if (!wasAlreadyInitialized)
                {
                    Init();
                }

                var asSpecCLH = this;
                asSpecCLH.Refresh(LampStatusRefreshMode.VoltageMv);
                var actualVoltageMv = asSpecCLH.VoltageMv;

                // Index 1 or 2 becomes slot 0 or 1.
                var pos = (int)Index - 1;
                var actualConfiguredVoltage = asSpecCLH.GetTargetVoltageMv(pos);
                int defaultButtonIndex;

                // Preselects the button matching the configured target: 5000 mV selects 5 V, 10000
                // mV selects 10 V, and anything else preselects Cancel.
                if (actualConfiguredVoltage == 5000)
                {
                    defaultButtonIndex = 0;
                }
                else if (actualConfiguredVoltage == 10000)
                {
                    defaultButtonIndex = 1;
                }
                else
                {
                    defaultButtonIndex = 2;
                }

                int configChoice = SpectrometerDeviceBase.MsgBox(
                    "AskLampVoltage".Localize(),
                    "",
                    (MessageDialogStyle)(MessageDialogCommandAreaStyle.BlueCommandArea | MessageDialogCommandAreaStyle.Stack),
                    defaultButtonIndex,
                    new[]
                    {
                        "5 V".Localize(), 
                        "10 V".Localize(), 
                        "Button_Cancel".Localize()
                    });

                uint newConfiguredVoltage;

                if (configChoice == 0)
                {
                    newConfiguredVoltage = 5000;
                }
                else if (configChoice == 1)
                {
                    newConfiguredVoltage = 10000;
                }
                else
                {
                    // Cancel, or any other return value, keeps the configured voltage, so no
                    // change follows.
                    newConfiguredVoltage = actualConfiguredVoltage;
                }
                
                var infoMessage = string.Format(
                    "OutputVoltage{0}".Localize(), 
                    actualVoltageMv/1000.0);
                infoMessage += Environment.NewLine;
                if (actualConfiguredVoltage != newConfiguredVoltage)
                {
                    infoMessage += string.Format("Configured voltage: {0:F3} -> {1:F3} V", actualConfiguredVoltage / 1000.0, newConfiguredVoltage / 1000.0); 
                }
                else
                {
                    infoMessage += string.Format("Configured voltage: {0:F3} V (not changed)", actualConfiguredVoltage / 1000.0);
                }
                infoMessage += Environment.NewLine;

                // A change needs a differing value plus either a non-silent lowering or a Yes in
                // the dialog, and the dialog appears only when the first branch fails. E.g. 10000
                // to 5000 without silent is applied directly, while 5000 to 10000 always asks.
                bool doChange = actualConfiguredVoltage != newConfiguredVoltage 
                    && ((!silent && newConfiguredVoltage <= actualConfiguredVoltage)
                        ||
                        SpectrometerDeviceBase.MsgBox(
                        "Save new voltage on hardware (measuring head can be damaged) ?"
                            .Localize(),
                        infoMessage,
                        MessageDialogStyle.YesNo,
                        1,
                        new[]
                            {
                                "Button_Yes".Localize(),
                                "Button_No".Localize()
                            }) == 0);
                if (doChange)
                {
                    // Both slots are written with the same value, the other slot first.
                    asSpecCLH.SetTargetVoltageMv(pos == 0 ? 1 : 0, newConfiguredVoltage); // Dummy set for other lamp
                    asSpecCLH.SetTargetVoltageMv(pos, newConfiguredVoltage);
                    // After DeInit, a 2 s pause and Init, the voltage is measured again for the
                    // report.
                    DeInit();
                    Thread.Sleep(2000);
                    Init();
                    asSpecCLH.Refresh(LampStatusRefreshMode.VoltageMv);
                    actualVoltageMv = asSpecCLH.VoltageMv;
                    infoMessage += string.Format("FinalOutputVoltage{0}".Localize(), actualVoltageMv / 1000.0);
                    infoMessage += Environment.NewLine;
                    infoMessage += "Changes are saved on hardware.".Localize();
                }
                else
                {
                    infoMessage += abortMessage;
                }

                return new ComposableActionResult(
                    doChange,
                    title,
                    infoMessage,
                    true);

            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Leaves the initialisation state as it was found: a lamp that was already
                // initialised stays so.
                if (!wasAlreadyInitialized)
                {
                    DeInit();
                }
            }
        }

        /// <summary>
        /// Starts a new empty history, clears the reference temperature to null and sets
        /// TemperatureInC to NaN.
        /// </summary>
        public void ClearTemperatures()
        {
            _lastTemperatures = new ConcurrentQueue<double>();
            _temperatureOfLastInternalRef = null;
            TemperatureInC = double.NaN;
        }

        /// <summary>
        /// Null makes it read the device through Refresh first. The value is then queued and the
        /// oldest dropped beyond three, e.g. 20, 21, 22 then 23 leaves 21, 22, 23.
        /// </summary>
        public void RefreshTemperatures(double? temperature)
        {
            if (!temperature.HasValue)
            {
                Refresh(LampStatusRefreshMode.TemperatureInC);
                temperature = TemperatureInC;
            }
            
            _lastTemperatures.Enqueue(temperature.Value);
            if (_lastTemperatures.Count > 3)
            {
                double value;
                _lastTemperatures.TryDequeue(out value);
            }
        }

        /// <summary>
        /// Takes the newest queued temperature; an empty queue yields 0 rather than null.
        /// </summary>
        public void RefreshTemperatureOfLastInternalRef()
        {
            _temperatureOfLastInternalRef = _lastTemperatures.LastOrDefault();
        }


        /// <summary>
        /// Returns null before ClearTemperatures has run, otherwise a snapshot array ordered oldest
        /// first.
        /// </summary>
        public double[] GetTemperatures()
        {
            if (_lastTemperatures == null)
            {
                return null;
            }

            return _lastTemperatures.ToArray();
        }

        public double? GetTemperatureOfLastInternalRef()
        {
            return _temperatureOfLastInternalRef;
        }
        #endregion
        
        /// <summary>
        /// Writes the power-on counter, then sends the lamp init command; either failure throws,
        /// and finally restores the saved DeviceId on both commands.
        /// </summary>
        public void SetPowerOnTimeInHours(uint hours)
        {
            lock (powerOnTimeLockObject)
            {
                var oldId = _lampPowerOnCmd.DeviceId;
                try
                {
                    _lampPowerOnCmd.IsSetCmd = true;
                    _lampPowerOnCmd.MaxRetryCount = 3;
                    _lampPowerOnCmd.PowerOnTimeInHour = hours;
                    if (!this.Frame.ExecuteCmd(_lampPowerOnCmd))
                    {
                        throw new DataServiceException(UniqueID, "error setting life time of lamp", Name);
                    }

                    //Sync so that counter is stored in FRAM
                    if (!this.Frame.ExecuteCmd(_lampInitCmd))
                    {
                        throw new DataServiceException(UniqueID, "error reinitializing lamp", Name);
                    }
                }
                finally
                {
                    _lampPowerOnCmd.DeviceId = oldId;
                    _lampInitCmd.DeviceId = oldId;
                }
            }
        }
        /// <summary>
        /// Reads the counter under the same lock and returns the value left in the shared command
        /// after the read.
        /// </summary>
        public uint GetPowerOnTimeInHours()
        {
            lock (powerOnTimeLockObject)
            {
                var oldId = _lampPowerOnCmd.DeviceId;
                try
                {
                    _lampPowerOnCmd.IsSetCmd = false;
                    _lampPowerOnCmd.MaxRetryCount = 3;

                    if (!this.Frame.ExecuteCmd(_lampPowerOnCmd))
                    {
                        throw new DataServiceException(UniqueID, "error receiving life time of lamp", Name);
                    }
                }
                finally
                {
                    _lampPowerOnCmd.DeviceId = oldId;
                }

                return _lampPowerOnCmd.PowerOnTimeInHour;
            }

        }

    }
}
