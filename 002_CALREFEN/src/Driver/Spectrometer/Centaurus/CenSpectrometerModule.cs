/*
 * Drives one spectrometer module behind a Cen frame: it initializes the hardware, reads and writes
 * calibration data through the descriptor and device-property helper, pushes measurement
 * parameters as commands and polls spectra. Every hardware exchange goes through Frame.ExecuteCmd
 * with one of the reusable command objects held in fields, all addressed by DeviceId, which
 * PreSubcomponentsInit derives from IndexOffset and Index. Initialization runs
 * PreSubcomponentsInit and then PostSubcomponentsInit, which prepares the device, synchronizes
 * time, reads feature bits and calibration, derives ranges and the wavelength axis, and transmits
 * the parameters. A measurement runs as PrepareMeasurement, StartMeasurement, repeated
 * CheckMeasuringAndCreateResult polls and StopMeasurement, coordinated through _runtimeState,
 * _isStreamMode and IsSingleMeasurement. Module temperatures are kept in a short rolling queue, so
 * callers can compare the current reading with the one taken at the last internal reference.
 */
#region Using Directives

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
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
using CALREFEN.Composables.Data;
using CALREFEN.Composables.StatusValues;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Garmerio;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerManagement;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerMeasurement;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants;
using CALREFEN.Driver.Spectrometer.Centaurus.Frames;
using Property = CALREFEN.Common.Data.Property;
using CalibrationDataDefinitions = CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DevicePropertyDefinitions.CalibrationDataDefinitions;
using ServiceIds = CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DevicePropertyDefinitions.ServiceIds;

