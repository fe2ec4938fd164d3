/*
 * Drives an internal continuous lamp through its frame by sending lamp-control commands that all
 * carry the device's id, and reads back status flags, voltage, current, lifetime hours and
 * temperature. Initialization has two phases. The pre phase clears the temperature history and
 * assigns the device id to the commands. The post phase sends a lamp init command unless the frame
 * is a combined lamp mux frame, then refreshes every supported value and seeds the temperature
 * history. Status reads are serialized under one lock, and power-on-time reads and writes under
 * another, because each method reconfigures a shared command object before sending it.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Composables.StatusValues;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DescriptorAndDevicePropertyHandling;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableType(ComposableKind.SpectrometerContinuousLamp, "Cen Lamp Internal")]
    public class CenSpectrometerContinuousLampIntern :
        CenSpectrometerContinuousNot711LampBase,
        ILampControlStatus, ILampOperatingHours
    {
        #region Fields

        /// <summary>
        /// Set once maximum lifetime hours have been read as nonzero, so Refresh stops reading them
        /// again; PostSubcomponentsInit clears it so each init reads the value anew.
        /// </summary>
        private bool _maximumLifeTimeHoursAvailable;

        /// <summary>
        /// Rolling window holding the newest temperatures, trimmed to three by RefreshTemperatures.
        /// ClearTemperatures replaces it with an empty queue; GetTemperatures returns null while it
        /// is still unset.
        /// </summary>
        private ConcurrentQueue<double> _lastTemperatures;

        /// <summary>
        /// Snapshot of the newest queued temperature, taken at an internal reference; null after
        /// ClearTemperatures.
        /// </summary>
        private double? _temperatureOfLastInternalRef;

        /// <summary>
        /// NaN after ClearTemperatures, meaning no temperature has been read yet.
        /// </summary>
        private double _temperatureInC;

        /// <summary>
        /// Commands are single reused instances whose IsSetCmd, retry count and device id are
        /// changed before each send, so two callers sharing one command must not interleave.
        /// </summary>
        protected readonly LampInitCmd _lampInitCmd = new LampInitCmd();
        private readonly LampStateCmd _lampStateCmd = new LampStateCmd();
        private readonly LampPowerOnTimeCmd _lampPowerOnCmd = new LampPowerOnTimeCmd();
        private readonly LampGetStatusCmd _lampGetStateCmd = new LampGetStatusCmd();
        private readonly LampGetActualCmd _lampGetActualCmd = new LampGetActualCmd();
        private readonly LampGetTemperatureCmd _lampGetTemperatureCmd = new LampGetTemperatureCmd();

        /// <summary>
        /// Guards _lampPowerOnCmd in SetPowerOnTimeInHours and GetPowerOnTimeInHours, which set
        /// IsSetCmd to opposite values on the same object.
        /// </summary>
        private readonly object PowerOnTimeLockObject = new object();

        /// <summary>
        /// Serializes Refresh; it is protected so derived lamps can take the same lock.
        /// </summary>
        protected readonly object RefreshLockObject = new object();

        #endregion Fields

        #region Ctors

        #endregion Ctors

        #region Properties

        [ComposableLink(ComposableKind.SpectrometerFrame, "Cen Lamp Frame")]
        public override IComposableCollection<ICenFrame> Frames { get; set; }

        [Property("hasshutter", "Shutter available", "Hardware Reference",
            "Does lamp have a shutter", false, IsVisible = false)]
        public override bool LampHasShutter { get; set; }

        /// <summary>
        /// Only Refresh writes these four states, and only for the flags present in its mode.
        /// </summary>
        public LampElectricCurrentState ElectricCurrentState { get; private set; }
        public LampLifetimeState LifetimeState { get; private set; }
        public LampOutputVoltageState OutputVoltageState { get; private set; }
        public LampTemperatureState TemperatureState { get; private set; }

        /// <summary>
        /// Read from the device descriptor once per init and kept until the next init.
        /// </summary>
        [StatusValueProperty("Lamp Maximum Life Time", StatusValueClass.Condition,
            StatusValueScope.Device, Unit = EngineeringUnitCode.h)]
        public uint MaximumLifeTimeHours { get; private set; }

        [StatusValueProperty("Lamp Life Time", StatusValueClass.Condition, StatusValueScope.Device,
            Unit = EngineeringUnitCode.h)]
        public uint CurrentLifeTimeHours { get; private set; }

        [StatusValueProperty("Lamp Voltage", StatusValueClass.Condition, StatusValueScope.Device,
            Unit = EngineeringUnitCode.mV)]
        public uint VoltageMv { get; private set; }

        [StatusValueProperty("Lamp Current Drain", StatusValueClass.Condition, StatusValueScope.Device,
            Unit = EngineeringUnitCode.mA)]
        public uint CurrentMa { get; private set; }

        [StatusValueProperty("Lamp Temperature", StatusValueClass.Condition, StatusValueScope.Device,
            DisplayName = "Lamp Temperature", Unit = EngineeringUnitCode.h)]
        public double TemperatureInC
        {
            get { return _temperatureInC; }
            private set
            {
                _temperatureInC = value;
                // Raises the status notification itself, whereas Refresh raises it explicitly for
                // the other values. ClearTemperatures writes the backing field directly, so
                // resetting to NaN raises nothing.
                OnStatusValuePropertyChanged(value);
            }
        }

        /// <summary>
        /// The union of every refresh flag; PostSubcomponentsInit passes it to read everything in
        /// one call.
        /// </summary>
        public LampStatusRefreshMode SupportedRefreshModes => LampStatusRefreshMode.ElectricCurrentState |
                                                              LampStatusRefreshMode.LifeTimeState |
                                                              LampStatusRefreshMode.OutputVoltageState |
                                                              LampStatusRefreshMode.TemperatureState |
                                                              LampStatusRefreshMode.MaximumLifeTimeHours |
                                                              LampStatusRefreshMode.CurrentLifeTimeHours |
                                                              LampStatusRefreshMode.VoltageMv |
                                                              LampStatusRefreshMode.CurrentMa |
                                                              LampStatusRefreshMode.TemperatureInC;
        #endregion Properties

        #region Methods

        /// <summary>
        /// Each init starts with an empty temperature history, and every command is given the
        /// current DeviceId before the post phase sends any of them.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            base.PreSubcomponentsInit();
            ClearTemperatures();
            SetDeviceIdOfCommands();
        }

        public override bool PostSubcomponentsInit()
        {
            // Forces Refresh below to read maximum lifetime hours again on this init.
            _maximumLifeTimeHoursAvailable = false;

            // A combined lamp mux frame skips the init command. Otherwise a failed init throws,
            // and the base post-init does not run.
            if (!(Frame is CenCombinedLampMuxFrame))
            {
                // initialize after CAN frame allocation
                if (!Frame.ExecuteCmd(_lampInitCmd))
                    throw new DataServiceException(UniqueID, "error reinitializing lamp", Name);
            }

            // Must be set before Refresh, which throws NotInitializedException while IsInitialized
            // is false.
            IsInitialized = base.PostSubcomponentsInit();

            if (IsInitialized)
            {
                Refresh(SupportedRefreshModes);
                // Enqueues the temperature Refresh just read instead of reading it a second time,
                // then snapshots it as the temperature of the last internal reference.
                RefreshTemperatures(TemperatureInC);
                RefreshTemperatureOfLastInternalRef();
            }

            return IsInitialized;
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

            // Every command except the init command gets a 2000 ms timeout; the init command keeps
            // whatever timeout it already has.
            _lampStateCmd.TimeoutMs = 2000;
            _lampPowerOnCmd.TimeoutMs = 2000;
            _lampGetStateCmd.TimeoutMs = 2000;
            _lampGetActualCmd.TimeoutMs = 2000;
            _lampGetTemperatureCmd.TimeoutMs = 2000;
        }

        protected override void SwitchLamp(bool openMeasuringBeam, bool switchLamp, bool switchShutter)
        {
            // Lampe an/aus schalten
            _lampStateCmd.State = (byte)(openMeasuringBeam ? 1 : 0);
            // Each send is a set command and is retried up to three times; a final failure throws.
            _lampStateCmd.IsSetCmd = true;
            _lampStateCmd.MaxRetryCount = 3;
            if (!ExecuteCmd(_lampStateCmd))
                throw new DataServiceException(UniqueID, "error switching lamp", Name);
        }

        /// <summary>
        /// Writes identity, firmware, descriptor settings and live readings into one ini section.
        /// Any exception is swallowed, so entries written before the failure stay and the rest,
        /// including the base class's entries, are missing. OFRA10c lamps skip the two default set
        /// points.
        /// </summary>
        public override void WriteHardwareInfoToIni(IIniFileWrapper ini, string section)
        {
            try
            {
                var isOfra10C = Type == LampTypeContinousCen.OFRA10c;
                var bundleVersion = ReadFirmwareBundleVersion().ToString();

                // The CAN address is written as uppercase hex, e.g. 26 becomes "1A".
                ini.WriteIniValue(section, "CAN-address", _descriptorAndDevicePropertyHandling.DestAddressCan.ToString("X"));
                ini.WriteIniValue(section, "HardwareVersion", ReadHwName());
                ini.WriteIniValue(section, "FW-version", Frame.FwVersion);
                ini.WriteIniValue(section, "FW-Name", Frame.FwName);
                ini.WriteIniValue(section, "FW-Date", Frame.FwDate);

                ini.WriteIniValue(section, "Firmware bundle version", bundleVersion);

                var bundleInfo = ReadFirmwareBundleInfo();
                if (!string.IsNullOrWhiteSpace(bundleInfo))
                    ini.WriteIniValue(section, "Firmware bundle info", bundleInfo);

                ini.WriteIniValue(section, "Device revision", ReadDeviceRevision().ToString());

                var sapNo = ReadSapNo();
                if (!string.IsNullOrWhiteSpace(sapNo))
                    ini.WriteIniValue(section, "SAP number", sapNo);

                ini.WriteIniValue(section, DescriptorDefinitions.DescriptorEntrySpecialNames.InactivityTimeoutEnabled, _descriptorAndDevicePropertyHandling.ReadLampInactivityTimeoutEnabled().ToString());
                ini.WriteIniValue(section, DescriptorDefinitions.DescriptorEntrySpecialNames.InactivityTimeout, _descriptorAndDevicePropertyHandling.ReadLampInactivityTimeoutSeconds().ToString());

                var productRevision = _descriptorAndDevicePropertyHandling.ReadProductRevision();
                if (!string.IsNullOrWhiteSpace(productRevision))
                    ini.WriteIniValue(section, "ProductRevision", productRevision);

                ini.WriteIniValue(section, "Active channel", Index.ToString());

                // RefreshVoltageCurrent returns without reading when the lamp is not initialized,
                // so the voltage and current written may be the values from an earlier read.
                RefreshVoltageCurrent();
                ini.WriteIniValue(section, "Active channel voltage in mV", VoltageMv.ToString());
                ini.WriteIniValue(section, "Active channel current in mA", CurrentMa.ToString());

                var lifeTimeInHours = GetPowerOnTimeInHours();
                ini.WriteIniValue(section, "Life time in hours", lifeTimeInHours.ToString());

                ini.WriteIniValue(section, DescriptorDefinitions.DescriptorEntrySpecialNames.MaximumLifeTime, _descriptorAndDevicePropertyHandling.ReadLampMaximumLifeTimeHours().ToString());

                // Written with two decimals in the invariant culture, e.g. 23.456 becomes "23.46"
                // whatever the machine's locale.
                ini.WriteIniValue(section, "TemperatureInC", GetTemperatureInternal(DeviceId).ToString("F2", CultureInfo.InvariantCulture));

                if (!isOfra10C)
                {
                    ini.WriteIniValue(section, DescriptorDefinitions.DescriptorEntrySpecialNames.LampDefaultSetPoint1, _descriptorAndDevicePropertyHandling.ReadLampDefaultSetPoint1().ToString());
                    ini.WriteIniValue(section, DescriptorDefinitions.DescriptorEntrySpecialNames.LampDefaultSetPoint2, _descriptorAndDevicePropertyHandling.ReadLampDefaultSetPoint2().ToString());
                }

                base.WriteHardwareInfoToIni(ini, section);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Throws DuplicateObjectException only when another internal lamp is on the same frame
        /// instance with the same Index and both parent devices are enabled; composables of other
        /// types are ignored.
        /// </summary>
        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            if (IgnoreAdvertiseAndCheck)
                return;

            var other = composable as CenSpectrometerContinuousLampIntern;
            if (other != null)
            {
                if (!ReferenceEquals(Frame, other.Frame))
                    return;

                if (Index == other.Index && IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
                    throw new DuplicateObjectException(UniqueID, composable.UniqueID, "continuous lamp intern", Name, composable.Name);
            }
        }

        #region Action Handler

        [ComposableActionAttribute("ChangeLampVoltage", "://L/SChangeLampVoltage", "://L/S", IsServiceModeOnly = true)]
        public ComposableActionResult ChangeLampVoltage(ServiceModeActionParameter parameter)
        {
            // When this flag is false, lowering the target voltage (10 V to 5 V) is saved without
            // asking; in every other changed case the operator must confirm.
            var save = parameter.Value;
            var title = "ChangeLampVoltage".Localize();
            var notSaved = "Aborted by user or error. No changes were made.".Localize();

            // Remembers whether the lamp was initialized on entry, so the finally block
            // deinitializes only a lamp this action initialized.
            var initialized = IsInitialized;
            try
            {
                if (!initialized)
                    Init();

                var composable = this;
                composable.Refresh(LampStatusRefreshMode.VoltageMv);
                var outputVoltageMv = composable.VoltageMv;
                // Index is 1-based and channel numbers are 0-based, e.g. Index 1 gives lampNumber
                // 0.
                var lampNumber = (int)Index - 1;
                var settingVoltageMv = composable.GetTargetVoltageMv(lampNumber);
                int choice;
                // Chooses the dialog's default button: 5000 mV preselects 5 V, 10000 mV preselects
                // 10 V, and any other value preselects Cancel.
                if (settingVoltageMv == 5000)
                    choice = 0;
                else if (settingVoltageMv == 10000)
                    choice = 1;
                else
                    choice = 2;

                // Millivolts are shown as volts, e.g. 5000 becomes 5.
                var question = string.Format("AskLampVoltage_Extended{0}{1}".Localize(), settingVoltageMv / 1000.0, outputVoltageMv / 1000.0);
                var answer = SpectrometerDeviceBase.MsgBox("AskLampVoltage".Localize(), question, CALREFEN.Common.UI.MessageDialogStyle.YesNoCancel, choice, "Button_5V".Localize(), "Button_10V".Localize(), "Button_Cancel".Localize());
                uint selectedVoltageMv;
                // Cancel, or any answer other than 0 or 1, keeps the current setting, so doSave
                // below is false.
                if (answer == 0)
                    selectedVoltageMv = 5000;
                else if (answer == 1)
                    selectedVoltageMv = 10000;
                else
                    selectedVoltageMv = settingVoltageMv;

                var message = string.Format("OutputVoltage{0}".Localize() + Environment.NewLine, outputVoltageMv / 1000.0);
                if (settingVoltageMv !=  selectedVoltageMv)
                    message += string.Format("ConfiguredVoltageChanged{0}{1}".Localize(), settingVoltageMv / 1000.0, selectedVoltageMv / 1000.0);
                else
                    message += string.Format("ConfiguredVoltageUnchanged{0}".Localize(), settingVoltageMv / 1000.0);

                message += Environment.NewLine;

                // Example: setting 10000, selected 5000, save false gives doSave true without a
                // dialog. With save true, or when raising 5000 to 10000, the dialog decides and
                // Yes (answer 0) saves. An unchanged voltage never saves.
                var doSave = settingVoltageMv != selectedVoltageMv &&
                    (!save && selectedVoltageMv <= settingVoltageMv || SpectrometerDeviceBase.MsgBox("AskSaveVoltage".Localize(),
                        message, CALREFEN.Common.UI.MessageDialogStyle.YesNo, 1, "Button_Yes".Localize(), "Button_No".Localize()) == 0);
                if (doSave)
                {
                    // Writes the same voltage to both channels, the other one first: channel 0
                    // pairs with 1, and any other channel pairs with 0.
                    composable.SetTargetVoltageMv(lampNumber == 0 ? 1 : 0, selectedVoltageMv);
                    composable.SetTargetVoltageMv(lampNumber, selectedVoltageMv);

                    // Reinitializes with a 2 s pause so the new target is applied before the
                    // output voltage is read again.
                    DeInit();
                    Thread.Sleep(2000);
                    Init();

                    composable.Refresh(LampStatusRefreshMode.VoltageMv);
                    outputVoltageMv = composable.VoltageMv;
                    message += string.Format("FinalOutputVoltage{0}".Localize(), outputVoltageMv / 1000.0) + Environment.NewLine;
                    message += "Changes are saved on hardware.".Localize();
                }
                else
                {
                    message += notSaved;
                }

                var success = doSave;
                return new ComposableActionResult(success, title, message, true);
            }
            catch (Exception)
            {
                // The exception propagates unchanged, and the finally block still restores the
                // uninitialized state.
                throw;
            }
            finally
            {
                if (!initialized)
                    DeInit();
            }
        }
        #endregion Action Handler

        /// <summary>
        /// Under the power-on lock, writes the hour counter and then resends the init command;
        /// either failure throws.
        /// </summary>
        public void SetPowerOnTimeInHours(uint hours)
        {
            lock (PowerOnTimeLockObject)
            {
                _lampPowerOnCmd.IsSetCmd = true;
                _lampPowerOnCmd.MaxRetryCount = 3;
                _lampPowerOnCmd.PowerOnTimeInHour = hours;

                if (!Frame.ExecuteCmd(_lampPowerOnCmd))
                    throw new DataServiceException(UniqueID, "error setting life time of lamp", Name);

                // Reinitialisieren, um den rein-setzdn Stundenzähler auszulesen
                if (!Frame.ExecuteCmd(_lampInitCmd))
                    throw new DataServiceException(UniqueID, "error reinitializing lamp", Name);
            }
        }

        /// <summary>
        /// Reads the hour counter as a get command; the lock keeps a concurrent set from flipping
        /// IsSetCmd between configuration and send.
        /// </summary>
        public uint GetPowerOnTimeInHours()
        {
            lock (PowerOnTimeLockObject)
            {
                _lampPowerOnCmd.IsSetCmd = false;
                _lampPowerOnCmd.MaxRetryCount = 3;

                if (!Frame.ExecuteCmd(_lampPowerOnCmd))
                    throw new DataServiceException(UniqueID, "error receiving life time of lamp", Name);

                return (_lampPowerOnCmd.PowerOnTimeInHour);
            }
        }

        /// <summary>
        /// Raises no notifications itself; Refresh raises them after calling this.
        /// </summary>
        public void RefreshVoltageCurrent()
        {
            if (!IsInitialized)
                return;

            _lampGetActualCmd.MaxRetryCount = 3;

            if (!Frame.ExecuteCmd(_lampGetActualCmd))
                throw new DataServiceException(UniqueID, "error receiving voltage and current of lamp", Name);

            VoltageMv = _lampGetActualCmd.Voltage;
            CurrentMa = _lampGetActualCmd.Current;
        }

        /// <summary>
        /// Throws if not initialized. All four state flags share a single get-status round trip.
        /// For example, ElectricCurrentState|VoltageMv sends one status command and one get-actual
        /// command.
        /// </summary>
        public void Refresh(LampStatusRefreshMode mode)
        {
            lock (RefreshLockObject)
            {
                if (!IsInitialized)
                    throw new NotInitializedException(UniqueID, "", Name);

                if ((mode & (LampStatusRefreshMode.ElectricCurrentState |
                    LampStatusRefreshMode.LifeTimeState |
                    LampStatusRefreshMode.OutputVoltageState |
                    LampStatusRefreshMode.TemperatureState)) != 0)
                {
                    _lampGetStateCmd.MaxRetryCount = 3;
                    if (!Frame.ExecuteCmd(_lampGetStateCmd))
                        throw new DataServiceException(UniqueID, "error receiving status of lamp", Name);

                    if (mode.HasFlag(LampStatusRefreshMode.ElectricCurrentState))
                        ElectricCurrentState = _lampGetStateCmd.ElectricCurrentState;

                    if (mode.HasFlag(LampStatusRefreshMode.LifeTimeState))
                        LifetimeState = _lampGetStateCmd.LifetimeState;

                    if (mode.HasFlag(LampStatusRefreshMode.OutputVoltageState))
                        OutputVoltageState = _lampGetStateCmd.OutputVoltageState;

                    if (mode.HasFlag(LampStatusRefreshMode.TemperatureState))
                        TemperatureState = _lampGetStateCmd.TemperatureState;
                }

                // A zero reading is still published and then throws, leaving the flag false so the
                // next refresh retries.
                if (mode.HasFlag(LampStatusRefreshMode.MaximumLifeTimeHours) && !_maximumLifeTimeHoursAvailable)
                {
                    MaximumLifeTimeHours = _descriptorAndDevicePropertyHandling.ReadLampMaximumLifeTimeHours();
                    OnStatusValuePropertyChanged(MaximumLifeTimeHours);
                    if (MaximumLifeTimeHours == 0)
                        throw new DataServiceException(UniqueID, "error receiving recommended maximum life time of lamp", Name);

                    _maximumLifeTimeHoursAvailable = true;
                }
                if (mode.HasFlag(LampStatusRefreshMode.CurrentLifeTimeHours))
                {
                    CurrentLifeTimeHours = GetPowerOnTimeInHours();
                    OnStatusValuePropertyChanged(CurrentLifeTimeHours);
                }
                // Either flag reads and notifies both values, since one command returns voltage
                // and current together.
                if (mode.HasFlag(LampStatusRefreshMode.VoltageMv) ||
                    mode.HasFlag(LampStatusRefreshMode.CurrentMa))
                {
                    RefreshVoltageCurrent();
                    OnStatusValuePropertyChanged(VoltageMv);
                    OnStatusValuePropertyChanged(CurrentMa);
                }

                if (mode.HasFlag(LampStatusRefreshMode.TemperatureInC))
                {
                    TemperatureInC = GetTemperatureInternal(DeviceId);
                }
            }
        }

        /// <summary>
        /// Points the shared temperature command at the given device id, which stays set after the
        /// call; the callers here pass DeviceId.
        /// </summary>
        protected virtual double GetTemperatureInternal(byte deviceId)
        {
            _lampGetTemperatureCmd.IsSetCmd = false;
            _lampGetTemperatureCmd.MaxRetryCount = 3;
            _lampGetTemperatureCmd.DeviceId = deviceId;
            if (!Frame.ExecuteCmd(_lampGetTemperatureCmd))
                throw new DataServiceException(UniqueID, "error receiving temperature of lamp", Name);

            return _lampGetTemperatureCmd.TemperatureInC;
        }

        /// <summary>
        /// Temporarily points the power-on command at another device and restores the old id in
        /// finally, even on failure; the hours are read after the restore. The id is cast to byte,
        /// so 300 becomes 44.
        /// </summary>
        protected uint GetLedPowerOnTimeInHours(uint deviceId)
        {
            var oldDeviceId = _lampPowerOnCmd.DeviceId;
            try
            {
                _lampPowerOnCmd.DeviceId = (byte)deviceId;
                _lampPowerOnCmd.IsSetCmd = false;
                _lampPowerOnCmd.MaxRetryCount = 3;

                if (!Frame.ExecuteCmd(_lampPowerOnCmd))
                    throw new DataServiceException(UniqueID, "error receiving life time of lamp", Name);
            }
            finally
            {
                _lampPowerOnCmd.DeviceId = oldDeviceId;
            }

            return _lampPowerOnCmd.PowerOnTimeInHour;
        }

        public void ClearTemperatures()
        {
            // Also resets the snapshot and the temperature, so nothing from a previous session
            // mixes with new readings.
            _lastTemperatures = new ConcurrentQueue<double>();
            _temperatureOfLastInternalRef = null;
            _temperatureInC = double.NaN;
        }

        /// <summary>
        /// With null, reads a fresh value through Refresh, which throws when not initialized.
        /// </summary>
        public void RefreshTemperatures(double? temperature)
        {
            if (!temperature.HasValue)
            {
                Refresh(LampStatusRefreshMode.TemperatureInC);
                temperature = TemperatureInC;
            }

            _lastTemperatures.Enqueue(temperature.Value);

            // Keeps the three newest values, e.g. [20, 21, 22] plus 23 becomes [21, 22, 23].
            if (_lastTemperatures.Count > 3)
            {
                double removedValue;
                _lastTemperatures.TryDequeue(out removedValue);
            }
        }

        public void RefreshTemperatureOfLastInternalRef()
        {
            // An empty queue yields 0 rather than null, because LastOrDefault on double returns 0.
            _temperatureOfLastInternalRef = _lastTemperatures.LastOrDefault();
        }

        public double[] GetTemperatures()
        {
            // Returns a copy ordered oldest to newest, so callers cannot change the queue.
            return _lastTemperatures == null ? null : _lastTemperatures.ToArray();
        }

        public double? GetTemperatureOfLastInternalRef()
        {
            return _temperatureOfLastInternalRef;
        }
        #endregion Methods
    }
}