#endregion

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    /// <summary>
    /// Module composable whose Frame is the first CenSpectrometerFrame in Frames. The value
    /// properties of its command fields double as a cache of what was last sent to or read from the
    /// device, so TransmitPara skips every command whose value already matches.
    /// </summary>
    [ComposableType(ComposableKind.SpectrometerModule, "Cen Module")]
    public class CenSpectrometerModule : SpectralModuleBase, IModuleControlStatus, ISlot, ICenDescriptorHandling
    {
        [CALREFEN.Composables.Property("ProvideTemperatureAsResult", "Module.ProvideTemperatureAsResult", "General", "Module.ProvideTemperatureAsResultDescription", false)]
        public bool ProvideTemperatureAsResult { get; set; }

        #region Temperature 
        /// <summary>
        /// Reported as a status value; it is written by Refresh when a temperature request
        /// succeeds, and by CheckMeasuringAndCreateResult whenever a spectrum carries a finite
        /// module temperature.
        /// </summary>
        [StatusValueProperty("Module Temperature", StatusValueClass.Condition, StatusValueScope.Device, Unit = EngineeringUnitCode.DEGREE_CELSIUS)]
        public double TemperatureInC
        {
            get { return _temperatureInC; }
            // The notification is raised on every assignment, even when the new value equals the
            // old one.
            private set
            {
                _temperatureInC = value;
                OnStatusValuePropertyChanged(value, nameof(TemperatureInC));
            }
        }

        public bool AutomaticInternalReferenceMeasurement { get; set; }

        public double DeltaTimeInSeconds { get; set; }

        /// <summary>
        /// Latch for temperature polling: once a temperature request returns false or throws,
        /// Refresh stops asking and SupportedRefreshModes reports None, until PostSubcomponentsInit
        /// sets it back to true.
        /// </summary>
        private bool _tryGetTemperature = true;

        public ModuleStatusRefreshMode SupportedRefreshModes
        {
            get
            {
                // Callers use this to learn whether a temperature refresh is still worth
                // requesting, so a module whose firmware rejected the temperature command is no
                // longer polled.
                return _tryGetTemperature ? ModuleStatusRefreshMode.Temperature : ModuleStatusRefreshMode.None;
            }
        }

        public void Refresh(ModuleStatusRefreshMode mode)
        {
            // Throws before looking at the mode, so even a refresh with mode None fails on an
            // uninitialized module.
            if (!IsInitialized) throw new NotInitializedException(UniqueID, "", Name);

            if (mode.HasFlag(ModuleStatusRefreshMode.Temperature) && _tryGetTemperature)
            {
                try
                {
                    // A false result and an exception are treated alike: TemperatureInC keeps its
                    // previous value and polling is switched off for the rest of the session.
                    if (Frame.ExecuteCmd(_temperatureInCCmd))
                        TemperatureInC = _temperatureInCCmd.TemperatureInC;
                    else
                        _tryGetTemperature = false;
                }
                catch (Exception)
                {
                    _tryGetTemperature = false;
                }
            }
        }

        /// <summary>
        /// Replaces the queue instead of draining it, which also creates it; PreSubcomponentsInit
        /// calls this, so the queue exists before RefreshTemperatures first enqueues into it.
        /// </summary>
        public void ClearTemperatures()
        {
            _lastTemperatures = new ConcurrentQueue<double>();
            _temperatureOfLastInternalRef = null;
        }

        /// <summary>
        /// With a null argument the temperature is read from the module through Refresh; if polling
        /// has been switched off, the last known TemperatureInC is queued instead. Only the three
        /// newest values are kept: a queue of 20, 21, 22 that receives 23 becomes 21, 22, 23.
        /// </summary>
        public void RefreshTemperatures(double? temperature)
        {
            if (!temperature.HasValue)
            {
                Refresh(ModuleStatusRefreshMode.Temperature);
                temperature = TemperatureInC;
            }
            _lastTemperatures.Enqueue(temperature.Value);
            // The bound is checked after the enqueue, so the count briefly reaches four before the
            // oldest value is dropped.
            if (_lastTemperatures.Count > 3)
            {
                _lastTemperatures.TryDequeue(out _);
            }
        }

        public void RefreshTemperatureOfLastInternalRef()
        {
            // Takes the newest queued temperature; on an empty queue LastOrDefault yields 0.0, so
            // the stored reference becomes 0.0 rather than null.
            _temperatureOfLastInternalRef = _lastTemperatures.LastOrDefault();
        }

        public double[] GetTemperatures()
        {
            // Returns a snapshot array ordered oldest to newest, so later enqueues do not change
            // what the caller holds.
            return _lastTemperatures?.ToArray();
        }

        public double? GetTemperatureOfLastInternalRef()
        {
            return _temperatureOfLastInternalRef;
        }

        #endregion

        #region CAN specific members

        private bool _isGarmerioEnabledInFw;
        /// <summary>
        /// All four conditions must hold: the firmware descriptor flag read in
        /// DetermineSupportedFeatures, an attached frame, streaming command support on that frame,
        /// and hardware-accelerated streaming.
        /// </summary>
        public override bool SupportsGarmerioCommands => _isGarmerioEnabledInFw && Frame != null && Frame.SupportsStreamingCommands && StreamIsAcceleratedByHw;
        private bool _supportsMasterModuleCommands;
        private bool _supportsOptoAverageModeCommands;
        private bool _supportsOptoReflectionModeCommands;
        private bool _supportsTrigger;
        private bool _supportsMeasDelay;
        private bool _supportsIdentChip;
        protected bool _supportsLcsHw;
        /// <summary>
        /// Set from feature bit 0x0040 in DetermineSupportedFeatures; SetGarmerioSwitchTime sends
        /// the lamp switch times only when it is true.
        /// </summary>
        private bool SupportsOptoSwitchLampOnOffTime { get; set; }

        /// <summary>
        /// Null when no CenSpectrometerFrame is linked; Frame exposes the same object through the
        /// ICenFrame interface.
        /// </summary>
        public CenSpectrometerFrame ModuleFrame => Frames.OfType<CenSpectrometerFrame>().FirstOrDefault();

        public ICenFrame Frame => ModuleFrame;

        private byte _deviceId;

        /// <summary>
        /// The setter copies the id into every command object, so each request is addressed to this
        /// module. It must run before the first ExecuteCmd, which PreSubcomponentsInit ensures; a
        /// new command field also has to be added to this list, or it keeps its default id.
        /// </summary>
        public byte DeviceId
        {
            get => _deviceId;
            set
            {
                _deviceId = value;

                _initCmd.DeviceId = _deviceId;
                _averageCmd.DeviceId = _deviceId;
                _measDelayCmd.DeviceId = _deviceId;
                _identChipCmd.DeviceId = _deviceId;
                _integrationTimeCmd.DeviceId = _deviceId;
                _startMeasCmd.DeviceId = _deviceId;
                _getMeasResultCmd.DeviceId = _deviceId;
                _stopMeasCmd.DeviceId = _deviceId;
                _measCountCmd.DeviceId = _deviceId;
                _intervallCmd.DeviceId = _deviceId;
                _getFpgaVersionCmd.DeviceId = _deviceId;
                _temperatureInCCmd.DeviceId = _deviceId;
                _getFeatureCmd.DeviceId = _deviceId;
                _appVersionCmd.DeviceId = _deviceId;
                _biosVersionCmd.DeviceId = _deviceId;

                _optoStepCmd.DeviceId = _deviceId;
                _optoDarkEveryCmd.DeviceId = _deviceId;
                _optoFloatingReferenceCmd.DeviceId = _deviceId;
                _optoLevelDifferenceCmd.DeviceId = _deviceId;
                _optoMeasBoxHeightCmd.DeviceId = _deviceId;
                _optoMeasBoxWidthCmd.DeviceId = _deviceId;
                _optoModeCmd.DeviceId = _deviceId;
                _optoMonitorPixelCmd.DeviceId = _deviceId;
                _optoNumberOfStepsCmd.DeviceId = _deviceId;
                _optoPixelWidthCmd.DeviceId = _deviceId;
                _optoSafetyCmd.DeviceId = _deviceId;
                _optoAverageReferenceCmd.DeviceId = _deviceId;
                _optoAverageSampleCmd.DeviceId = _deviceId;
                _optoLevelDarkCmd.DeviceId = _deviceId;
                _optoLevelWhiteCmd.DeviceId = _deviceId;
                _optoMasterModuleCmd.DeviceId = _deviceId;
                _optoDarkNowCmd.DeviceId = _deviceId;
                _optoLampSwitchOffTimeCmd.DeviceId = _deviceId;
                _optoLampSwitchOnTimeCmd.DeviceId = _deviceId;

                _simModeCmd.DeviceId = _deviceId;
            }
        }

        /// <summary>
        /// Yields 0 when no frame is linked.
        /// </summary>
        public byte CANAddress => Frame?.DestinationAddress ?? 0;

        #endregion

        [ComposableLink(ComposableKind.SpectrometerFrame, "Cen Spectrometer Frame", 0, 1, 1)]
        public virtual IComposableCollection<ICenFrame> Frames { get; set; }

        /// <summary>
        /// PreSubcomponentsInit sets this to true, and PrepareMeasurement recomputes it before
        /// every measurement; it decides between one-shot results and a running stream.
        /// </summary>
        private bool IsSingleMeasurement { get; set; }

        /// <summary>
        /// Zero-based view of the one-based Index: Index 3 reads as SlotIndex 2, and setting
        /// SlotIndex 0 stores Index 1.
        /// </summary>
        public uint SlotIndex
        {
            get => Index - 1U;
            set => Index = value + 1U;
        }

        /// <summary>
        /// This module type never reports a cooled NIR detector; assignments are ignored.
        /// </summary>
        public override bool IsCooledNir
        {
            get => false;
            set { }
        }

        #region ModuleIndex

        /// <summary>
        /// Index of start for counting modules. Typically 0 or 1.
        /// Javalin and Castor: first module in first plug-in board: index = 0
        /// Cypress: the first three modules count starting from 0, however, the fourth on the Master FPGA board gets the index = 4, also for the optional 2nd master possible in the future.
        /// All subsequent modules count starting with 1. Therefore - the Slot-Reference defines modules with index = 0 for Cypress
        /// </summary>
        [CALREFEN.Composables.Property("index", "Index", "Hardware Reference", "ModuleIndex_Cen_Description", 1U, AvailableValues = new object[] { 1U, 2U, 3U, 4U }, EditorType = (EditorType)9)]
        public uint Index { get; set; }

        /// <summary>
        /// if not zero, module index are counting starting from this number
        /// 
        /// Example:
        /// IndexOffset = 0 & Index counted from 0 - n: (0, 1, 2, 3, 4, 5, ..., n)
        /// IndexOffset = 1 & Index counted from 1 - n: (1 + 0, 1 + 1, 1 + 2, ..., 1 + n - 1)
        /// </summary>
        [CALREFEN.Composables.Property("indexOffset", "Index offset", "Hardware Reference", "Offset for module index", 0U, IsVisible = false)]
        public uint IndexOffset { get; set; }

        #endregion

        /// <summary>
        /// CheckMeasuringAndCreateResult can turn this off during a measurement when the hardware
        /// timestamp repeats, after which spectra are stamped with the PC clock until the property
        /// is set again.
        /// </summary>
        [CALREFEN.Composables.Property("UseHardwareTimestamp", "Use hardware timestamp", "Hardware Reference", "UseHardwareTimestamp_Description", true)]
        public bool UseHardwareTimestamp { get; set; }

        /// <summary>
        /// PlateNumber and PointNumber change only when a result carries an automatic-recognition
        /// tag between 1 and 6.
        /// </summary>
        public uint PlateNumber { get; private set; }

        public uint PointNumber { get; private set; }

        /// <summary>
        /// Handles descriptors and device properties for this module; PreSubcomponentsInit binds it
        /// to the frame and DeviceId, and every calibration read, write, lock and reset goes
        /// through it.
        /// </summary>
        protected CenDescriptorAndDevicePropertyHandling _descriptorAndDevicePropertyHandling = new CenDescriptorAndDevicePropertyHandling();

        #region CAN Commands

        /// <summary>
        /// Command objects are created once and reused; their value properties hold the last value
        /// exchanged with the device, and TransmitPara compares against them to avoid sending
        /// unchanged settings.
        /// </summary>
        protected readonly InitCmd _initCmd = new InitCmd();
        protected readonly AverageCmd _averageCmd = new AverageCmd();
        protected readonly IntegrationTimeCmd _integrationTimeCmd = new IntegrationTimeCmd();
        protected readonly StartMeasCmd _startMeasCmd = new StartMeasCmd();
        protected readonly GetMeasResultCmd _getMeasResultCmd = new GetMeasResultCmd();
        protected readonly StopMeasCmd _stopMeasCmd = new StopMeasCmd();
        protected readonly MeasCountCmd _measCountCmd = new MeasCountCmd();
        protected readonly IntervallCmd _intervallCmd = new IntervallCmd();
        protected readonly FpgaVersionCmd _getFpgaVersionCmd = new FpgaVersionCmd();
        protected readonly GetModuleTempCmd _temperatureInCCmd = new GetModuleTempCmd();
        protected readonly GetFeatureCmd _getFeatureCmd = new GetFeatureCmd();
        protected readonly GetApplicationVersionCmd _appVersionCmd = new GetApplicationVersionCmd();
        protected readonly MeasDelayCmd _measDelayCmd = new MeasDelayCmd();
        protected readonly GetIdChipSerialNumberCmd _identChipCmd = new GetIdChipSerialNumberCmd();
        protected readonly GetBiosVersionCmd _biosVersionCmd = new GetBiosVersionCmd();
        protected readonly OptoStepCmd _optoStepCmd = new OptoStepCmd();
        protected readonly OptoDarkEveryCmd _optoDarkEveryCmd = new OptoDarkEveryCmd();
        protected readonly OptoFloatingReferenceCmd _optoFloatingReferenceCmd = new OptoFloatingReferenceCmd();
        protected readonly OptoLevelDifferenceCmd _optoLevelDifferenceCmd = new OptoLevelDifferenceCmd();
        protected readonly OptoMeasBoxHeightCmd _optoMeasBoxHeightCmd = new OptoMeasBoxHeightCmd();
        protected readonly OptoMeasBoxWidthCmd _optoMeasBoxWidthCmd = new OptoMeasBoxWidthCmd();
        protected readonly OptoModeCmd _optoModeCmd = new OptoModeCmd();
        protected readonly OptoMonitorPixelCmd _optoMonitorPixelCmd = new OptoMonitorPixelCmd();
        protected readonly OptoNumberOfStepsCmd _optoNumberOfStepsCmd = new OptoNumberOfStepsCmd();
        protected readonly OptoPixelWidthCmd _optoPixelWidthCmd = new OptoPixelWidthCmd();
        protected readonly OptoSafetyCmd _optoSafetyCmd = new OptoSafetyCmd();
        protected readonly OptoAverageReferenceCmd _optoAverageReferenceCmd = new OptoAverageReferenceCmd();
        protected readonly OptoAverageSampleCmd _optoAverageSampleCmd = new OptoAverageSampleCmd();
        protected readonly OptoLevelDarkCmd _optoLevelDarkCmd = new OptoLevelDarkCmd();
        protected readonly OptoLevelWhiteCmd _optoLevelWhiteCmd = new OptoLevelWhiteCmd();
        protected readonly OptoMasterModuleCmd _optoMasterModuleCmd = new OptoMasterModuleCmd();
        protected readonly OptoDarkNowCmd _optoDarkNowCmd = new OptoDarkNowCmd();
        protected readonly OptoLampSwitchOffTimeCmd _optoLampSwitchOffTimeCmd = new OptoLampSwitchOffTimeCmd();
        protected readonly OptoLampSwitchOnTimeCmd _optoLampSwitchOnTimeCmd = new OptoLampSwitchOnTimeCmd();

        /// <summary>
        /// Sent first in PrepareHardware, before the init command, with 1 when SimulateModule is
        /// set and 0 otherwise.
        /// </summary>
        protected readonly SimModeCmd _simModeCmd = new SimModeCmd();

        #endregion

        #region Simulation

        /// <summary>
        /// if true a software module on the controller will provide synthetic data for spectra.
        /// </summary>
        [CALREFEN.Composables.Property("SimulateModule", "Simulate module", "Hardware Reference", "Simulate spectrometer module data on hardware", false)]
        public bool SimulateModule { get; set; }

        #endregion

        /// <summary>
        /// Default calibration parameters are created here so that every calibration key exists
        /// before the first init. The opto parameters for automatic plate recognition get their
        /// defaults here; PrepareStreamParameter later decides the visibility of most of them,
        /// while OptoAutomaticPlateRecognition and OptoPixelAverage stay hidden because it does not
        /// touch them.
        /// </summary>
        public CenSpectrometerModule()
        {
            SetDefaultCalibrationParameter();

            var groupAutomaticMeasurement = "Automatic plate recognition";
            MeasurementParameter.Add(new Property("OptoAutomaticPlateRecognition", false) { DisplayName = "Automatic plate recognition", Description = "If not checked a longscan will be performed", Category = groupAutomaticMeasurement, IsVisible = false, SortOrder = 10000 });
            MeasurementParameter.Add(new Property("OptoMonitorPixel", typeof(ushort), (ushort)124) { DisplayName = "Pixel to monitor", Description = "Zero based index of pixel to monitor", Category = groupAutomaticMeasurement, SortOrder = 10010 });
            MeasurementParameter.Add(new Property("OptoPixelAverage", typeof(ushort), (ushort)1) { DisplayName = "Pixel average", Description = "+/- pixel to be used for averaging around the monitored pixel", Category = groupAutomaticMeasurement, SortOrder = 10011, IsVisible = false });
            MeasurementParameter.Add(new Property("OptoMeasBoxWidth", typeof(ushort), (ushort)5) { DisplayName = "Measurement box width", Description = "as scan number", Category = groupAutomaticMeasurement, SortOrder = 10020 });
            MeasurementParameter.Add(new Property("OptoMeasBoxHeightInPercent", typeof(float), 1F) { DisplayName = "Measurement box height", Description = "in % of maximum energy", Category = groupAutomaticMeasurement, SortOrder = 10030 });
            MeasurementParameter.Add(new Property("OptoLevelDiffInPercent", typeof(float), 4F) { DisplayName = "Gap reference/sample", Description = "Difference between maximum reference and sample energy in %", Category = groupAutomaticMeasurement, SortOrder = 10040 });
            MeasurementParameter.Add(new Property("OptoSafetyInMs", typeof(ushort), (ushort)100) { DisplayName = "Delay After Edge [ms]", Description = "after edge in ms", Category = groupAutomaticMeasurement, SortOrder = 10070 });
            MeasurementParameter.Add(new Property("OptoFloatingReference", false) { DisplayName = "Floating reference", Description = "", Category = groupAutomaticMeasurement, SortOrder = 10060 });
            MeasurementParameter.Add(new Property("OptoDarkEvery", typeof(ushort), (ushort)20) { DisplayName = "Dark measurement every", Description = "Number of plates before refreshing the dark measurement (0 means never)", Category = groupAutomaticMeasurement, SortOrder = 10050 });
            MeasurementParameter.Add(new Property("OptoAverageReference", typeof(ushort), (ushort)1) { DisplayName = "Reference average", Description = "Average of reference measurements", Category = groupAutomaticMeasurement, SortOrder = 10300 });
            MeasurementParameter.Add(new Property("OptoAverageSample", typeof(ushort), (ushort)1) { DisplayName = "Sample average", Description = "Average of sample measurements", Category = groupAutomaticMeasurement, SortOrder = 10320 });
            MeasurementParameter.Add(new Property("OptoLevelDark", typeof(ushort), (ushort)1000) { DisplayName = "Dark level", Description = "Level of dark measurements in counts", Category = groupAutomaticMeasurement, SortOrder = 10340 });
            MeasurementParameter.Add(new Property("OptoLevelWhite", typeof(ushort), (ushort)60000) { DisplayName = "White level", Description = "Level of white measurements in counts", Category = groupAutomaticMeasurement, SortOrder = 10360 });
            MeasurementParameter.Add(new Property("OptoMasterModule", typeof(byte), (byte)1) { DisplayName = "Master module", Description = "Id of master module", Category = groupAutomaticMeasurement, SortOrder = 10380 });
        }

        /// <summary>
        /// Runs before the subcomponents initialize: it fixes DeviceId first, because the
        /// descriptor helper and every command need it, then clears the state left from an earlier
        /// session. The trigger, delay, ident chip and LCS feature flags are not reset here;
        /// DetermineSupportedFeatures overwrites them later.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            // For example, IndexOffset 0 with Index 2 gives device id 2, and IndexOffset 1 with
            // Index 2 gives device id 3.
            DeviceId = (byte)(IndexOffset + Index);

            _descriptorAndDevicePropertyHandling.Init(Frame, DeviceId);

            _calibrationRawData = null;
            _isStreamMode = false;
            _supportsMasterModuleCommands = false;
            _supportsOptoAverageModeCommands = false;
            _supportsOptoReflectionModeCommands = false;
            SupportsOptoSwitchLampOnOffTime = false;
            _digInCfg = null;
            _synchronizeTimeOffset = 0;
            IsSingleMeasurement = true;
            ClearTemperatures();

            // For NIR modules only: the first enabled parent measurement unit is looked up, and if
            // it has exactly two spectral child modules, the other one receives this module's wave
            // trace settings, with the shift, extrapolation and tolerance limits made non-negative
            // by Math.Abs.
            if (SpectralRange == SpectralRange.NIR)
            {
                List<ISpectralMeasurementUnit> listModules = new List<ISpectralMeasurementUnit>();
                GetConnectedParentObjectsOfType(this, listModules);
                var combinedSpectrumSource = listModules.FirstOrDefault(x => x.IsEnabled);

                List<SpectralModuleBase> listModulesC = new List<SpectralModuleBase>();
                GetConnectedChildObjectsOfType(combinedSpectrumSource, listModulesC);

                if (listModulesC.Count == 2)
                {
                    var moduleToHandle = listModulesC.Find(x => x != this);

                    moduleToHandle.DetectWaveTrace = DetectWaveTrace;
                    moduleToHandle.MaxAllowedWavelengthShift = System.Math.Abs(MaxAllowedWavelengthShift);
                    moduleToHandle.MaxAllowedWavelengthExtrapolation = System.Math.Abs(MaxAllowedWavelengthExtrapolation);
                    moduleToHandle.CheckWavelengthToleranceOrig = CheckWavelengthToleranceOrig.HasValue ? System.Math.Abs(CheckWavelengthToleranceOrig.Value) : CheckWavelengthToleranceOrig;
                }
            }
        }

        /// <summary>
        /// The simulation mode is sent first, and the init command only if that succeeded. Failure
        /// throws NotInitializedException: a status whose low byte is 0xF2 gives a localized
        /// "Module not accessible" message, and any other status is reported as hexadecimal text.
        /// </summary>
        public override void PrepareHardware()
        {
            _simModeCmd.SimMode = SimulateModule ? (byte)1 : (byte)0;

            var success = Frame.ExecuteCmd(_simModeCmd);

            if (success)
                success = Frame.ExecuteCmd(_initCmd);

            if (!success)
            {
                if ((_initCmd.Status & 0xFF) == 0xF2)
                    throw new NotInitializedException(UniqueID, "Module not accessible".Localize(), Name);

                throw new NotInitializedException(UniqueID, _initCmd.Status.ToString("x"), Name);
            }
        }

        /// <summary>
        /// Order matters here: PrepareHardware runs outside the try, so its exception reaches the
        /// caller unchanged and IsInitialized stays false. IsInitialized is set before the
        /// remaining steps because Refresh, SetDefaultPara and TransmitPara check it; any later
        /// failure resets it and is rethrown as DataServiceException carrying the original message.
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            _runtimeState = SpectralModuleRuntimeState.Undefined;

            PrepareHardware();

            IsInitialized = true;

            try
            {
                if (!SynchronizeTime())
                    throw new NotInitializedException(UniqueID, "Error synchronizing time", Name);

                DetermineSupportedFeatures();

                // The defaults are restored before loading, so values from a previously
                // initialized module cannot survive when the new calibration data lacks an entry.
                SetDefaultCalibrationParameter();
                LoadCalibrationData();
                // Serial number and board number are read separately from the device and stored in
                // calibration parameters; ReadIdentChipNo may yield an empty string.
                CalibrationParameter["Calib_SerialNo"].Value = ReadSerialNo();
                CalibrationParameter["Calib_ElectronicBoardNumber"].Value = ReadIdentChipNo();
                // Conversion must come before the range and pixel readers below, because they read
                // the converted Calib_* values.
                ConvertRawCalibrationDataToCalibrationParameter();
                SynchronizeMeasurementWithCalibrationParameter();

                GetIntegrationtimeRange();
                GetAverageRange();
                GetPixelNumb();

                // The wavelength axis is sized by the pixel count from calibration and computed
                // from the five C coefficients; the inversion flag produced here is passed on to
                // MeasurementParameter and to the result command, so the returned values line up
                // with the axis.
                double[] wavelengthArray = new double[_pixelNumber];
                var coeffs = ((SpectralArgument)CalibrationParameter["Calib_C_Coefficients"].Value).Data[0];
                EvalWavelengthFromPolynomialFit(coeffs, wavelengthArray, true, true, out _invertedWavelengthOrder);

                // Corrects a configured spectral range that contradicts the axis, but only when
                // the first wavelength is above 10. For example, a module configured as NIR whose
                // axis starts at 400 becomes UV_VIS, and a UV_VIS module whose axis ends at 1600
                // becomes NIR.
                if (SpectralRange != SpectralRange.UNKNOWN && _pixelNumber > 0)
                {
                    var lowest = wavelengthArray.First();
                    if (lowest > 10)
                    {
                        var highest = wavelengthArray.Last();
                        if (SpectralRange == SpectralRange.NIR && lowest < 500)
                        {
                            SpectralRange = SpectralRange.UV_VIS;
                        }
                        else if (SpectralRange == SpectralRange.UV_VIS && highest > 1400)
                        {
                            SpectralRange = SpectralRange.NIR;
                        }
                    }
                }

                MeasurementParameter["WavelengthArray"].Value = wavelengthArray;
                MeasurementParameter["ReversedOrder"].Value = _invertedWavelengthOrder;
                _getMeasResultCmd.InvertValueOrder = _invertedWavelengthOrder;

                // PrepareStreamParameter needs the feature flags read above; SetDefaultPara nulls
                // the command caches, so the TransmitPara call that follows sends every value
                // afresh; the lamp switch times are sent last.
                PrepareStreamParameter();
                SetDefaultPara();
                TransmitPara();
                SetGarmerioSwitchTime();

                base.PostSubcomponentsInit();

                // Temperature polling is re-enabled for the new session, one reading is taken,
                // queued and recorded as the temperature of the last internal reference.
                _tryGetTemperature = true;
                Refresh(SupportedRefreshModes);
                RefreshTemperatures(TemperatureInC);
                RefreshTemperatureOfLastInternalRef();
            }
            catch (Exception ex)
            {
                IsInitialized = false;
                throw new DataServiceException(UniqueID, ex.Message, Name);
            }
            _runtimeState = SpectralModuleRuntimeState.Idle;
            return true;
        }

        /// <summary>
        /// Mirrors the module serial and ADC maximum from calibration into the measurement
        /// parameters and sets ModuleSerial with NUL characters trimmed from both ends, so a stored
        /// "A123\0\0" becomes "A123". WriteCalibrationData calls it again after a successful write.
        /// </summary>
        private void SynchronizeMeasurementWithCalibrationParameter()
        {
            MeasurementParameter["ModuleSerial"].Value = CalibrationParameter["Calib_ModuleSerial"].Value;
            MeasurementParameter["ADCMax"].Value = CalibrationParameter["Calib_ADCMax"].Value;

            ModuleSerial = MeasurementParameter["ModuleSerial"].Value?.ToString().Trim('\0');
        }

        /// <summary>
        /// Reads the feature bit mask with up to three retries. When the frame lacks the feature
        /// command or the request fails, every feature flag is cleared. The Garmerio flag comes
        /// from the firmware descriptors either way.
        /// </summary>
        private void DetermineSupportedFeatures()
        {
            _getFeatureCmd.MaxRetryCount = 3;

            if (Frame.SupportsGetFeatureCommand && Frame.ExecuteCmd(_getFeatureCmd))
            {
                // Bit mapping used by this class: 0x0040 lamp switch times, 0x0100 master module,
                // 0x0200 opto reflection mode, 0x0400 opto average mode, 0x2000 hardware trigger,
                // 0x4000 measurement delay, 0x8000 ident chip, 0x10000 LCS hardware.
                // GetIntegrationtimeRange reads bit 0x0001 separately.
                _supportsMasterModuleCommands = (_getFeatureCmd.FeatureSetBitMask & 0x0100) != 0U;
                _supportsOptoAverageModeCommands = (_getFeatureCmd.FeatureSetBitMask & 0x0400) != 0U;
                _supportsOptoReflectionModeCommands = (_getFeatureCmd.FeatureSetBitMask & 0x0200) != 0U;
                SupportsOptoSwitchLampOnOffTime = (_getFeatureCmd.FeatureSetBitMask & 0x0040) != 0U;
                _supportsTrigger = (_getFeatureCmd.FeatureSetBitMask & 0x2000) != 0U;
                _supportsMeasDelay = (_getFeatureCmd.FeatureSetBitMask & 0x4000) != 0U;
                _supportsIdentChip = (_getFeatureCmd.FeatureSetBitMask & 0x8000) != 0U;
                _supportsLcsHw = (_getFeatureCmd.FeatureSetBitMask & 0x10000) != 0U;
            }
            else
            {
                _supportsMasterModuleCommands = false;
                _supportsOptoAverageModeCommands = false;
                _supportsOptoReflectionModeCommands = false;
                SupportsOptoSwitchLampOnOffTime = false;
                _supportsTrigger = false;
                _supportsMeasDelay = false;
                _supportsIdentChip = false;
                _supportsLcsHw = false;
            }

            _isGarmerioEnabledInFw = _descriptorAndDevicePropertyHandling.ReadIsGarmerioEnabled();
        }

        /// <summary>
        /// Sends the lamp switch delays used by plate recognition, only when the firmware
        /// descriptor enables Garmerio and the feature bit allows switch times. Only the first
        /// connected spectrum source and its first continuous lamp are considered; without either,
        /// nothing is sent.
        /// </summary>
        private void SetGarmerioSwitchTime()
        {
            if (!_isGarmerioEnabledInFw)
                return;
            if (!SupportsOptoSwitchLampOnOffTime)
                return;

            var listSpectrumSources = new List<SpectralSpectrumSource>();
            GetConnectedParentObjectsOfType(this, listSpectrumSources);
            var spectrumSource = listSpectrumSources.FirstOrDefault();
            if (spectrumSource != null)
            {
                var lamp = spectrumSource.ContinuousLamps.FirstOrDefault();
                if (lamp != null)
                {
                    // With a shutter the shutter open and close delays are used, otherwise the
                    // lamp on and off delays, each cast to ushort milliseconds. The off time is
                    // sent first, and the on time only if that succeeded; any failure throws with
                    // a status in the message.
                    ushort switchOn = (ushort)(lamp.LampHasShutter ? lamp.ShutterOpenDelay : lamp.LampSwitchOnDelay);
                    ushort switchOff = (ushort)(lamp.LampHasShutter ? lamp.ShutterCloseDelay : lamp.LampSwitchOffDelay);
                    _optoLampSwitchOffTimeCmd.TimeInMs = switchOff;
                    var success = Frame.ExecuteCmd(_optoLampSwitchOffTimeCmd);
                    if (success)
                    {
                        _optoLampSwitchOnTimeCmd.TimeInMs = switchOn;
                        success = Frame.ExecuteCmd(_optoLampSwitchOnTimeCmd);
                    }
                    if (!success)
                        throw new DataServiceException(UniqueID, string.Format("Error setting lamp switch time for plate recognition. Status: 0x{0:X4}".Localize(), _optoLampSwitchOffTimeCmd.Status & 0xFFFF), Name);
                }
            }
        }

        /// <summary>
        /// Rebuilds the trigger modes offered for this session: None and Software are always
        /// present, plate recognition with interval only with Garmerio support, and Hardware only
        /// when feature bit 0x2000 was set. CycleId is cleared so no stale sequence index remains.
        /// </summary>
        private void PrepareStreamParameter()
        {
            CycleId = null;

            var hasGarmerioSupport = SupportsGarmerioCommands;

            _availableTriggerModes = new TriggerModeCollection(new List<TriggerMode> { TriggerMode.None, TriggerMode.Software });

            if (hasGarmerioSupport)
                _availableTriggerModes.Add(TriggerMode.PlaterecognitionWithInterval);

            if (_supportsTrigger)
                _availableTriggerModes.Add(TriggerMode.Hardware);

            // The opto parameters are shown only when Garmerio commands are usable; the average,
            // reflection and master-module groups additionally need their own feature flag, which
            // matches the conditions under which TransmitPara sends them.
            MeasurementParameter["OptoMonitorPixel"].IsVisible = hasGarmerioSupport;
            MeasurementParameter["OptoMeasBoxWidth"].IsVisible = hasGarmerioSupport;
            MeasurementParameter["OptoSafetyInMs"].IsVisible = hasGarmerioSupport;
            MeasurementParameter["OptoMeasBoxHeightInPercent"].IsVisible = hasGarmerioSupport;
            MeasurementParameter["OptoDarkEvery"].IsVisible = hasGarmerioSupport;
            MeasurementParameter["OptoFloatingReference"].IsVisible = hasGarmerioSupport;
            MeasurementParameter["OptoLevelDiffInPercent"].IsVisible = hasGarmerioSupport;
            MeasurementParameter["OptoAverageReference"].IsVisible = hasGarmerioSupport & SupportsOptoAverageModeCommands;
            MeasurementParameter["OptoAverageSample"].IsVisible = hasGarmerioSupport & SupportsOptoAverageModeCommands;
            MeasurementParameter["OptoLevelDark"].IsVisible = hasGarmerioSupport & SupportsOptoReflectionModeCommands;
            MeasurementParameter["OptoLevelWhite"].IsVisible = hasGarmerioSupport & SupportsOptoReflectionModeCommands;
            MeasurementParameter["OptoMasterModule"].IsVisible = hasGarmerioSupport & SupportsMasterModuleCommands;
        }

        /// <summary>
        /// Dropping the raw calibration makes IsCalibrationAvailable false, so the next
        /// initialization reads the data again from the device.
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
            _calibrationRawData = null;
        }

        /// <summary>
        /// Besides the base check, two Cen modules on the same frame with the same Index +
        /// IndexOffset are a configuration conflict: instead of returning true, this throws
        /// DuplicateObjectException. A different type or frame returns false.
        /// </summary>
        public override bool IsDependentFrom(ISpectralModule comparer)
        {
            if (base.IsDependentFrom(comparer))
                return true;

            var comparerModule = comparer as CenSpectrometerModule;
            if (comparerModule == null)
                return false;
            if (Frame != comparerModule.Frame)
                return false;
            if (this.Index + this.IndexOffset != comparerModule.Index + comparerModule.IndexOffset)
                return false;
            throw new DuplicateObjectException(this.UniqueID, comparer.UniqueID, "spectrometer module", this.Name, comparer.Name);
        }

        /// <summary>
        /// During a running stream the stream counter is kept, so counting continues across resets.
        /// The buffer statistics are cleared, so AddAdditionalPropertiesFromModule adds nothing
        /// until a new result reports them.
        /// </summary>
        public override void ResetMeasurement(Guid callerIdMu, Guid callerIdParent)
        {
            base.ResetMeasurement(callerIdMu, callerIdParent);

            if (!_isStreamMode)
                _streamCount = 0;

            _bufferSize = null;
            _bufferUsedEntries = null;
            _bufferDroppedResults = null;
        }

        /// <summary>
        /// Only names already present in MeasurementParameter are taken over, each as a clone of
        /// the incoming value; unknown names are ignored and a null collection changes nothing.
        /// </summary>
        public override void PrepareMeasurement(Guid callerId, PropertyCollection param)
        {
            if (param != null)
            {
                foreach (var prop in param)
                {
                    if (MeasurementParameter.Contains(prop.Name))
                    {
                        MeasurementParameter[prop.Name].Value = param[prop.Name].Clone().Value;
                    }
                }
            }

            // A stream is only used when all hold: read mode is Stream, the behaviour is
            // SampleMeasurementBehaviour, opto commands are supported, and the trigger is not Software. Any
            // other combination falls back to single measurements.
            IsSingleMeasurement = ReadMode != ReadMode.Stream || OperationBehavior != SpectralOperationBehavior.SampleMeasurementBehaviour || !SupportsGarmerioCommands || TriggerMode == TriggerMode.Software;

            // TransmitPara does nothing while a stream is running, so parameter changes during a
            // stream are not sent until it has stopped.
            TransmitPara();
        }

        /// <summary>
        /// If a stream is already running, the module is only marked as measuring again and no
        /// start command is sent; a single-measurement request in that state throws and asks for a
        /// stop first.
        /// </summary>
        public override void StartMeasurement(Guid callerId)
        {
            if (!IsInitialized)
                throw new NotInitializedException(UniqueID, "StartMeasurement", Name);

            if (_isStreamMode)
            {
                _runtimeState = SpectralModuleRuntimeState.Measuring;
                if (IsSingleMeasurement)
                    throw new DataServiceException(UniqueID, "Please stop measurement before", Name);
                return;
            }

            _wasStoppedExplicitely = false;
            // The stream flag is set before the start command and cleared again if the command
            // fails, so the next StartMeasurement retries the device.
            _isStreamMode = !IsSingleMeasurement;
            // Mode 1 tells the device to wait for the hardware trigger; every other trigger mode
            // starts with mode 0.
            _startMeasCmd.MaxRetryCount = 3;
            _startMeasCmd.Mode = TriggerMode == TriggerMode.Hardware ? (ushort)1 : (ushort)0;

            if (!Frame.ExecuteCmd(_startMeasCmd))
            {
                string strException;
                // A nonzero low 16-bit status means the device answered with an error, reported in
                // hexadecimal with its enum name; a zero status is reported as a timeout with the
                // command's timeout.
                if ((_startMeasCmd.Status & 0xFFFF) != 0)
                {
                    strException = string.Format("Error starting measurement. Status: 0x{0:X4}".Localize(), _startMeasCmd.Status & 0xFFFF);
                    strException += string.Format(" ({0})", _startMeasCmd.StatusAsEnum);
                }
                else
                {
                    strException = string.Format("Error starting measurement (timeout: {0} ms)", _startMeasCmd.TimeoutMs);
                }
                _isStreamMode = false;
                throw new DataServiceException(UniqueID, strException, Name);
            }

            // Polling is held back until the expected measurement time minus 20 ms has passed,
            // using 10,000 ticks per millisecond. For example, average 10 and integration time 5
            // ms give 50 ms, so results are first requested 30 ms after the start.
            const int localToHostTimeOffsetInMs = 20;
            long startAskResultUtcTimeInTicks = CalrefenDateTime.UtcNow.Ticks;
            long estimatedMeasTime = (long)(_averageCmd.Average * _integrationTimeCmd.IntegTime).Value;
            _startAskResultUtcTimeInTicks = startAskResultUtcTimeInTicks + ((estimatedMeasTime - localToHostTimeOffsetInMs) * 10000);

            // The timeout allows for every module in the action group: the sum of average times
            // integration time over all of them, plus 15 s. With one module at 50 ms this gives
            // 15.05 s after the start.
            if (ListModulesInActionGroup != null)
                estimatedMeasTime = (long)ListModulesInActionGroup.Sum(mmm => mmm.AverageWithRange.Value * mmm.IntegrationTimeMsWithRange.Value);
            _timeoutUtcTimeInTicks = startAskResultUtcTimeInTicks + ((estimatedMeasTime + 15000) * 10000);

            // The eight digital input functions are read once per session and cached; only inputs
            // configured for impulse counting later get counter values in the result.
            if (_digInCfg == null)
            {
                _digInCfg = new BitFunction[8];
                for (uint i = 0; i < _digInCfg.Length; i++)
                {
                    _digInCfg[i] = ModuleFrame.GetBitConfiguration(i);
                }
            }

            // Resets the cycle tracking, so the first sequence index of this measurement is not
            // reported as a gap.
            _runtimeState = SpectralModuleRuntimeState.Measuring;
            _lastCycleCount = 0;
            CycleId = null;            
        }

        /// <summary>
        /// A second stop after a successful one returns without contacting the device;
        /// StartMeasurement clears the flag. A failure whose status low byte is 0xE1 is tolerated
        /// and handled like a successful stop.
        /// </summary>
        public override void StopMeasurement(Guid callerId)
        {
            if (_wasStoppedExplicitely)
                return;

            _stopMeasCmd.MaxRetryCount = 3;
            if (!Frame.ExecuteCmd(_stopMeasCmd) && (_stopMeasCmd.Status & 0xFF) != 0xE1)
            {
                string strException;
                if ((_stopMeasCmd.Status & 0xFFFF) != 0)
                {
                    strException = string.Format("Error stopping measurement. Status: 0x{0:X4}".Localize(), _stopMeasCmd.Status & 0xFFFF);
                    strException += string.Format(" ({0})", _stopMeasCmd.StatusAsEnum);
                }
                else
                {
                    strException = string.Format("Error stopping measurement (timeout: {0} ms)", _stopMeasCmd.TimeoutMs);
                }
                throw new DataServiceException(UniqueID, strException, Name);
            }

            _wasStoppedExplicitely = true;
            _isStreamMode = false;
        }

        /// <summary>
        /// The offset written here is added to hardware timestamps in
        /// CheckMeasuringAndCreateResult, and only while UseHardwareTimestamp is true.
        /// </summary>
        public override bool SynchronizeTime()
        {
            return ModuleFrame.SynchronizeTime(UseLocalTime, out _synchronizeTimeOffset);
        }

        /// <summary>
        /// Cleans raw calibration data after loading: the three forbidden entries are removed, and
        /// missing entries get defaults, namely module type "0", offset 0, factor 1.0, coefficient
        /// 1 as 1.0 and coefficients 0, 2, 3 and 4 as 0.0. Existing entries are left untouched.
        /// </summary>
        protected virtual void Check4SpecialCalibrationParameter(PropertyCollection calibrationRawData)
        {
            if(calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Forbidden))
                calibrationRawData.Remove(CalibrationDataDefinitions.EntityPropertyName.Forbidden);                
            if(calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Forbidden2))
                calibrationRawData.Remove(CalibrationDataDefinitions.EntityPropertyName.Forbidden2);                
            if(calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Forbidden3))
                calibrationRawData.Remove(CalibrationDataDefinitions.EntityPropertyName.Forbidden3);                

            if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.ModuleType))
                calibrationRawData.Add(new Property(CalibrationDataDefinitions.EntityPropertyName.ModuleType, "0"));

            if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.SpectrumOffset))
                calibrationRawData.Add(new Property(CalibrationDataDefinitions.EntityPropertyName.SpectrumOffset, typeof(int), 0));

            if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.SpectrumFactor))
                calibrationRawData.Add(new Property(CalibrationDataDefinitions.EntityPropertyName.SpectrumFactor, typeof(double), 1));

            if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef0))
                calibrationRawData.Add(new Property(CalibrationDataDefinitions.EntityPropertyName.Coef0, 0.0));

            if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef1))
                calibrationRawData.Add(new Property(CalibrationDataDefinitions.EntityPropertyName.Coef1, 1.0));

            if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef2))
                calibrationRawData.Add(new Property(CalibrationDataDefinitions.EntityPropertyName.Coef2, 0.0));

            if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef3))
                calibrationRawData.Add(new Property(CalibrationDataDefinitions.EntityPropertyName.Coef3, 0.0));

            if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef4))
                calibrationRawData.Add(new Property(CalibrationDataDefinitions.EntityPropertyName.Coef4, 0.0));

            // Only interfaces that carry byte arrays get empty compensation sets and date entries;
            // otherwise only the reset flag is derived from the presence of the electronic board
            // number, and it keeps its previous value on byte-array interfaces.
            if (Frame.SupportsByteArraysOnInterface)
            {
                if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.ModuleCompensationsGeneral))
                    calibrationRawData.Add(new Property(CalibrationDataDefinitions.EntityPropertyName.ModuleCompensationsGeneral, typeof(NamedByteData), new NamedByteData()));
                if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.ModuleCompensationsMatrix))
                    calibrationRawData.Add(new Property(CalibrationDataDefinitions.EntityPropertyName.ModuleCompensationsMatrix, typeof(NamedByteData), new NamedByteData()));
                if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.ModuleCompensationSpectralSensitivity))
                    calibrationRawData.Add(new Property(CalibrationDataDefinitions.EntityPropertyName.ModuleCompensationSpectralSensitivity, typeof(NamedByteData), new NamedByteData()));

                // Dates are stored as the 8 bytes of DateTime.ToBinary;
                // ConvertRawCalibrationDataToCalibrationParameter reverses this with
                // BitConverter.ToInt64 and DateTime.FromBinary.
                var nowTime = CalrefenDateTime.Now;
                if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.ManufactureDate))
                    calibrationRawData.Add(new Property(CalibrationDataDefinitions.EntityPropertyName.ManufactureDate, typeof(byte[]), BitConverter.GetBytes(nowTime.ToBinary())));
                if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.CalibrationDate))
                    calibrationRawData.Add(new Property(CalibrationDataDefinitions.EntityPropertyName.CalibrationDate, typeof(byte[]), BitConverter.GetBytes(nowTime.ToBinary())));
            }
            else
            {
                _writeCalibrationRequiresReset = calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.ElectronicBoardNumber);
            }
        }

        /// <summary>
        /// Device properties are read only when no raw calibration is cached, and a nonzero result
        /// throws. Check4SpecialCalibrationParameter runs whenever data is present, so cached data
        /// is cleaned again on every call.
        /// </summary>
        protected virtual void LoadCalibrationData()
        {
            if (!IsCalibrationAvailable)
            {
                if (_descriptorAndDevicePropertyHandling.ReadDeviceProperties(ServiceIds.CalibrationData, out var calibrationData) != 0)
                    throw new DataServiceException(UniqueID, "Error loading calibration data (device properties)", Name);

                _calibrationRawData = calibrationData;
            }
            if (IsCalibrationAvailable)
            {
                Check4SpecialCalibrationParameter(_calibrationRawData);
            }
        }

        /// <summary>
        /// The descriptor readers below delegate to the descriptor helper, which
        /// PreSubcomponentsInit binds to this module's frame and DeviceId.
        /// </summary>
        public string ReadSerialNo()
        {
            return _descriptorAndDevicePropertyHandling.ReadSerialNo();
        }

        public IPropertyCollection ReadAllDescriptors()
        {
            return _descriptorAndDevicePropertyHandling.ReadAllDescriptors();
        }

        /// <summary>
        /// Returns a clone, so callers cannot change the cached raw calibration; null when no
        /// calibration was loaded.
        /// </summary>
        public PropertyCollection ReadAllDeviceProperties()
        {
            return IsCalibrationAvailable ? _calibrationRawData.Clone() : null;
        }

        /// <summary>
        /// With the ident chip feature the chip identifier is returned. Otherwise, firmware whose
        /// application version contains "ID_Chip_Hack" supplies the BIOS version string instead.
        /// Every failed request, and every other firmware, yields an empty string.
        /// </summary>
        private string ReadIdentChipNo()
        {
            if (_supportsIdentChip)
            {
                _identChipCmd.MaxRetryCount = 3;
                if (Frame.ExecuteCmd(_identChipCmd))
                {
                    return _identChipCmd.IdentifierString;
                }
            }
            else
            {
                _appVersionCmd.MaxRetryCount = 3;
                if (Frame.ExecuteCmd(_appVersionCmd) && _appVersionCmd.ApplicationVersion.Contains("ID_Chip_Hack"))
                {
                    _biosVersionCmd.MaxRetryCount = 3;
                    if (Frame.ExecuteCmd(_biosVersionCmd))
                    {
                        return _biosVersionCmd.BiosVersion;
                    }
                }
            }

            return string.Empty;
        }

        public string ReadHwName()
        {
            return _descriptorAndDevicePropertyHandling.ReadHwName();
        }

        public uint ReadDeviceRevision()
        {
            return _descriptorAndDevicePropertyHandling.ReadDeviceRevision();
        }

        public string ReadSapNo()
        {
            return _descriptorAndDevicePropertyHandling.ReadSapNo();
        }

        public string ReadProductRevision()
        {
            return _descriptorAndDevicePropertyHandling.ReadProductRevision();
        }

        public void WriteProductRevision(string value)
        {
            _descriptorAndDevicePropertyHandling.WriteProductRevision(value);
        }

        /// <summary>
        /// For example, a device reporting "1.2.3" yields the parts "1", "2" and "3"; a failed
        /// request yields an empty array.
        /// </summary>
        public string[] ReadAppVersion()
        {
            _appVersionCmd.MaxRetryCount = 3;
            if (Frame.ExecuteCmd(_appVersionCmd))
                return _appVersionCmd.ApplicationVersion.Split('.');
            return Enumerable.Empty<string>().ToArray();
        }

        public uint ReadFirmwareBundleVersion()
        {
            return _descriptorAndDevicePropertyHandling.ReadFirmwareBundleVersion();
        }

        public string ReadFirmwareBundleInfo()
        {
            return _descriptorAndDevicePropertyHandling.ReadFirmwareBundleInfo();
        }

        /// <summary>
        /// Sequence of a calibration write: lock, optionally reset and reload, clear on byte-array
        /// interfaces, drop compensation data that does not fit, convert, write, commit with an
        /// update, then mirror into measurement parameters. The unlock in finally runs only once
        /// the lock has succeeded, because a failed lock throws before the try.
        /// </summary>
        protected void WriteCalibrationData()
        {
            var success = _descriptorAndDevicePropertyHandling.LockDeviceProperties(ServiceIds.CalibrationData);
            if (success != 0)
                throw new DataServiceException(UniqueID, "Error locking calibration data", Name);

            try
            {
                //already a file read, but calibration data is not proper or should be reset
                if (!IsCalibrationAvailable
                    || _writeCalibrationRequiresReset)
                {
                    // After the reset the cache is dropped and reloaded, so the raw collection
                    // holds the device's current entries plus the defaults added by
                    // Check4SpecialCalibrationParameter before values are converted into it.
                    success = _descriptorAndDevicePropertyHandling.ResetDeviceProperties(ServiceIds.CalibrationData);
                    if (success != 0)
                        throw new DataServiceException(UniqueID, "Error resetting calibration data", Name);
                    _calibrationRawData = null;
                    LoadCalibrationData();
                }

                if (Frame.SupportsByteArraysOnInterface)
                {
                    success = _descriptorAndDevicePropertyHandling.ClearDeviceProperties(ServiceIds.CalibrationData, 1);
                    if (success != 0)
                        throw new DataServiceException(UniqueID, "Error clearing calibration data", Name);
                }

                // Compensation sets that fail validation are replaced with empty data before
                // conversion, so they are written to the device as empty instead of unchanged.
                ResetNonMatchingCompensationData();
                ConvertCalibrationParameterToRawCalibrationData();

                // Any nonzero result of the write is included in the exception message as a
                // hexadecimal code.
                success = _descriptorAndDevicePropertyHandling.WriteDeviceProperties(ServiceIds.CalibrationData, _calibrationRawData);
                if (success != 0)
                    throw new DataServiceException(UniqueID, $"Error writing calibration data: {success:X}", Name);

                success = _descriptorAndDevicePropertyHandling.UpdateDeviceProperties(ServiceIds.CalibrationData);
                if (success != 0)
                    throw new DataServiceException(UniqueID, "Error updating calibration data", Name);

                SynchronizeMeasurementWithCalibrationParameter();
            }
            //pass on DataService-Exceptions
            catch (DataServiceException)
            {
                // DataServiceException passes through unchanged; a FileNotFoundException is
                // rewrapped with the inner exception's message when there is one, and every other
                // exception is rewrapped with a localized generic message.
                throw;
            }
            //package this kind of exceptions
            catch (FileNotFoundException ex)
            {
                throw new DataServiceException(UniqueID, (ex.InnerException ?? ex).Message, Name, ex);
            }
            //package other exceptions with new exceptions that might occur
            catch (Exception e)
            {
                throw new DataServiceException(UniqueID, "Error writing calibration data".Localize(), Name, e);
            }
            finally
            {
                _descriptorAndDevicePropertyHandling.UnlockDeviceProperties(ServiceIds.CalibrationData);
            }
        }

        /// <summary>
        /// Checks the calibration information calculates the values of the system for the verification of the measurement data.
        /// If the data sets are not valid to this system they will be removed.
        /// </summary>
        private void ResetNonMatchingCompensationData()
        {
            if (!CalibrationParameter.Contains("Calib_ModuleSerial"))
                return;
            if (!CalibrationParameter.Contains("Calib_C_Coefficients"))
                return;

            var moduleSerial = CalibrationParameter["Calib_ModuleSerial"].Value as string;
            var coeffs = CalibrationParameter["Calib_C_Coefficients"].Value as SpectralArgument;
            double[] wavelengthArray = new double[_pixelNumber];
            EvalWavelengthFromPolynomialFit(coeffs.Data[0], wavelengthArray, true, false, out _invertedWavelengthOrder);

            var compChecker = new ModuleCompensationInfo(moduleSerial, wavelengthArray, AdcMax, false, null, null);

            const string csName = "Calib_ModuleCompensationsGeneral";
            if (CalibrationParameter.Contains(csName))
            {
                try
                {
                    compChecker.CheckGeneralCompensation(CalibrationParameter[csName].Value as NamedByteData, false, true);
                }
                catch (Exception)
                {
                    CalibrationParameter[csName].Value = new NamedByteData();
                }
            }

            const string csName2 = "Calib_ModuleCompensationsMatrix";
            if (CalibrationParameter.Contains(csName2))
            {
                try
                {
                    compChecker.CheckMatrixCompensation(CalibrationParameter[csName2].Value as NamedByteData, false);
                }
                catch (Exception)
                {
                    CalibrationParameter[csName2].Value = new NamedByteData();
                }
            }

            const string csName3 = "Calib_ModuleSpectralSensitivity";
            if (CalibrationParameter.Contains(csName3))
            {
                try
                {
                    compChecker.CheckSpectralSensitivityCompensation(CalibrationParameter[csName3].Value as NamedByteData, false);
                }
                catch (Exception)
                {
                    CalibrationParameter[csName3].Value = new NamedByteData();
                }
            }
        }

        /// <summary>
        /// Always returns a five-element array; without calibration all values are 0.0. A
        /// coefficient entry must hold a boxed double, since the cast unboxes it directly; the
        /// defaults from Check4SpecialCalibrationParameter are doubles.
        /// </summary>
        protected virtual void GetCalibCoeffsFromEep(out double[] fCoeff)
        {
            fCoeff = new double[5];
            if (!IsCalibrationAvailable)
                return;

            for (var i = 0; i < fCoeff.Length; i++)
                fCoeff[i] = 0.0;

            if (_calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef0))
                fCoeff[0] = (double)_calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef0].Value;

            if (_calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef1))
                fCoeff[1] = (double)_calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef1].Value;

            if (_calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef2))
                fCoeff[2] = (double)_calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef2].Value;

            if (_calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef3))
                fCoeff[3] = (double)_calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef3].Value;

            if (_calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef4))
                fCoeff[4] = (double)_calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef4].Value;
        }

        /// <summary>
        /// Convert.ToInt32 accepts whatever numeric type the calibration entry holds, such as the
        /// ushort from the device or the default.
        /// </summary>
        private void GetPixelNumb()
        {
            _pixelNumber = Convert.ToInt32(CalibrationParameter["Calib_PixelNumb"].Value);
        }

        /// <summary>
        /// Clamps the calibrated range: a minimum of -3 becomes 0, and a maximum below the minimum
        /// is raised to it. The step is 0.1 ms, or 0.01 ms when feature bit 0x0001 is set; a
        /// failing feature request keeps 0.1 ms.
        /// </summary>
        private void GetIntegrationtimeRange()
        {
            double intMin = (double)CalibrationParameter["Calib_IntegrationTimeMinMs"].Value;
            double intMax = (double)CalibrationParameter["Calib_IntegrationTimeMaxMs"].Value;

            if (intMin < 0)
                intMin = 0;

            if (intMax < intMin)
                intMax = intMin;

            double incrementMs = 0.1;
            try
            {
                _getFeatureCmd.MaxRetryCount = 3;
                if (Frame.SupportsGetFeatureCommand && Frame.ExecuteCmd(_getFeatureCmd) && (_getFeatureCmd.FeatureSetBitMask & 1) != 0)
                {
                    incrementMs = 0.01;
                }
            }
            catch (Exception)
            {
                ;
            }

            IntegrationTimeMsWithRange = new IntegrationTime(intMin, intMin, intMax, incrementMs);
        }

        /// <summary>
        /// The average minimum is raised to at least 1 and the maximum to at least the minimum, so
        /// calibration values of 0 and 0 give the range 1 to 1.
        /// </summary>
        private void GetAverageRange()
        {
            uint intMin = (uint)CalibrationParameter["Calib_AverageMin"].Value;
            uint intMax = (uint)CalibrationParameter["Calib_AverageMax"].Value;

            if (intMin < 1)
                intMin = 1;

            if (intMax < intMin)
                intMax = intMin;

            AverageWithRange = new Average(intMin, intMin, intMax);
        }

        /// <summary>
        /// Set by Check4SpecialCalibrationParameter when the board number entry is present on
        /// interfaces without byte arrays; WriteCalibrationData then resets the device properties
        /// before writing.
        /// </summary>
        bool _writeCalibrationRequiresReset;
        /// <summary>
        /// Last hardware timestamp and its repeat count, used by CheckForValidTimestamp.
        /// </summary>
        private DateTime? _lastSpectrumTime;
        private int _testCountSpectrumTime = 0;

        /// <summary>
        /// Sequence index of the previous stream result, used to report missing or out-of-order
        /// cycles.
        /// </summary>
        private int _lastCycleCount;

        /// <summary>
        /// Sets integration time and average back to their minimums and nulls every command cache,
        /// so the next TransmitPara compares against null and sends every value again. It returns
        /// false without changing anything on an uninitialized module.
        /// </summary>
        public override bool SetDefaultPara()
        {
            if (!IsInitialized)
                return false;

            IntegrationTimeMsWithRange.Value = IntegrationTimeMsWithRange.Min;
            AverageWithRange.Value = AverageWithRange.Min;
            _averageCmd.Average = null;
            _integrationTimeCmd.IntegTime = null;
            _measCountCmd.Count = null;
            _intervallCmd.Intervall = null;
            _measDelayCmd.DelayInMs = null;

            // Garmerio Commands
            _optoStepCmd.StepInMs = null;
            _optoDarkEveryCmd.DarkEvery = null;
            _optoFloatingReferenceCmd.Use = null;
            _optoLevelDifferenceCmd.LevelDiffInPercent = null;
            _optoMeasBoxHeightCmd.HeightInPercent = null;
            _optoMeasBoxWidthCmd.WidthInScans = null;
            _optoModeCmd.Mode = null;
            _optoMonitorPixelCmd.Pixel = null;
            _optoNumberOfStepsCmd.StepNumb = null;
            _optoPixelWidthCmd.PixelAverage = null;
            _optoSafetyCmd.AfterMs = null;
            _optoAverageReferenceCmd.Average = null;
            _optoAverageSampleCmd.Average = null;
            _optoLevelDarkCmd.LevelInCounts = null;
            _optoLevelWhiteCmd.LevelInCounts = null;
            _optoMasterModuleCmd.ModuleId = null;

            return true;
        }

        /// <summary>
        /// Set by a successful StopMeasurement and cleared by StartMeasurement, so repeated stop
        /// calls send the stop command only once.
        /// </summary>
        bool _wasStoppedExplicitely = false;

        /// <summary>
        /// True while the device runs a stream; it blocks TransmitPara and makes StartMeasurement
        /// skip the start command.
        /// </summary>
        private bool _isStreamMode;
        /// <summary>
        /// Counts received results; ResetMeasurement keeps it while streaming, and a result
        /// discarded as untagged is subtracted again.
        /// </summary>
        private uint _streamCount;
        /// <summary>
        /// Buffer statistics from the newest result; null after ResetMeasurement.
        /// </summary>
        private uint? _bufferSize;
        private uint? _bufferUsedEntries;
        private uint? _bufferDroppedResults;
        private double _temperatureInC;
        private ConcurrentQueue<double> _lastTemperatures;
        private double? _temperatureOfLastInternalRef;

        /// <summary>
        /// The three sequence buffer values are added only once a result has reported a buffer
        /// size; after ResetMeasurement nothing is added, including the base class properties.
        /// </summary>
        public override void AddAdditionalPropertiesFromModule(ModuleInformation info)
        {
            if (!_bufferSize.HasValue)
                return;

            var moduleCategory = "SequenceBuffer";

            var propertyName = "BufferSize";
            info.AdditionalProperties.Add(new Property(propertyName, _bufferSize) { Category = moduleCategory });
            propertyName = "BufferUsedEntries";
            info.AdditionalProperties.Add(new Property(propertyName, _bufferUsedEntries) { Category = moduleCategory });
            propertyName = "BufferDroppedResults";
            info.AdditionalProperties.Add(new Property(propertyName, _bufferDroppedResults) { Category = moduleCategory });

            base.AddAdditionalPropertiesFromModule(info);
        }

        /// <summary>
        /// Only valid for  <see cref="TriggerMode.PlaterecognitionWithInterval"/> or Garmerio <paramref name="AutomaticPlateRecognition"/> == true and 
        /// <see cref="SpectralOperationBehavior.AutomaticMeasurement"/>,
        /// </summary>
        /// <returns></returns>
        public bool ForceDarkInAutomaticPlateRecognition()
        {
            if (!SupportsGarmerioCommands)
                throw new NotSupportedException("DarkNow command");
            if (!_isStreamMode)
                return false;
            // Switching the command to a query refreshes the cached Mode from the device;
            // TransmitPara later compares against this read value.
            _optoModeCmd.IsSetCmd = false;
            if (!Frame.ExecuteCmd(_optoModeCmd))
                return false;
            if (_optoModeCmd.Mode != 1)
                return false;
            if (!Frame.ExecuteCmd(_optoDarkNowCmd))
                return false;

            return true;
        }

        /// <summary>
        /// Transmits the measurement parameter to the device.
        /// 
        /// While measurement <see cref="_isStreamMode"/> <c>true</c> this will do nothing and return <c>false</c>.
        /// </summary>
        /// <returns></returns>
        private bool TransmitPara()
        {
            if (!IsInitialized)
                return false;
            if (_isStreamMode)
                return false;

            var success = true;

            {
                // Set-then-verify pattern: the value is sent once without retries, then read back
                // with up to three retries, and the device's answer becomes the module value, so a
                // value the device adjusts is reflected in AverageWithRange.
                var average = (ushort)AverageWithRange.Value;
                if (_averageCmd.Average != average)
                {
                    _averageCmd.Average = average;
                    _averageCmd.IsSetCmd = true;
                    _averageCmd.MaxRetryCount = 0;
                    if (!Frame.ExecuteCmd(_averageCmd))
                    {
                        // On failure the cache is set to 0, so a later call normally sees a
                        // difference and sends the value again.
                        _averageCmd.Average = 0;
                        success = false;
                    }
                    else
                    {
                        _averageCmd.IsSetCmd = false;
                        _averageCmd.MaxRetryCount = 3;
                        if (!Frame.ExecuteCmd(_averageCmd))
                        {
                            _averageCmd.Average = 0;
                            success = false;
                        }
                        else
                        {
                            AverageWithRange.Value = _averageCmd.Average.GetValueOrDefault();
                        }
                    }
                }
            }

            var intTime = IntegrationTimeMsWithRange.Value;

            // Integration time is sent only if the average succeeded, with the same
            // set-then-verify pattern.
            if (success && _integrationTimeCmd.IntegTime != intTime)
            {
                _integrationTimeCmd.IsSetCmd = true;
                _integrationTimeCmd.MaxRetryCount = 0;
                _integrationTimeCmd.IntegTime = intTime;
                if (!Frame.ExecuteCmd(_integrationTimeCmd))
                {
                    _integrationTimeCmd.IntegTime = 0;
                    success = false;
                }
                else
                {
                    _integrationTimeCmd.IsSetCmd = false;
                    _integrationTimeCmd.MaxRetryCount = 3;
                    if (!Frame.ExecuteCmd(_integrationTimeCmd))
                    {
                        _integrationTimeCmd.IntegTime = 0;
                        success = false;
                    }
                    else
                    {
                        IntegrationTimeMsWithRange.Value = _integrationTimeCmd.IntegTime.GetValueOrDefault();
                    }
                }
            }

            // Sent only when feature bit 0x4000 was set.
            if (_supportsMeasDelay)
            {
                if (_measDelayCmd.DelayInMs != MeasurementDelayMs)
                {
                    _measDelayCmd.DelayInMs = (ushort)MeasurementDelayMs;
                    _measDelayCmd.IsSetCmd = true;
                    _measDelayCmd.MaxRetryCount = 0;
                    if (!Frame.ExecuteCmd(_measDelayCmd))
                    {
                        _measDelayCmd.DelayInMs = 0;
                        success = false;
                    }
                    else
                    {
                        _measDelayCmd.IsSetCmd = false;
                        _measDelayCmd.MaxRetryCount = 3;
                        if (!Frame.ExecuteCmd(_measDelayCmd))
                        {
                            _measDelayCmd.DelayInMs = 0;
                            success = false;
                        }
                        else
                        {
                            MeasurementDelayMs = _measDelayCmd.DelayInMs.GetValueOrDefault();
                        }
                    }
                }
            }

            // The streaming block runs only on frames that support streaming commands.
            if (success && Frame.SupportsStreamingCommands)
            {
                // Mode 1 selects plate recognition and is chosen only when Garmerio commands are
                // usable, a stream is requested and plate recognition is enabled; every other case
                // uses mode 0.
                ushort mode = SupportsGarmerioCommands ? (ushort)(!IsSingleMeasurement && IsPlateRecognitionEnabled() ? 1 : 0) : (ushort)0;

                if (SupportsGarmerioCommands)
                {
                    // Unlike the other commands, a rejected opto mode throws, with the interface
                    // firmware version in the message.
                    if (_optoModeCmd.Mode != mode)
                    {
                        _optoModeCmd.IsSetCmd = true;
                        _optoModeCmd.Mode = mode;
                        if (!Frame.ExecuteCmd(_optoModeCmd))
                        {
                            string firmwareInfo = _descriptorAndDevicePropertyHandling.GetInterfaceFirmwareVersion();
                            throw new DataServiceException(UniqueID, $"Firmware '{firmwareInfo}' does not support PelbeVel commands. Please disable these commands in the firmware descriptors or disable '" + "Streaming accelerated".Localize() + "' in the configuration settings.", Name);
                        }
                    }
                }
                else
                {
                    mode = 0;
                }

                uint count;

                // For example, a single measurement requests 1 result, plate recognition runs
                // without limit, and a stream with StreamCycleCount 0 also runs without limit,
                // while a count of 50 requests 50 results.
                if (IsSingleMeasurement)
                    count = 1;
                else if (mode == 1)                     // plate recognition or automatic measurement
                    count = UInt32.MaxValue;
                else
                    count = StreamCycleCount != 0 ? StreamCycleCount : UInt32.MaxValue;

                if ((success) && (_measCountCmd.Count != count))
                {
                    _measCountCmd.IsSetCmd = true;
                    _measCountCmd.Count = count;
                    if (!Frame.ExecuteCmd(_measCountCmd))
                        success = false;
                }

                // Single measurements use interval 0.
                uint stepTime = IsSingleMeasurement ? 0 : StreamCycleIntervalMs;

                if ((success) && (_intervallCmd.Intervall != stepTime))
                {
                    _intervallCmd.IsSetCmd = true;
                    _intervallCmd.Intervall = stepTime;
                    if (!Frame.ExecuteCmd(_intervallCmd))
                    {
                        success = false;
                    }
                    else if (!IsSingleMeasurement && stepTime != 0)
                    {
                        //the interval is limited by the HW module - reset the value to the one that's used on hardware
                        if ((_intervallCmd.Intervall != stepTime) && (count > 1))
                        {
                            // For example, if 15 ms is requested and the device reports back 20
                            // ms, a warning is logged and StreamCycleIntervalMs becomes 20.
                            Logger.Warning($"Setting of interval to {stepTime} not possible (should be changed to {_intervallCmd.Intervall}).");
                            StreamCycleIntervalMs = _intervallCmd.Intervall.Value;
                        }
                    }
                }

                // The opto settings are sent only in mode 1, and each only when it differs from
                // the cached value.
                if (success && SupportsGarmerioCommands && mode == 1)
                {
                    var automaticPlateRecognition = (bool)MeasurementParameter["OptoAutomaticPlateRecognition"].Value;
                    // With automatic plate recognition the step is 0 and one step is requested;
                    // otherwise the stream interval and StreamCycleCount are used as step time and
                    // step count.
                    ushort step = (ushort)(automaticPlateRecognition ? 0 : StreamCycleIntervalMs);

                    if ((success) && (_optoStepCmd.StepInMs != step))
                    {
                        _optoStepCmd.IsSetCmd = true;
                        _optoStepCmd.StepInMs = step;
                        if (!Frame.ExecuteCmd(_optoStepCmd))
                            success = false;
                    }
                    var numberOfSteps = (ushort)(automaticPlateRecognition ? 1 : StreamCycleCount);

                    if ((success) && (_optoNumberOfStepsCmd.StepNumb != numberOfSteps))
                    {
                        _optoNumberOfStepsCmd.IsSetCmd = true;
                        _optoNumberOfStepsCmd.StepNumb = numberOfSteps;
                        if (!Frame.ExecuteCmd(_optoNumberOfStepsCmd))
                            success = false;
                    }

                    // Each following setting is read from MeasurementParameter with a direct cast,
                    // so the stored value must have the exact type given in the constructor, such
                    // as ushort for the monitored pixel.
                    ushort monp = (ushort)MeasurementParameter["OptoMonitorPixel"].Value;

                    if ((success) && (_optoMonitorPixelCmd.Pixel != monp))
                    {
                        _optoMonitorPixelCmd.IsSetCmd = true;
                        _optoMonitorPixelCmd.Pixel = monp;
                        if (!Frame.ExecuteCmd(_optoMonitorPixelCmd))
                            success = false;
                    }

                    ushort darkevery = (ushort)MeasurementParameter["OptoDarkEvery"].Value;

                    if ((success) && (_optoDarkEveryCmd.DarkEvery != darkevery))
                    {
                        _optoDarkEveryCmd.IsSetCmd = true;
                        _optoDarkEveryCmd.DarkEvery = darkevery;
                        if (!Frame.ExecuteCmd(_optoDarkEveryCmd))
                            success = false;
                    }

                    ushort safety = (ushort)MeasurementParameter["OptoSafetyInMs"].Value;

                    if ((success) && (_optoSafetyCmd.AfterMs != safety))
                    {
                        _optoSafetyCmd.IsSetCmd = true;
                        _optoSafetyCmd.AfterMs = safety;
                        if (!Frame.ExecuteCmd(_optoSafetyCmd))
                            success = false;
                    }

                    ushort measboxw = (ushort)MeasurementParameter["OptoMeasBoxWidth"].Value;

                    if ((success) && (_optoMeasBoxWidthCmd.WidthInScans != measboxw))
                    {
                        _optoMeasBoxWidthCmd.IsSetCmd = true;
                        _optoMeasBoxWidthCmd.WidthInScans = measboxw;
                        if (!Frame.ExecuteCmd(_optoMeasBoxWidthCmd))
                            success = false;
                    }

                    ushort pixw = (ushort)MeasurementParameter["OptoPixelAverage"].Value;

                    if ((success) && (_optoPixelWidthCmd.PixelAverage != pixw))
                    {
                        _optoPixelWidthCmd.IsSetCmd = true;
                        _optoPixelWidthCmd.PixelAverage = pixw;
                        if (!Frame.ExecuteCmd(_optoPixelWidthCmd))
                            success = false;
                    }

                    bool floatingref = (bool)MeasurementParameter["OptoFloatingReference"].Value;

                    if ((success) && (_optoFloatingReferenceCmd.Use != floatingref))
                    {
                        _optoFloatingReferenceCmd.IsSetCmd = true;
                        _optoFloatingReferenceCmd.Use = floatingref;
                        if (!Frame.ExecuteCmd(_optoFloatingReferenceCmd))
                            success = false;
                    }

                    float leveldiff = (float)MeasurementParameter["OptoLevelDiffInPercent"].Value;

                    if ((success) && (_optoLevelDifferenceCmd.LevelDiffInPercent != leveldiff))
                    {
                        _optoLevelDifferenceCmd.IsSetCmd = true;
                        _optoLevelDifferenceCmd.LevelDiffInPercent = leveldiff;
                        if (!Frame.ExecuteCmd(_optoLevelDifferenceCmd))
                            success = false;
                    }

                    float measboxheight = (float)MeasurementParameter["OptoMeasBoxHeightInPercent"].Value;

                    if ((success) && (_optoMeasBoxHeightCmd.HeightInPercent != measboxheight))
                    {
                        _optoMeasBoxHeightCmd.IsSetCmd = true;
                        _optoMeasBoxHeightCmd.HeightInPercent = measboxheight;
                        if (!Frame.ExecuteCmd(_optoMeasBoxHeightCmd))
                            success = false;
                    }

                    // send only if supported by FW
                    if ((success) && (SupportsMasterModuleCommands))
                    {
                        byte mastermod = (byte)MeasurementParameter["OptoMasterModule"].Value;

                        if ((success) && (_optoMasterModuleCmd.ModuleId != mastermod))
                        {
                            _optoMasterModuleCmd.IsSetCmd = true;
                            _optoMasterModuleCmd.ModuleId = mastermod;
                            if (!Frame.ExecuteCmd(_optoMasterModuleCmd))
                                success = false;
                        }
                    }

                    // send only if supported by FW
                    if ((success) && (SupportsOptoAverageModeCommands))
                    {
                        ushort avgref = (ushort)MeasurementParameter["OptoAverageReference"].Value;

                        if (_optoAverageReferenceCmd.Average != avgref)
                        {
                            _optoAverageReferenceCmd.IsSetCmd = true;
                            _optoAverageReferenceCmd.Average = avgref;
                            if (!Frame.ExecuteCmd(_optoAverageReferenceCmd))
                                success = false;
                        }

                        ushort avgsample = (ushort)MeasurementParameter["OptoAverageSample"].Value;

                        if ((success) && (_optoAverageSampleCmd.Average != avgsample))
                        {
                            _optoAverageSampleCmd.IsSetCmd = true;
                            _optoAverageSampleCmd.Average = avgsample;
                            if (!Frame.ExecuteCmd(_optoAverageSampleCmd))
                                success = false;
                        }
                    }

                    // send only if supported by FW
                    if ((success) && (SupportsOptoReflectionModeCommands))
                    {
                        ushort reflDark = (ushort)MeasurementParameter["OptoLevelDark"].Value;

                        if ((success) && (_optoLevelDarkCmd.LevelInCounts != reflDark))
                        {
                            _optoLevelDarkCmd.IsSetCmd = true;
                            _optoLevelDarkCmd.LevelInCounts = reflDark;
                            if (!Frame.ExecuteCmd(_optoLevelDarkCmd))
                                success = false;
                        }

                        ushort reflWhite = (ushort)MeasurementParameter["OptoLevelWhite"].Value;

                        if ((success) && (_optoLevelWhiteCmd.LevelInCounts != reflWhite))
                        {
                            _optoLevelWhiteCmd.IsSetCmd = true;
                            _optoLevelWhiteCmd.LevelInCounts = reflWhite;
                            if (!Frame.ExecuteCmd(_optoLevelWhiteCmd))
                                success = false;
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Plate recognition is on either through the trigger mode or through the automatic
        /// recognition parameter.
        /// </summary>
        private bool IsPlateRecognitionEnabled()
        {
            return TriggerMode == TriggerMode.PlaterecognitionWithInterval || (bool)MeasurementParameter["OptoAutomaticPlateRecognition"].Value;
        }

        /// <summary>
        /// Treats a repeated hardware timestamp as a sign of a stopped clock. Trace: first time T
        /// is stored and true is returned; a second T raises the count to 1, still true; a third T
        /// raises it to 2 and returns false. Any different timestamp resets the count.
        /// </summary>
        private bool CheckForValidTimestamp(DateTime timestamp)
        {
            if (_lastSpectrumTime == null || _lastSpectrumTime != timestamp)
            {
                _lastSpectrumTime = timestamp;
                _testCountSpectrumTime = 0;
                return true;
            }

            _testCountSpectrumTime++;
            if (_testCountSpectrumTime < 2)
                return true;

            Logger.Warning("HW Clock for device " + ModuleFrame.Interface.ConnectionString + " seems to be defect, falling back to PC timestamp");
            return false;
        }

        /// <summary>
        /// Polled repeatedly while a measurement runs. It throws when nothing was started, returns
        /// at once when a result is already pending as Finished or the expected measurement time
        /// has not passed, and otherwise fetches one result and fills the module's result
        /// properties.
        /// </summary>
        public override void CheckMeasuringAndCreateResult(Guid callerId)
        {
            if (_runtimeState == SpectralModuleRuntimeState.Undefined ||
                (_runtimeState == SpectralModuleRuntimeState.Idle && !_isStreamMode))
                throw new DataServiceException(UniqueID, "No measurement running.", Name);

            if (_runtimeState == SpectralModuleRuntimeState.Finished)
                return;

            long startAskResultUtcTimeInTicks = CalrefenDateTime.UtcNow.Ticks;

            if (startAskResultUtcTimeInTicks < _startAskResultUtcTimeInTicks)
                return;

            // Tells the result command whether the device timestamps are in local time, matching
            // the clock used for synchronization.
            _getMeasResultCmd.HasLocalTime = UseLocalTime;

            if (Frame.ExecuteCmd(_getMeasResultCmd))
            {
                var spec = _getMeasResultCmd.MeasValues;
                // No spectrum yet: wait 5 ms and go on to the timeout check below.
                if (spec == null)
                    Thread.Sleep(5);
                else
                {
                    // A spectrum whose length differs from the pixel count cannot match the
                    // wavelength axis, so the module becomes Undefined and the call throws.
                    if (_pixelNumber != spec.Data.Length)
                    {
                        _runtimeState = SpectralModuleRuntimeState.Undefined;
                        throw new DataServiceException(UniqueID, "Number of wavelengths and measured values differ.", Name);
                    }

                    if (UseHardwareTimestamp)
                        UseHardwareTimestamp = CheckForValidTimestamp(spec.CreatedOn);

                    // Without a usable hardware timestamp the spectrum is stamped with the PC
                    // clock, local or UTC according to UseLocalTime.
                    if (!UseHardwareTimestamp)
                        spec.CreatedOn = UseLocalTime ? CalrefenDateTime.Now : CalrefenDateTime.UtcNow;

                    // The timestamp is moved back by the measurement time, integration time times
                    // average, and the sync offset is added only for hardware timestamps. For
                    // example, 5 ms and average 10 move a PC timestamp 50 ms back.
                    _result = new Spectrum(spec.Data, WavelengthArray, spec.CreatedOn.AddMilliseconds(-IntegrationTimeMsWithRange.Value * AverageWithRange.Value + (UseHardwareTimestamp ? _synchronizeTimeOffset : 0)));

                    // NaN or infinite temperatures clear Temperature and leave TemperatureInC at
                    // its last value.
                    if (!float.IsNaN(spec.ModuleTemperature) && !float.IsInfinity(spec.ModuleTemperature))
                    {
                        Temperature = spec.ModuleTemperature;
                        TemperatureInC = Temperature.Value;
                    }
                    else
                        Temperature = null;
                    DistanceInMm = spec.DistanceInMm;

                    // For example, after cycle 5 a received cycle 7 logs that 6 was expected.
                    // Cycle ids 0 and 1 never log, so a restarted sequence is not reported.
                    CycleId = spec.SequenceIndex;
                    if (_isStreamMode && CycleId != null)
                    {
                        if (CycleId != null && CycleId > 1 && CycleId != _lastCycleCount + 1)
                            Logger.Information(string.Format("Missing cycle(s) or wrong result order. Expected cycle id: {0}, Received cycle id: {1} ({2})", _lastCycleCount + 1, CycleId, Name),false);
                        _lastCycleCount = CycleId.Value;
                    }

                    DigInsBeforeMeasurement = spec.DigInsBeforeMeasurement;
                    DigInsChangeDuringMeasurement = spec.DigInsChangeDuringMeasurement;
                    DigInsAfterMeasurement = spec.DigInsAfterMeasurement;
                    NumberOfStartTriggerEdges = spec.NumberOfStartTriggerEdges;
                    NumberOfStopTriggerEdges = spec.NumberOfStopTriggerEdges;

                    // Counters are copied only for inputs configured as impulse counters, up to
                    // the shorter of both arrays; the other entries stay null.
                    if (spec.DigInCounter != null)
                    {
                        DigInCounter = new uint?[spec.DigInCounter.Length];

                        if (_digInCfg != null)
                        {
                            for (int i = 0; i < System.Math.Min(DigInCounter.Length, _digInCfg.Length); i++)
                            {
                                if (_digInCfg[i] == BitFunction.ImpulseCounting)
                                    DigInCounter[i] = spec.DigInCounter[i];
                            }
                        }
                    }
                    else
                    {
                        DigInCounter = null;
                    }

                    _bufferSize = spec.BufferSize;
                    _bufferUsedEntries = spec.BufferUsedEntries;
                    _bufferDroppedResults = spec.BufferDroppedResults;

                    // The previous state is kept so that an untagged result can be discarded
                    // without ending the measurement.
                    var runtimeState = _runtimeState;

                    _runtimeState = SpectralModuleRuntimeState.Finished;
                    _streamCount++;
                    SpectraMeasured++;

                    if (!IsSingleMeasurement && IsPlateRecognitionEnabled())
                    {
                        // should not happen because otherwise absorptions would be disturbed if present, commy id 20250
                        // but maybe system is not correctly initialized
                        switch (spec.SpectrumTypeTag4Automatic)
                        {
                            // Tag 0: the result is discarded, the counter is taken back and the
                            // previous state restored, so polling continues as if nothing had
                            // arrived.
                            case 0:
                                _streamCount--;
                                _result = null;
                                _runtimeState = runtimeState;
                                Logger.Warning("PelbeVel: untagged result");
                                break;
                            // Tags 1 to 6 set the behaviour of this result: 1 white, 2 sample, 3
                            // dark, 4 reference adjust, 5 sample with a gap flag, 6 sample with a
                            // general unsafe flag, each with plate and point numbers. Other tags
                            // change nothing.
                            case 1:
                                OperationBehavior = SpectralOperationBehavior.WhiteMeasurement;
                                PlateNumber = spec.PlateNumber;
                                PointNumber = spec.MeasurementNumberOnPlate;
                                break;
                            case 2:
                                OperationBehavior = SpectralOperationBehavior.SampleMeasurementBehaviour;
                                PlateNumber = spec.PlateNumber;
                                PointNumber = spec.MeasurementNumberOnPlate;
                                break;
                            case 3:
                                OperationBehavior = SpectralOperationBehavior.DarkMeasurementBehaviour;
                                PlateNumber = spec.PlateNumber;
                                PointNumber = spec.MeasurementNumberOnPlate;
                                break;
                            case 4:
                                OperationBehavior = SpectralOperationBehavior.RefAdjustMeasurement;
                                PlateNumber = spec.PlateNumber;
                                PointNumber = spec.MeasurementNumberOnPlate;
                                break;
                            case 5:
                                OperationBehavior = SpectralOperationBehavior.SampleMeasurementBehaviour;
                                PlateNumber = spec.PlateNumber;
                                PointNumber = spec.MeasurementNumberOnPlate;
                                StatusFlags = SpectralStatusFlags.GapDetected;
                                break;
                            case 6:
                                OperationBehavior = SpectralOperationBehavior.SampleMeasurementBehaviour;
                                PlateNumber = spec.PlateNumber;
                                PointNumber = spec.MeasurementNumberOnPlate;
                                StatusFlags = SpectralStatusFlags.Unsafe_General;
                                break;
                        }
                    }
                    else
                        spec.SpectrumTypeTag4Automatic = 0;

                    WriteRawSpectrum();
                }

                // The timeout applies only to single measurements; a stream keeps polling without
                // error while no result arrives.
                if (_runtimeState != SpectralModuleRuntimeState.Finished && startAskResultUtcTimeInTicks > _timeoutUtcTimeInTicks)
                {
                    if (IsSingleMeasurement)
                    {
                        _runtimeState = SpectralModuleRuntimeState.Undefined;
                        throw new DataServiceException(UniqueID, "Measurement timeout for interface " + ModuleFrame?.Interface?.ConnectionString, Name);
                    }
                }
            }
            else
            {
                // A failed result request ends the measurement in Undefined and throws with the
                // interface connection string.
                _runtimeState = SpectralModuleRuntimeState.Undefined;
                throw new DataServiceException(UniqueID, "Communication error for interface " + ModuleFrame?.Interface?.ConnectionString, Name);
            }
        }

        protected override void ApplyMeasurementParameters()
        {
            //applies the parameters to the device
            TransmitPara();
        }

        /// <summary>
        /// Calibration changes are applied by writing them to the device through the full lock,
        /// write and update sequence.
        /// </summary>
        protected override void ApplyCalibrationParameters()
        {
            WriteCalibrationData();
        }

        /// <summary>
        /// Copies calibration parameters into the raw device entries by name; the raw entries must
        /// already exist, which LoadCalibrationData ensures for the entries with defaults. Without
        /// calibration nothing is converted.
        /// </summary>
        protected virtual void ConvertCalibrationParameterToRawCalibrationData()
        {
            if (!IsCalibrationAvailable)
                return;

            foreach (var prop in CalibrationParameter)
            {
                if (!Frame.SupportsByteArraysOnInterface)
                {
                    // Interfaces without byte arrays cannot store byte data, compensation sets or
                    // dates, so those parameters are skipped.
                    if (prop.Type == typeof(byte[]) || prop.Type == typeof(NamedByteData) || prop.Type == typeof(DateTime))
                        continue;
                }

                if (prop.Name.Equals("Calib_ModuleSerial"))
                {
                    _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.ModuleNumber].Value = prop.Value;
                }
                else if (prop.Name.Equals("Calib_ModuleType"))
                {
                    if (_calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.ModuleType].Type == typeof(string))
                    {
                        _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.ModuleType].Value = prop.Value.ToString();
                    }
                    else
                    {
                        _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.ModuleType].Value = prop.Value;
                    }
                }
                else if (prop.Name.Equals("Calib_PixelNumb"))
                {
                    // A pixel number of 0 is written as 1.
                    ushort pixelNumber = (ushort)prop.Value;
                    if (pixelNumber < 1) pixelNumber = 1;
                    _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.PixelNumberX].Value = pixelNumber;
                }
                else if (prop.Name.Equals("Calib_C_Coefficients"))
                {
                    // Needs at least five coefficients; a value that is not a SpectralArgument
                    // leaves the raw coefficients unchanged.
                    var coeff = prop.Value as SpectralArgument;
                    if (coeff != null)
                    {
                        _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef0].Value = coeff[0];
                        _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef1].Value = coeff[1];
                        _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef2].Value = coeff[2];
                        _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef3].Value = coeff[3];
                        _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef4].Value = coeff[4];
                    }
                }
                else if (prop.Name.Equals("Calib_ModuleCompensationsGeneral"))
                {
                    _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.ModuleCompensationsGeneral].Value = prop.Value;
                }
                else if (prop.Name.Equals("Calib_ModuleCompensationsMatrix"))
                {
                    _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.ModuleCompensationsMatrix].Value = prop.Value;
                }
                else if (prop.Name.Equals("Calib_ModuleSpectralSensitivity"))
                {
                    _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.ModuleCompensationSpectralSensitivity].Value = prop.Value;
                }
                else if (prop.Name.Equals("Calib_ManufactureDate"))
                {
                    var date = (DateTime)prop.Value;
                    _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.ManufactureDate].Value = BitConverter.GetBytes(date.ToBinary());
                }
                else if (prop.Name.Equals("Calib_CalibrationDate"))
                {
                    var date = (DateTime)prop.Value;
                    _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.CalibrationDate].Value = BitConverter.GetBytes(date.ToBinary());
                }
                else if (prop.Name.Equals("Calib_IntegrationTimeMinMs"))
                {
                    _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.IntegrationTimeMinMs].Value = prop.Value;
                }
                else if (prop.Name.Equals("Calib_IntegrationTimeMaxMs"))
                {
                    _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.IntegrationTimeMaxMs].Value = prop.Value;
                }
                else if (prop.Name.Equals("Calib_SpectrumOffset"))
                {
                    _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.SpectrumOffset].Value = prop.Value;
                }
                else if (prop.Name.Equals("Calib_SpectrumFactor"))
                {
                    _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.SpectrumFactor].Value = prop.Value;
                }
            }
        }

        /// <summary>
        /// Each calibration entry is removed and added again, so type, default value and read-only
        /// flag are restored even if an earlier session changed them.
        /// </summary>
        protected virtual void SetDefaultCalibrationParameter()
        {
            CalibrationParameter.Remove("Calib_ModuleSerial");
            CalibrationParameter.Add(new Property("Calib_ModuleSerial", typeof(string), "0"));

            CalibrationParameter.Remove("Calib_ModuleType");
            CalibrationParameter.Add(new Property("Calib_ModuleType", typeof(uint), (uint)0));

            CalibrationParameter.Remove("Calib_C_Coefficients");
            CalibrationParameter.Add(new Property("Calib_C_Coefficients", typeof(SpectralArgument), new SpectralArgument(new double[5])));

            CalibrationParameter.Remove("Calib_IntegrationTimeMinMs");
            CalibrationParameter.Add(new Property("Calib_IntegrationTimeMinMs", typeof(double), (double)0));

            CalibrationParameter.Remove("Calib_IntegrationTimeMaxMs");
            CalibrationParameter.Add(new Property("Calib_IntegrationTimeMaxMs", typeof(double), (double)0));

            CalibrationParameter.Remove("Calib_AverageMin");
            CalibrationParameter.Add(new Property("Calib_AverageMin", typeof(uint), (uint)1));

            CalibrationParameter.Remove("Calib_AverageMax");
            CalibrationParameter.Add(new Property("Calib_AverageMax", typeof(uint), (uint)1000));

            CalibrationParameter.Remove("Calib_PixelNumb");
            CalibrationParameter.Add(new Property("Calib_PixelNumb", typeof(ushort), 0));

            CalibrationParameter.Remove("Calib_ADCMax");
            CalibrationParameter.Add(new Property("Calib_ADCMax", typeof(uint), 65535U));

            CalibrationParameter.Remove("Calib_SerialNo");
            CalibrationParameter.Add(new Property("Calib_SerialNo", typeof(string), "0") { IsReadOnly = true });

            CalibrationParameter.Remove("Calib_SpectrumOffset");
            CalibrationParameter.Add(new Property("Calib_SpectrumOffset", typeof(int), "0"));

            CalibrationParameter.Remove("Calib_SpectrumFactor");
            CalibrationParameter.Add(new Property("Calib_SpectrumFactor", typeof(double), "1"));

            CalibrationParameter.Remove("Calib_ManufactureDate");
            CalibrationParameter.Add(new Property("Calib_ManufactureDate", typeof(DateTime), default(DateTime)));

            CalibrationParameter.Remove("Calib_CalibrationDate");
            CalibrationParameter.Add(new Property("Calib_CalibrationDate", typeof(DateTime), default(DateTime)));

            CalibrationParameter.Remove("Calib_ModuleCompensationsGeneral");
            CalibrationParameter.Add(new Property("Calib_ModuleCompensationsGeneral", typeof(NamedByteData), new NamedByteData()));

            CalibrationParameter.Remove("Calib_ModuleCompensationsMatrix");
            CalibrationParameter.Add(new Property("Calib_ModuleCompensationsMatrix", typeof(NamedByteData), new NamedByteData()));

            CalibrationParameter.Remove("Calib_ElectronicBoardNumber");
            CalibrationParameter.Add(new Property("Calib_ElectronicBoardNumber", typeof(string), "0"));

            CalibrationParameter.Remove("Calib_ModuleSpectralSensitivity");
            CalibrationParameter.Add(new Property("Calib_ModuleSpectralSensitivity", typeof(NamedByteData), new NamedByteData()));
        }

        /// <summary>
        /// Maps raw device entries to Calib_* parameters; entries without a special case are copied
        /// by name or added as clones. The coefficient entries are skipped in the loop and
        /// collected afterwards into one SpectralArgument.
        /// </summary>
        protected virtual void ConvertRawCalibrationDataToCalibrationParameter()
        {
            if (!IsCalibrationAvailable)
                return;

            double[] coeffs;

            foreach (var prop in _calibrationRawData)
            {
                if (prop.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.ModuleNumber))
                {
                    CalibrationParameter["Calib_ModuleSerial"].Value = prop.Value.ToString();
                    continue;
                }

                if (prop.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.ModuleType))
                {
                    // A string module type is parsed: "12" gives 12, and text that does not parse
                    // gives 0.
                    if (prop.Value is string strVal)
                    {
                        var succ = uint.TryParse(strVal, out var val);
                        if (!succ) val = 0;
                        CalibrationParameter["Calib_ModuleType"].Value = val;
                    }
                    else
                    {
                        CalibrationParameter["Calib_ModuleType"].Value = prop.Value;
                    }
                    continue;
                }

                if (prop.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.ADCMax))
                {
                    CalibrationParameter["Calib_ADCMax"].Value = prop.Value;
                    continue;
                }

                if (prop.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.IntegrationTimeMinMs))
                {
                    CalibrationParameter["Calib_IntegrationTimeMinMs"].Value = prop.Value;
                    continue;
                }

                if (prop.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.IntegrationTimeMaxMs))
                {
                    CalibrationParameter["Calib_IntegrationTimeMaxMs"].Value = prop.Value;
                    continue;
                }

                if (prop.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.AverageMin))
                {
                    CalibrationParameter["Calib_AverageMin"].Value = prop.Value;
                    continue;
                }

                if (prop.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.AverageMax))
                {
                    CalibrationParameter["Calib_AverageMax"].Value = prop.Value;
                    continue;
                }

                if (prop.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.PixelNumberX))
                {
                    CalibrationParameter["Calib_PixelNumb"].Value = prop.Value;
                    continue;
                }

                if (prop.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.ModuleCompensationsGeneral))
                {
                    // A null compensation entry becomes an empty NamedByteData.
                    CalibrationParameter["Calib_ModuleCompensationsGeneral"].Value = prop.Value ?? new NamedByteData();
                    continue;
                }

                if (prop.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.ModuleCompensationsMatrix))
                {
                    CalibrationParameter["Calib_ModuleCompensationsMatrix"].Value = prop.Value ?? new NamedByteData();
                    continue;
                }

                if (prop.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.ModuleCompensationSpectralSensitivity))
                {
                    CalibrationParameter["Calib_ModuleSpectralSensitivity"].Value = prop.Value ?? new NamedByteData();
                    continue;
                }

                if (prop.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.ManufactureDate))
                {
                    // The 8 stored bytes are decoded as a binary DateTime; an invalid value that
                    // raises ArgumentException gives the current time, and a non-byte value leaves
                    // the parameter unchanged.
                    byte[] dateChar = prop.Value as byte[];
                    if (dateChar != null)
                    {
                        try
                        {
                            CalibrationParameter["Calib_ManufactureDate"].Value = DateTime.FromBinary(BitConverter.ToInt64(dateChar, 0));
                        }
                        catch (ArgumentException)
                        {
                            CalibrationParameter["Calib_ManufactureDate"].Value = CalrefenDateTime.Now;
                        }
                    }
                    continue;
                }

                if (prop.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.CalibrationDate))
                {
                    byte[] dateChar = prop.Value as byte[];
                    if (dateChar != null)
                    {
                        try
                        {
                            CalibrationParameter["Calib_CalibrationDate"].Value = DateTime.FromBinary(BitConverter.ToInt64(dateChar, 0));
                        }
                        catch (ArgumentException)
                        {
                            CalibrationParameter["Calib_CalibrationDate"].Value = CalrefenDateTime.Now;
                        }
                    }
                    continue;
                }

                if (prop.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.SpectrumOffset))
                {
                    CalibrationParameter["Calib_SpectrumOffset"].Value = prop.Value;
                    continue;
                }

                if (prop.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.SpectrumFactor))
                {
                    CalibrationParameter["Calib_SpectrumFactor"].Value = prop.Value;
                    continue;
                }

                if (prop.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.Coef0)
                || prop.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.Coef1)
                || prop.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.Coef2)
                || prop.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.Coef3)
                || prop.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.Coef4))
                    continue;

                // Entries without a special case are mirrored by name, so extra device properties
                // appear as calibration parameters.
                if (CalibrationParameter.Contains(prop.Name))
                    CalibrationParameter[prop.Name].Value = prop.Value;
                else
                    CalibrationParameter.Add(prop.Clone());
            }

            // Missing coefficients default to 0.0.
            GetCalibCoeffsFromEep(out coeffs);
            CalibrationParameter["Calib_C_Coefficients"].Value = new SpectralArgument(coeffs);
        }

        /// <summary>
        /// Adds board serial, slot, type, gain and offset to the module section, and firmware and
        /// hardware details to the Device section. Gain uses the invariant culture, so the decimal
        /// separator is always a dot.
        /// </summary>
        public override void WriteHardwareInfoToIni(IIniFileWrapper ini, string section)
        {
            base.WriteHardwareInfoToIni(ini, section);

            ini.WriteIniValue(section, "Board-serial", CalibrationParameter["Calib_ElectronicBoardNumber"].Value.ToString());
            ini.WriteIniValue(section, "Slot", Index.ToString());
            ini.WriteIniValue(section, "Type", CalibrationParameter["Calib_ModuleType"].Value.ToString());
            double spectrumFactor = (double)CalibrationParameter["Calib_SpectrumFactor"].Value;
            ini.WriteIniValue(section, "Gain", spectrumFactor.ToString(CultureInfo.InvariantCulture));
            ini.WriteIniValue(section, "Offset", CalibrationParameter["Calib_SpectrumOffset"].Value.ToString());

            _getFpgaVersionCmd.MaxRetryCount = 3;
            // Written only if the FPGA request succeeds; major 1 and minor 2 are written as
            // "0001.0002".
            if (Frame.ExecuteCmd(_getFpgaVersionCmd))
                ini.WriteIniValue("Device", "Logic-version", string.Format("{0:X4}.{1:X4}", _getFpgaVersionCmd.MajorVersion, _getFpgaVersionCmd.MinorVersion));

            ini.WriteIniValue("Device", "HardwareVersion", ReadHwName());
            ini.WriteIniValue("Device", "SAP number", ReadSapNo());
            ini.WriteIniValue("Device", "Firmware bundle version", ReadFirmwareBundleVersion().ToString());
            ini.WriteIniValue("Device", "Firmware bundle info", ReadFirmwareBundleInfo());
            ini.WriteIniValue("Device", "Device revision", ReadDeviceRevision().ToString());

            var productRevision = _descriptorAndDevicePropertyHandling.ReadProductRevision();
            if (!string.IsNullOrWhiteSpace(productRevision))
                ini.WriteIniValue("Device", "ProductRevision", productRevision);
        }

        /// <summary>
        /// Passes ComposableBase.ServiceMode as the visibility of SimulateModule before the base
        /// refresh.
        /// </summary>
        public override bool RefreshConfigurationProperties()
        {
            ComposableBase.ShowConfigurationProperty(((IComposable)this).ComposableProperties, "SimulateModule", ComposableBase.ServiceMode);
            base.RefreshConfigurationProperties();
            return true;
        }

        /// <summary>
        /// Two enabled Cen modules on the same frame with the same Index are rejected with
        /// DuplicateObjectException; unlike IsDependentFrom, IndexOffset is not compared.
        /// </summary>
        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            var otherModule = composable as CenSpectrometerModule;
            if (otherModule == null)
                return;
            if (Frame != otherModule.Frame)
                return;
            if (Index == otherModule.Index && IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
                throw new DuplicateObjectException(UniqueID, composable.UniqueID, "spectrometer module", Name, composable.Name);
        }

        /// <summary>
        /// Service action that validates the pending compensation data, stores it in calibration
        /// and applies it. A module that was not initialized is initialized for the action and
        /// de-initialized again in finally. It throws when none of the three sets has data.
        /// </summary>
        [ComposableAction("UpdateModuleCompensations", "://L/SUpdateModuleCompensations", "://L/S", IsServiceModeOnly = true)]
        public ComposableActionResult UpdateCompensationOnHardware(ServiceModeActionParameter parameter)
        {
            if (!NamedByteData.HasData(CompensationInfoData) && !NamedByteData.HasData(CompensationMatrixData) && !NamedByteData.HasData(SpectralSensitivityInfoData))
                throw new ComposableException(string.Format("No usable information available on module {0}", Name));

            var wasInitialized = IsInitialized;
            try
            {
                if (!wasInitialized)
                    Init();

                var compensationData = CompensationInfoData;
                if (NamedByteData.HasData(compensationData))
                {
                    // A failing check throws out of the action, so invalid data is never stored.
                    CompensationInfo.CheckGeneralCompensation(compensationData, false, true);
                    CalibrationParameter["Calib_ModuleCompensationsGeneral"].Value = compensationData;
                }

                compensationData = CompensationMatrixData;
                if (NamedByteData.HasData(compensationData))
                {
                    CompensationInfo.CheckMatrixCompensation(compensationData, false);
                    CalibrationParameter["Calib_ModuleCompensationsMatrix"].Value = compensationData;
                }

                compensationData = SpectralSensitivityInfoData;
                if (NamedByteData.HasData(compensationData))
                {
                    CompensationInfo.CheckSpectralSensitivityCompensation(compensationData, false);
                    CalibrationParameter["Calib_ModuleSpectralSensitivity"].Value = compensationData;
                }

                SetParameter(CalibrationParameter);

                // After applying, the pending sets become the on-device sets and the pending ones
                // are emptied.
                CompensationInfoDataOnDevice = CompensationInfoData;
                CompensationInfoData = new NamedByteData();
                CompensationMatrixOnDevice = CompensationMatrixData;
                CompensationMatrixData = new NamedByteData();
                SpectralSensitivityInfoOnDevice = SpectralSensitivityInfoData;
                SpectralSensitivityInfoData = new NamedByteData();

                return new ComposableActionResult(true, "UpdateModuleCompensations_Success".Localize(), null, true, null);
            }
            finally
            {
                if (!wasInitialized)
                    DeInit();
            }
        }

        /// <summary>
        /// Service action that replaces all three compensation sets with empty data and applies the
        /// change, initializing and de-initializing the module if needed.
        /// </summary>
        [ComposableAction("DeleteModuleCompensations", "://L/SDeleteModuleCompensations", "://L/S", IsServiceModeOnly = true)]
        public ComposableActionResult DeleteCompensationOnHardware(ServiceModeActionParameter parameter)
        {
            var wasInitialized = IsInitialized;
            try
            {
                if (!wasInitialized)
                    Init();

                CompensationInfoDataOnDevice = new NamedByteData();
                CalibrationParameter["Calib_ModuleCompensationsGeneral"].Value = CompensationInfoDataOnDevice;
                CompensationMatrixOnDevice = new NamedByteData();
                CalibrationParameter["Calib_ModuleCompensationsMatrix"].Value = CompensationMatrixOnDevice;
                SpectralSensitivityInfoOnDevice = new NamedByteData();
                CalibrationParameter["Calib_ModuleSpectralSensitivity"].Value = SpectralSensitivityInfoOnDevice;

                SetParameter(CalibrationParameter);

                return new ComposableActionResult(true, "DeleteModuleCompensations_Success".Localize(), null, true, null);
            }
            finally
            {
                if (!wasInitialized)
                    DeInit();
            }
        }

        protected override bool SupportsWaveTraceInHardware => true;

        /// <summary>
        /// True only when raw calibration is loaded and has at least one entry; most calibration
        /// conversions do nothing otherwise.
        /// </summary>
        protected bool IsCalibrationAvailable => _calibrationRawData != null && _calibrationRawData.Count > 0;

        /// <summary>
        /// These feature getters expose flags read from the feature mask in
        /// DetermineSupportedFeatures.
        /// </summary>
        public override bool SupportsMasterModuleCommands => _supportsMasterModuleCommands;

        public override bool SupportsOptoAverageModeCommands => _supportsOptoAverageModeCommands;

        public override bool SupportsOptoReflectionModeCommands => _supportsOptoReflectionModeCommands;

        public override bool SupportsMeasDelayCommands => _supportsMeasDelay;

        /// <summary>
        /// Function of each of the eight digital inputs, read in StartMeasurement; null until then
        /// and after PreSubcomponentsInit.
        /// </summary>
        private BitFunction[] _digInCfg;

        /// <summary>
        /// UTC tick deadline for single measurements, computed in StartMeasurement.
        /// </summary>
        private long _timeoutUtcTimeInTicks;

        /// <summary>
        /// Offset from SynchronizeTime, applied to hardware timestamps of results.
        /// </summary>
        private int _synchronizeTimeOffset;

        /// <summary>
        /// Earliest UTC tick at which CheckMeasuringAndCreateResult asks the device for a result.
        /// </summary>
        private long _startAskResultUtcTimeInTicks;

        /// <summary>
        /// Pixel count from calibration; it sizes the wavelength axis and must equal each spectrum
        /// length.
        /// </summary>
        private int _pixelNumber;

        /// <summary>
        /// Raw device calibration entries, loaded in LoadCalibrationData and cleared on
        /// de-initialization.
        /// </summary>
        protected PropertyCollection _calibrationRawData;
    }
}
