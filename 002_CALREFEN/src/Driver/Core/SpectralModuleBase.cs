/*
 * Provides the shared base for spectrometer module drivers. It holds module settings and hardware
 * reference values, sets up compensation data during initialization, and offers helpers for
 * wavelength calibration, day-count conversion and raw-data export. Derived modules implement
 * PrepareMeasurement, StartMeasurement, CheckMeasuringAndCreateResult and StopMeasurement, and
 * write into the protected _result and _runtimeState, which callers read back through GetResult
 * and GetRuntimeState. PostSubcomponentsInit reads serials, wavelengths and ADC limits from
 * MeasurementParameter and CalibrationParameter, builds or takes over a ModuleCompensationInfo,
 * and loads general, matrix and spectral-sensitivity compensation from a user file or from device
 * data. Check-wavelength values are kept both in that ModuleCompensationInfo and in private
 * fields, so they survive while it is replaced.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MathNet.Numerics.LinearAlgebra.Double;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.IO;
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Composables.StatusValues;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.IO.Extensions;
using CALREFEN.IO.Aspect;
using CALREFEN.Math.Compensation;
using CALREFEN.Properties;
// ReSharper disable CompareOfFloatsByEqualityOperator

// ReSharper disable PossibleLossOfFraction

namespace CALREFEN.Driver.Core
{
    using Math = System.Math;

    public abstract class SpectralModuleBase : ParameterizableBase, ISpectralModule
    {
        /// <summary>
        /// Selects how WriteRawSpectrum stores each result: not at all, one .dat file per spectrum,
        /// appended to one .sdat file per module, or appended to one .sdat file per module and
        /// operation behavior.
        /// </summary>
        public enum RawDataOutputMode
        {
            [LocalizedDescription("RawDataOutputMode_Off")] Off,
            [LocalizedDescription("RawDataOutputMode_SeparateFiles")] SeparateFiles,
            [LocalizedDescription("RawDataOutputMode_SerialFile")] SerialFile,
            [LocalizedDescription("RawDataOutputMode_SerialFileByBehavior")] SerialFileByBehavior
        };

        #region Properties

        #region Measurement

        /// <summary>
        /// User-chosen general compensation file. When it holds no data, PostSubcomponentsInit uses
        /// CompensationInfoDataOnDevice instead, and failures with that device data are only
        /// logged.
        /// </summary>
        [Property("CompensationInfoFile", "Compensation info file", "Compensation", "CompensationInfoFile_Description",
            EditorType = EditorType.FileOpen, FileExtensions = new[] {"Spectral Files", "dat"})]
        public NamedByteData CompensationInfoData { get; set; }

        /// <summary>
        /// Filled by SetHardwareArraysFromParameter from the calibration entry
        /// "Calib_ModuleCompensationsGeneral" and cleared on de-initialization.
        /// RefreshConfigurationProperties shows it only while it has data.
        /// </summary>
        [Property("CompensationInfoOnDevice", "Compensation on device", "Compensation",
            "CompensationInfoFile_Description", IsPersisted = true, IsReadonly = true,
            EditorType = EditorType.FileOpen, FileExtensions = new[] {"Spectral Files", "dat"})]
        public NamedByteData CompensationInfoDataOnDevice { get; set; }

        /// <summary>
        /// User-chosen directed straylight matrix. It follows the same precedence over
        /// CompensationMatrixOnDevice as the general compensation file.
        /// </summary>
        [Property("CompensationMatrixFile", "Directed straylight", "Compensation",
            "DirectedStraylightInfoFile_Description",
            EditorType = EditorType.FileOpen, FileExtensions = new[] {"Spectral Files", "dat"})]
        public NamedByteData CompensationMatrixData { get; set; }

        [Property("DirectedStraylightInfoOnDevice", "Directed straylight on device", "Compensation",
            "DirectedStraylightInfoFile_Description", IsPersisted = true, IsReadonly = true,
            EditorType = EditorType.FileOpen, FileExtensions = new[] {"Spectral Files", "dat"})]
        public NamedByteData CompensationMatrixOnDevice { get; set; }

        /// <summary>
        /// User-chosen spectral sensitivity file. It follows the same precedence over
        /// SpectralSensitivityInfoOnDevice as the general compensation file.
        /// </summary>
        [Property("SpectralSensitivityInfoFile", "Spectral sensitivity info file", "Compensation",
            "SpectralSensitivityInfoFile_Description",
            EditorType = EditorType.FileOpen, FileExtensions = new[] {"Spectral Files", "dat"})]
        public NamedByteData SpectralSensitivityInfoData { get; set; }

        [Property("SpectralSensitivityInfoOnDevice", "Spectral sensitivity on device", "Compensation",
            "SpectralSensitivityInfoFile_Description", IsPersisted = true, IsReadonly = true,
            EditorType = EditorType.FileOpen, FileExtensions = new[] {"Spectral Files", "dat"})]
        public NamedByteData SpectralSensitivityInfoOnDevice { get; set; }

        [Property("SpectralRange", "Spectral range", "Hardware Reference", "Type of spectral range",
            SpectralRange.UNKNOWN, EditorType = EditorType.ComboBox)]
        public SpectralRange SpectralRange { get; set; }

        [Property("RawDataOutput", "Raw Data Ouptut Mode", "RawDataOutputCategory", "RawDataOutputMode_Description",
            IsVisible = false, SortOrder = 10U)]
        public RawDataOutputMode RawDataOutput { get; set; }

        [Property("RawDataOutputFolder", "Raw Data Ouptut Folder", "RawDataOutputCategory",
            "RawDataOutputFolder_Description", EditorType = EditorType.FolderBrowse,
            IsVisible = false, SortOrder = 11U)]
        public string RawDataOutputFolder { get; set; }

        #endregion

        [Property("ReversedOrder", "Reversed wavelength order", "Hardware Reference",
            "Descending values if checked",
            false, IsVisible = false, IsReadonly = true)]
        public bool ReversedOrder { get; set; }

        [Property("ResultRows", "Number of result rows", "Hardware Reference", "Number of values per pixel", 1,
            IsVisible = false, IsReadonly = true)]
        public virtual int ResultRows { get; set; }

        [Property("ModuleSerial", "Serial number", "Hardware Reference", "Serial number of module",
            IsVisible = false, IsReadonly = true)]
        public virtual string ModuleSerial { get; set; }

        /// <summary>
        /// Copied from MeasurementParameter["WavelengthArray"] only after any forced wavelength
        /// file has replaced that value.
        /// </summary>
        [Property("WavelengthArray", "Wavelength values", "Hardware Reference", "Wavelength values",
            new double[] { }, IsVisible = false, IsReadonly = true)]
        public double[] WavelengthArray { get; set; }

        /// <summary>
        /// Optional wavelength file. Once CheckForcedWavelength has validated it, its values
        /// replace the device wavelengths during PostSubcomponentsInit.
        /// </summary>
        [Property("ForcedWavelengthData", "Forced wavelengths", "Hardware Reference", "ForcedWavelength_Description", EditorType = EditorType.FileOpen, FileExtensions = new [] { "Wavelength Files", "dat" }, IsVisible = false)]
        public NamedByteData ForcedWavelengthData { get; set; }

        /// <summary>
        /// Set from AdcMax in PostSubcomponentsInit, so after initialization it mirrors the
        /// "ADCMax" measurement parameter.
        /// </summary>
        [Property("ADCMax", "ADCMax", "Hardware Reference", "ADCMax_Description", (uint)65535, SortOrder = 10100, IsVisible = false)]
        public virtual uint EepAdcMax { get; set; }

        [Property("ADCMin", "ADCMin", "Hardware Reference", "ADCMin_Description", 0, SortOrder = 10110, IsVisible = false)]
        public virtual int EepAdcMin { get; set; }

        /// <summary>
        /// True only when the hardware supports wave trace, the range is NIR, and the last
        /// SpectrometerDeviceBase parent found does not report false. With no such parent the
        /// null-conditional gives null, which is not false, so the condition still holds.
        /// </summary>
        public bool SupportsWaveTrace => SupportsWaveTraceInHardware && SpectralRange == SpectralRange.NIR &&
                                         FindParentComponentsOfTypeRecursive<SpectrometerDeviceBase>().LastOrDefault()?.SupportsWaveTrace != false;

        [Property("DetectCheckWavelengthForShiftCompensation", "DetectCheckWavelengthForShiftCompensation", "Wavelength compensation",
            "DetectCheckWavelengthForShiftCompensation_Description", MayAffectOtherProperties = true, IsVisible = false,
            SortOrder = 20000U)]
        public bool? DetectWaveTrace
        {
            // Reports false whenever wave trace is unsupported, whatever is stored. Otherwise it
            // returns the stored value, which stays null until set; PostSubcomponentsInit resets
            // it to null when the module serial changes.
            get { return !SupportsWaveTrace ? false : _detectWaveTrace; }
            set { _detectWaveTrace = value; }
        }

        [Property("CheckWavelengthToleranceOrig", "Check wavelength tolerance", "Wavelength compensation",
            "Allowed tolerance of original check wavelength on hardware", IsVisible = false, SortOrder = 20010)]
        public double? CheckWavelengthToleranceOrig
        {
            get
            {
                // While unset, the first read takes the tolerance from the parent device and keeps
                // it. Without such a parent the value stays null and the parent is asked again on
                // the next read.
                if (_checkWavelengthToleranceOrig == null)
                {
                     var parent = FindParentComponentsOfTypeRecursive<SpectrometerDeviceBase>().LastOrDefault();
                     if (parent != null)
                         _checkWavelengthToleranceOrig = parent.CheckWavelengthToleranceOrig;
                 }
                return _checkWavelengthToleranceOrig;
            }
            set { _checkWavelengthToleranceOrig = value; }
        }

        [Property("MaxAllowedWavelengthShift", "MaxAllowedWavelengthShift", "Wavelength compensation",
            "MaxAllowedWavelengthShift_Description", 8, IsVisible = false, SortOrder = 20020)]
        public double MaxAllowedWavelengthShift { get; set; }

        [Property("MaxAllowedWavelengthExtrapolation", "MaxAllowedWavelengthExtrapolation", "Wavelength compensation",
            "MaxAllowedWavelengthExtrapolation_Description", 0, IsVisible = false, SortOrder = 20025)]
        public double MaxAllowedWavelengthExtrapolation { get; set; }

        [Property("CheckWavelengthOrig", "OriginalCheckWavelength", "Wavelength compensation",
            "OriginalCheckWavelength_Description", IsVisible = false, IsReadonly = true, SortOrder = 20030)]
        public double? CheckWavelengthOrig
        {
            // CompensationInfo takes precedence. The private field is the fallback while
            // CompensationInfo is null, for example right after PostSubcomponentsInit clears it.
            get { return CompensationInfo?.CheckWavelengthOrig ?? _checkWavelengthOrig; }
            set
            {
                // Writes both places so the value carries over when PostSubcomponentsInit builds a
                // new CompensationInfo from these getters.
                if (CompensationInfo != null) CompensationInfo.CheckWavelengthOrig = value;
                _checkWavelengthOrig = value;
            }
        }

        [Property("CheckWavelengthCurrent", "CurrentCheckWavelength", "Wavelength compensation",
            "CurrentCheckWavelength_Description", IsVisible = false, IsReadonly = true, SortOrder = 20040)]
        public double? CheckWavelengthCurrent
        {
            // Same precedence as CheckWavelengthOrig: CompensationInfo first, then the private
            // field.
            get { return CompensationInfo?.CheckWavelengthCurrent ?? _checkWavelengthCurrent; }
            set
            {
                if (CompensationInfo != null) CompensationInfo.CheckWavelengthCurrent = value;
                _checkWavelengthCurrent = value;
            }
        }

        /// <summary>
        /// Same dual storage as the check wavelengths; PostSubcomponentsInit sets it to null before
        /// discarding the old CompensationInfo.
        /// </summary>
        public SpectralStatusFlags? CheckWavelengthStatus
        {
            get { return CompensationInfo?.CheckWavelengthStatus ?? _checkWavelengthStatus; }
            set
            {
                if (CompensationInfo != null) CompensationInfo.CheckWavelengthStatus = value;
                _checkWavelengthStatus = value;
            }
        }


        [StatusValueProperty("No. of spectra", StatusValueClass.Condition, StatusValueScope.Device)]
        public int SpectraMeasured
        {
            get { return _spectraMeasured; }
            // Every assignment also raises a status-value change, so resetting to 0 in
            // PostSubcomponentsInit is published as well.
            protected set
            {
                _spectraMeasured = value;
                OnStatusValuePropertyChanged(value, "SpectraMeasured");
            }
        }
        public ModuleCompensationInfo CompensationInfo { get; private set; }

        public IntegrationTime IntegrationTimeMsWithRange { get; set; }
            
        public Average AverageWithRange { get; set; }
        #endregion Properties

        #region Common Run Time Properties

        /// <summary>
        /// Reads and writes the "TriggerMode" entry that the constructor puts into
        /// MeasurementParameter; the cast expects that entry to hold a TriggerMode.
        /// </summary>
        public virtual TriggerMode TriggerMode { 
            get { return (TriggerMode)MeasurementParameter["TriggerMode"].Value; }
            set { MeasurementParameter["TriggerMode"].Value = value; }
        }

        public TriggerModeCollection AvailableTriggerModes
        {
            get { return _availableTriggerModes; }
        }


        public SpectralOperationBehavior OperationBehavior { get; set; }

        [DataMember]
        public SpectralStatusFlags StatusFlags { get; set; }

        public ReadMode ReadMode { get; set; }

        public uint StreamCycleCount { get; set; }

        public uint StreamCycleIntervalMs { get; set; }

        public uint MeasurementDelayMs { get; set; }

        public bool StreamIsAcceleratedByHw { get; set; }

        #endregion

        #region Capability Flags

        /// <summary>
        /// Capability flags default to false; a derived module overrides those its hardware
        /// supports.
        /// </summary>
        public virtual bool SupportsGarmerioCommands => false;

        public virtual bool SupportsMasterModuleCommands => false;

        public virtual bool SupportsOptoAverageModeCommands => false;

        public virtual bool SupportsOptoReflectionModeCommands => false;

        public virtual bool SupportsMeasDelayCommands => false;

        /// <summary>
        /// Hardware half of SupportsWaveTrace; the NIR range and parent-device checks are added
        /// there.
        /// </summary>
        protected virtual bool SupportsWaveTraceInHardware => false;

        #endregion


        #region Read from Status

        public string DeviceSerial { get; private set; }

        public float? Temperature { get; protected set; }

        public int? DistanceInMm { get; protected set; }

        public uint?[] DigInCounter { get; protected set; }

        [StatusValueProperty("Cycle Id", StatusValueClass.Data, StatusValueScope.Device)]
        public int? CycleId { get; protected set; }

        public ushort? DigInsBeforeMeasurement { get; set; }

        public ushort? DigInsChangeDuringMeasurement { get; set; }

        public ushort? DigInsAfterMeasurement { get; set; }

        public uint[] NumberOfStartTriggerEdges { get; set; }

        public uint[] NumberOfStopTriggerEdges { get; set; }

        #endregion

        #region Derived from parameter array

        /// <summary>
        /// The constructor stores ADCMin as an int (default 0) and ADCMax as a uint (default
        /// 44444U); both are exposed as double. The int cast here needs the stored ADCMin to stay a
        /// boxed int.
        /// </summary>
        public virtual double AdcMin => Convert.ToDouble((int)MeasurementParameter["ADCMin"].Value);

        public virtual double AdcMax => Convert.ToDouble(MeasurementParameter["ADCMax"].Value);

        #endregion

        #region Additional Fehler #2846

        public bool IsBypass
        {
            // An explicit assignment, such as the one PreSubcomponentsInit makes, wins; until then
            // the value is derived from SpectralType.
            get { return _isBypass ?? SpectralType == SpectralMeasurementChannelType.Bypass; }
            set { _isBypass = value; }
        }

        public SpectralMeasurementChannelType SpectralType { get; set; }
        #endregion Additional

        #region Properties

        public bool UseLocalTime { get; set; }

        public virtual bool RequireIdenticalMeasParaForDependentModule => false;

        public virtual bool IsCooledNir
        {
            get
            {
                var result = SpectralRange == SpectralRange.NIR;
                // For an UNKNOWN range the data decide. The larger of the first and last
                // wavelength is compared with WaveTrace.CheckWavelengthNominal, so ascending and
                // descending arrays behave alike. Example: 900..1700 uses 1700. The setter ignores
                // its value.
                if (SpectralRange == SpectralRange.UNKNOWN && IsInitialized && WavelengthArray.Length > 0)
                    result = Math.Max(WavelengthArray.First(), WavelengthArray.Last()) >= WaveTrace.CheckWavelengthNominal;
                return result;
            }
            set { }
        }

        #endregion

        #region Variables

        protected bool _invertedWavelengthOrder;

        protected TriggerModeCollection _availableTriggerModes;

        /// <summary>
        /// Latest spectrum produced by derived measurement code. Reset, drop and initialization
        /// clear it, and GetResult returns it.
        /// </summary>
        protected Spectrum _result;

        /// <summary>
        /// Parent caller id remembered by ResetMeasurement.
        /// </summary>
        protected Guid _callerIdParent;

        /// <summary>
        /// Undefined after construction and de-initialization, Idle after ResetMeasurement,
        /// Measuring after DropHwTriggerResult; derived classes set the other states.
        /// </summary>
        protected SpectralModuleRuntimeState _runtimeState;

        private int _spectraMeasured;

        private bool? _detectWaveTrace;
        private double? _checkWavelengthToleranceOrig;
        private double? _checkWavelengthOrig;
        private double? _checkWavelengthCurrent;
        private SpectralStatusFlags? _checkWavelengthStatus;
        private bool? _isBypass;

        #endregion

        #region Methods

        /// <summary>
        /// Each step of the measurement cycle takes a caller id, so one module can tell apart the
        /// parents it serves.
        /// </summary>
        public abstract void PrepareMeasurement(Guid callerId, PropertyCollection parameter);

        public abstract void StartMeasurement(Guid callerId);

        public abstract void CheckMeasuringAndCreateResult(Guid callerId);

        public abstract void StopMeasurement(Guid callerId);

        /// <summary>
        /// Decides bypass per caller. If callerId names a parent that is an ISpectrumSource, that
        /// source's channel type decides; otherwise the module-wide IsBypass applies.
        /// </summary>
        protected bool CalledByBypass(Guid callerId)
        {
            if (ParentComponents.TryGetValue(callerId,
                out IComposable parentComponent) && parentComponent is ISpectrumSource ss)
                return ss.SpectralType == SpectralMeasurementChannelType.Bypass;

            return IsBypass;
        }

        /// <summary>
        /// Returns the module to Idle with no result and no flags, and keeps the parent caller id
        /// for later use by derived code.
        /// </summary>
        public virtual void ResetMeasurement(Guid callerIdMu, Guid callerIdParent)
        {
            _runtimeState = SpectralModuleRuntimeState.Idle;
            _result = null;
            StatusFlags = SpectralStatusFlags.None;
            _callerIdParent = callerIdParent;
        }

        /// <summary>
        /// Marks the module as bypass only when every enabled connected spectrum source is a bypass
        /// channel. With no connected sources IsBypass is left as it was. If sources exist but none
        /// is enabled, All over the empty list gives true.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            var srcs = new List<ISpectrumSource>();
            GetConnectedParentObjectsOfType<ISpectrumSource, ISpectrumSource>(this, srcs);
            if (srcs.Count == 0) return;
            srcs = srcs.Where(x => x.IsParentDeviceEnabled()).ToList();
            IsBypass = srcs.All(x => x.SpectralType == SpectralMeasurementChannelType.Bypass);
        }

        /// <summary>
        /// Order matters in this method. Forced wavelengths must replace the parameter before
        /// SetHardwareArraysFromParameter copies it, and wavelengths, ADC limits and serial must be
        /// set before ModuleCompensationInfo is built from them.
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            SpectraMeasured = 0;
            ListModulesInActionGroup = null;
            ReversedOrder = Convert.ToBoolean(MeasurementParameter["ReversedOrder"].Value);
            // NUL padding is trimmed, e.g. "AB12\0\0" becomes "AB12". A case-insensitive change
            // between two non-empty serials, such as "ab12" to "AB13", clears the stored wave
            // trace setting.
            var moduleSerialNew = MeasurementParameter["ModuleSerial"].Value?.ToString().Trim('\0');
            if (!string.IsNullOrEmpty(ModuleSerial) && !string.IsNullOrEmpty(moduleSerialNew) &&
                string.Compare(moduleSerialNew, ModuleSerial, StringComparison.InvariantCultureIgnoreCase) != 0)
                _detectWaveTrace = null;
            ModuleSerial = moduleSerialNew;
            // Device serial comes from "Calib_SerialNo" when present, trimmed of NULs; otherwise
            // it is empty.
            DeviceSerial = CalibrationParameter.Contains("Calib_SerialNo")
                ? CalibrationParameter["Calib_SerialNo"].Value.ToString().Trim('\0')
                : "";
            MeasurementParameter["WavelengthArray"].Value = CheckForcedWavelength((double[])MeasurementParameter["WavelengthArray"].Value);
            SetHardwareArraysFromParameter();
            EepAdcMax = (uint)AdcMax;
            EepAdcMin = (int)AdcMin;
            // Cleared while the old CompensationInfo still exists, so both it and the field are
            // reset. With CompensationInfo then null, the getters used on the constructor call
            // below read the private fields.
            CheckWavelengthStatus = null;
            CompensationInfo = null;
            // A simulated module with a serial takes over the CompensationInfo of another
            // initialized module with the same serial in the same measurement unit. Every pixel
            // must agree within 0.01: 500.004 and 500.012 pass, 500.0 and 500.02 throw
            // DuplicateObjectException.
            if (this is ISimulatedModule && !string.IsNullOrEmpty(ModuleSerial))
            {
                var muParent = FindParentComponentsOfTypeRecursive<ISpectralMeasurementUnit>().FirstOrDefault();
                var clone = muParent?.FindChildComponentsOfTypeRecursive<ISpectralModule>()?
                    .FirstOrDefault(x => x != this && x.CompensationInfo != null && x.ModuleSerial == ModuleSerial);
                if (clone != null && clone.IsInitialized)
                {
                    if (clone.WavelengthArray.Length != WavelengthArray.Length)
                        throw new DuplicateObjectException(UniqueID, clone.UniqueID, "Simulated modules have same serial number but different wavelength values", Name, clone.Name);
                    for (int i = 0; i < WavelengthArray.Length; i++)
                        if (Math.Abs(WavelengthArray[i] - clone.WavelengthArray[i]) > 0.01)
                            throw new DuplicateObjectException(UniqueID, clone.UniqueID, "Simulated modules have same serial number but different wavelength values", Name, clone.Name);
                    CompensationInfo = clone.CompensationInfo;
                }
            }
            if (CompensationInfo == null)
                CompensationInfo = new ModuleCompensationInfo(ModuleSerial, WavelengthArray, AdcMax, ReversedOrder, CheckWavelengthOrig, CheckWavelengthCurrent);
            // For a bypass channel this module's check wavelengths are written into
            // CompensationInfo, also into one taken over from a clone.
            if (SpectralType == SpectralMeasurementChannelType.Bypass)
            {
                CompensationInfo.CheckWavelengthOrig = CheckWavelengthOrig;
                CompensationInfo.CheckWavelengthCurrent = CheckWavelengthCurrent;
            }
            // Limits are stored as magnitudes, so a configured -8 becomes 8.
            MaxAllowedWavelengthExtrapolation = Math.Abs(MaxAllowedWavelengthExtrapolation);
            MaxAllowedWavelengthShift = Math.Abs(MaxAllowedWavelengthShift);
            if (CheckWavelengthToleranceOrig.HasValue)
                CheckWavelengthToleranceOrig = Math.Abs(CheckWavelengthToleranceOrig.Value);
            // useData is true when no user file is loaded. Device data is then checked, and its
            // errors are only logged; errors in a user-chosen file abort initialization.
            var useData = !NamedByteData.HasData(CompensationInfoData);
            var compensationData = useData ? CompensationInfoDataOnDevice : CompensationInfoData;
            try
            {
                CompensationInfo.CheckGeneralCompensation(compensationData, useData, true);
            }
            catch (ArgumentOutOfRangeException ae)
            {
                // ArgumentOutOfRangeException derives from ArgumentException and so must be caught
                // first. Both report ParamName when set, otherwise Message, and for a user file
                // rethrow it as ComposableException.
                var message = !string.IsNullOrWhiteSpace(ae.ParamName) ? ae.ParamName : ae.Message;
                if (!useData)
                    throw new ComposableException(UniqueID, message, Name);
                Logger.Warning(message);
            }
            catch (ArgumentException ae)
            {
                var message = !string.IsNullOrWhiteSpace(ae.ParamName) ? ae.ParamName : ae.Message;
                if (!useData)
                    throw new ComposableException(UniqueID, message, Name);
                Logger.Warning(message);
            }
            catch (Exception ex)
            {
                // Any other exception from a user file is rethrown unchanged.
                if (!useData)
                    throw;
                Logger.Warning(ex.Message);
            }
            // Same file-over-device precedence and error handling for the straylight matrix.
            useData = !NamedByteData.HasData(CompensationMatrixData);
            compensationData = useData ? CompensationMatrixOnDevice : CompensationMatrixData;
            try
            {
                CompensationInfo.CheckMatrixCompensation(compensationData, useData);
            }
            catch (Exception ex)
            {
                if (!useData)
                    throw;
                Logger.Warning(ex.Message);
            }
            // Same file-over-device precedence and error handling for spectral sensitivity.
            useData = !NamedByteData.HasData(SpectralSensitivityInfoData);
            compensationData = useData ? SpectralSensitivityInfoOnDevice : SpectralSensitivityInfoData;
            try
            {
                CompensationInfo.CheckSpectralSensitivityCompensation(compensationData, useData);
            }
            catch (Exception ex)
            {
                if (!useData)
                    throw;
                Logger.Warning(ex.Message);
            }
            // Drops any result and flags from before initialization.
            _result = null;
            StatusFlags = SpectralStatusFlags.None;
            return true;
        }

        /// <summary>
        /// Without a forced file the wavelengths are returned unchanged. Otherwise each rule below
        /// throws a ComposableException naming the file, and the file's wavelengths are returned.
        /// </summary>
        private double[] CheckForcedWavelength(double[] wavelengths)
        {
            if (!NamedByteData.HasData(ForcedWavelengthData)) return wavelengths;
            var forcedWavelengthFile = ForcedWavelengthData.Name;
            var fw = ForcedWavelengthData.ReadSpectrumFromAspectFile(out var metaData);
            if (fw == null || metaData == null) throw new ComposableException(UniqueID, string.Format("Error interpreting wavelength file '{0}'.".Localize(), forcedWavelengthFile), Name);
            var compareMeta = metaData?.InfoShort;
            // When the module has a serial, the file's InfoShort must carry one; whether the two
            // match is left to ModuleCompensationInfo.DoesSerialMatch.
            if (!string.IsNullOrWhiteSpace(ModuleSerial) && string.IsNullOrWhiteSpace(compareMeta))
                throw new ComposableException(UniqueID, string.Format("Missing module serial number in wavelength file '{0}' (required: {1}).".Localize(), forcedWavelengthFile, ModuleSerial), Name);
            if (!ModuleCompensationInfo.DoesSerialMatch(compareMeta, ModuleSerial))
                throw new ComposableException(UniqueID, string.Format("Module serial number of wavelength file '{0}' does not match (required: {1}, available: {2}).".Localize(), forcedWavelengthFile, ModuleSerial, compareMeta), Name);
            // The file must have a data rank of one and at least one value, and as many values as
            // the device array.
            if (fw.Data.Rank > 1 || fw.Length != wavelengths.Length || fw.Length < 1)
                throw new ComposableException(UniqueID, string.Format("Number of values in wavelength file '{0}' does not match.".Localize(), forcedWavelengthFile), Name);
            // In this file the wavelength array holds pixel numbers, which must start at 0 and run
            // 0, 1, 2, ... within 0.00001. For example {0, 1, 2.5} is rejected at index 2.
            var arr = (double[])fw.WavelengthArray;
            if (arr[0] != 0D)
                throw new ComposableException(UniqueID, string.Format("Pixel numbers are not beginning with zero in wavelength file '{0}'.".Localize(), forcedWavelengthFile), Name);
            if (arr.Where((t, pix) => Math.Abs(t - pix) > 0.00001).Any())
                throw new ComposableException(UniqueID, string.Format("Pixel numbers are not strictly monotonous growing in wavelength file '{0}'.".Localize(), forcedWavelengthFile), Name);
            // The wavelengths are the first data row and must rise strictly, with steps of at
            // least 0.00001. {400, 401, 402} passes, {400, 400, 401} fails as not unique, and
            // {400, 402, 401} fails on order. Because ascending never changes, descending files
            // are rejected.
            var wl = fw.Data[0];
            var ascending = true;
            for (var i = 1; i < wl.Length; i++)
            {
                var diff = wl[i] - wl[i - 1];
                if (Math.Abs(diff) < 0.00001)
                    throw new ComposableException(UniqueID, string.Format("Wavelength values not unique in wavelength file '{0}'.".Localize(), forcedWavelengthFile), Name);
                if ((diff > 0) != ascending)
                    throw new ComposableException(UniqueID, string.Format("Order of wavelength values does not match in wavelength file '{0}'.".Localize(), forcedWavelengthFile), Name);
            }
            return wl;
        }

        /// <summary>
        /// Swaps two values through references; EvalWavelengthFromPolynomialFit uses it to reverse
        /// arrays in place.
        /// </summary>
        public static void Swap<T>(ref T lhs, ref T rhs) { T temp; temp = lhs; lhs = rhs; rhs = temp; }
        /// <summary>
        /// Marks the state Undefined and drops the device compensation data;
        /// SetHardwareArraysFromParameter reloads it on the next initialization.
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
            _runtimeState = SpectralModuleRuntimeState.Undefined;
            CompensationInfoDataOnDevice = null;
            CompensationMatrixOnDevice = null;
            SpectralSensitivityInfoOnDevice = null;
        }

        public virtual void PrepareHardware() { }

        /// <summary>
        /// Clears every user and device compensation file and the wavelengths, then lets WaveTrace
        /// remove its data for this module.
        /// </summary>
        public override void RemoveHardwareSpecificData()
        {
            CompensationInfoData = null;
            CompensationInfoDataOnDevice = null;
            CompensationMatrixData = null;
            CompensationMatrixOnDevice = null;
            SpectralSensitivityInfoData = null;
            SpectralSensitivityInfoOnDevice = null;
            WavelengthArray = new double[0];
            WaveTrace.RemoveHardwareSpecificData(this);
        }

        #region Helpers

        /// <summary>
        /// A missing calibration entry, or one whose value is not NamedByteData, leaves the
        /// matching device field null.
        /// </summary>
        public void SetHardwareArraysFromParameter()
        {
            WavelengthArray = (double[])MeasurementParameter["WavelengthArray"].Value;
            CompensationInfoDataOnDevice = CalibrationParameter.Contains("Calib_ModuleCompensationsGeneral")
                ? CalibrationParameter["Calib_ModuleCompensationsGeneral"].Value as NamedByteData : null;
            CompensationMatrixOnDevice = CalibrationParameter.Contains("Calib_ModuleCompensationsMatrix")
                ? CalibrationParameter["Calib_ModuleCompensationsMatrix"].Value as NamedByteData : null;
            SpectralSensitivityInfoOnDevice = CalibrationParameter.Contains("Calib_ModuleSpectralSensitivity")
                ? CalibrationParameter["Calib_ModuleSpectralSensitivity"].Value as NamedByteData : null;
        }

        /// <summary>
        /// Device data fields are shown only while they hold data, and hardware values only in
        /// ServiceMode. Wave trace settings appear only when supported and some parent is a bypass
        /// source. The limits appear unless detection is switched off (null counts as on); the
        /// check wavelengths appear only once set.
        /// </summary>
        public override bool RefreshConfigurationProperties()
        {
            var p = ((IComposable)this).ComposableProperties;
            var b = NamedByteData.HasData(CompensationInfoDataOnDevice);
            ShowConfigurationProperty(p, "CompensationInfoOnDevice", b);
            b = NamedByteData.HasData(CompensationMatrixOnDevice);
            ShowConfigurationProperty(p, "DirectedStraylightInfoOnDevice", b);
            b = NamedByteData.HasData(SpectralSensitivityInfoOnDevice);
            ShowConfigurationProperty(p, "SpectralSensitivityInfoOnDevice", b);

            ShowConfigurationProperty(p, "ADCMin", ServiceMode);
            ShowConfigurationProperty(p, "ADCMax", ServiceMode);
            ShowConfigurationProperty(p, "ResultRows", ServiceMode);
            ShowConfigurationProperty(p, "ReversedOrder", ServiceMode);
            ShowConfigurationProperty(p, "ModuleSerial", ServiceMode);
            ShowConfigurationProperty(p, "WavelengthArray", ServiceMode);
            ShowConfigurationProperty(p, "ForcedWavelengthData", ServiceMode);
            b = SupportsWaveTrace && ParentComponents.Values.OfType<ISpectrumSource>().Any(x => x.SpectralType == SpectralMeasurementChannelType.Bypass);
            ShowConfigurationProperty(p, "DetectCheckWavelengthForShiftCompensation", b);
            var b2 = b && (DetectWaveTrace ?? true);
            ShowConfigurationProperty(p, "CheckWavelengthToleranceOrig", b2);
            ShowConfigurationProperty(p, "MaxAllowedWavelengthShift", b2);
            ShowConfigurationProperty(p, "MaxAllowedWavelengthExtrapolation", b2);
            ShowConfigurationProperty(p, "CheckWavelengthOrig", b && CheckWavelengthOrig != null);
            ShowConfigurationProperty(p, "CheckWavelengthCurrent", b && CheckWavelengthCurrent != null);

            ShowConfigurationProperty(p, "RawDataOutputFolder", ServiceMode);
            ShowConfigurationProperty(p, "RawDataOutput", ServiceMode);
            base.RefreshConfigurationProperties();
            return true;
        }

        #endregion

        /// <summary>
        /// Also records the result as RawSpectrum; it is null until derived code has stored one.
        /// </summary>
        public virtual Spectrum GetResult(Guid callerId)
        {
            RawSpectrum = _result;
            return _result;
        }

        public Spectrum RawSpectrum { get; protected set; }

        public virtual SpectralModuleRuntimeState GetRuntimeState(Guid callerId)
        {
            return _runtimeState;
        }

        /// <summary>
        /// Returns to Measuring with no result and no flags, discarding what a hardware trigger
        /// produced.
        /// </summary>
        public virtual void DropHwTriggerResult()
        {
            _runtimeState = SpectralModuleRuntimeState.Measuring;
            _result = null;
            StatusFlags = SpectralStatusFlags.None;
        }
        #region Xml Parameter List

        public virtual bool SetDefaultPara() { return true; }

        #endregion

        public virtual void CheckParameter(PropertyCollection parameter)
        { }

        /// <summary>
        /// Lists the forced wavelength file name under category "Module"; does nothing for null
        /// info or when no forced file is loaded.
        /// </summary>
        public virtual void AddAdditionalPropertiesFromModule(ModuleInformation info)
        {
            if (info == null)
                return;
            if (!NamedByteData.HasData(ForcedWavelengthData))
                return;
            var category = "Module";
            var wavelengthData = "Wavelength file";

            info.AdditionalProperties.Add(new Property(wavelengthData, ForcedWavelengthData.Name) { Category = category });
        }

        /// <summary>
        /// Creates the MeasurementParameter entries that PostSubcomponentsInit and TriggerMode
        /// read. It allows only the None, Software and Hardware trigger modes and starts with empty
        /// user compensation files.
        /// </summary>
        protected SpectralModuleBase()
        {
            _runtimeState = SpectralModuleRuntimeState.Undefined;
            _result = null;
            StatusFlags = SpectralStatusFlags.None;
            ResultRows = 1;
            SpectralType = SpectralMeasurementChannelType.Unspecified;

            MeasurementParameter = new PropertyCollection
            {
                new Property("WavelengthArray", new double[0])
                {
                    IsReadOnly = true,
                    Category = CommonResources.Info,
                    SortOrder = 20002
                },
                new Property("ADCMin", 0)
                {
                    IsReadOnly = true,
                    Category = CommonResources.Info,
                    SortOrder = 20004
                },
                new Property("ADCMax", 44444U)
                {
                    IsReadOnly = true,
                    Category = CommonResources.Info,
                    SortOrder = 20005

                },
                new Property("ReversedOrder", false)
                {
                    IsReadOnly = true,
                    Category = CommonResources.Info,
                    SortOrder = 20003, 
                    IsVisible = false
                },
                new Property("ModuleSerial", typeof (string), string.Empty)
                {
                    IsReadOnly = true,
                    Category = CommonResources.Info,
                    SortOrder = 20001
                },
                new Property("TriggerMode", TriggerMode.None)
                {
                    IsReadOnly = false,
                    IsVisible = false,
                    Category = CommonResources.General,
                    SortOrder = 10
                }
            };

            _availableTriggerModes = new TriggerModeCollection(new List<TriggerMode>
            {
                TriggerMode.None,
                TriggerMode.Software,
                TriggerMode.Hardware
            });

            OperationBehavior = SpectralOperationBehavior.SampleMeasurementBehaviour;
            CompensationInfoData = new NamedByteData();
            CompensationMatrixData = new NamedByteData();
            SpectralSensitivityInfoData = new NamedByteData();
            UseLocalTime = true;
        }

        #region Calculation

        /// <summary>
        /// Fills arrWavelengths in place and returns true. On an ArithmeticException it fills the
        /// array with pixel indices and returns false. startPixel is a value parameter, so the
        /// caller's value is not advanced.
        /// </summary>
        public static bool EvalWavelengthFromPolynomialFit(double[] coeff, double[] arrWavelengths, bool byDiode,
            bool ensureAscendingWavelength, out bool bInvertedWavelengthOrder, long startPixel = 0)
        {
            bool result = true;
            try
            {
                // Horner evaluation in the pixel number. Example: coeff {500, 2} with startPixel
                // 10 gives 500 + 2·10 = 520 for the first element and 522 for the next.
                if (byDiode)
                {
                    // All-zero coefficients are sent to the fallback through the catch below.
                    if (coeff.All(x => x == 0))
                        throw new ArithmeticException();
                    for (long i = 0; i < arrWavelengths.Length; i++)
                    {
                        var elm = 0.0;
                        for (var j = coeff.Length - 1; j >= 0; j--)
                            elm = coeff[j] + (elm * startPixel);
                        arrWavelengths[i] = elm;
                        startPixel++;
                    }
                }
                else
                {
                    // Per index i the value is (sqrt(coeff1² − 4·coeff0·(coeff2 − i)) − coeff1) /
                    // 20 / coeff0. Example: coeff {1, 0, 0} at i = 4 gives sqrt(16) = 4, then 4 /
                    // 20 = 0.2.
                    var ba = coeff[1] * coeff[1];
                    var ua = 4.0 * coeff[0];

                    for (long i = 0; i < arrWavelengths.Length; i++)
                    {
                        var delta = ba - (ua * (coeff[2] - i));
                        arrWavelengths[i] = ((Math.Sqrt(delta) - coeff[1]) / 20.0) / coeff[0];
                    }
                }
                //Reverse the order of the wavelengths if we got them in descending order!
                bInvertedWavelengthOrder = false;
                // Only the first and last values are compared. A descending array is reversed by
                // swapping from both ends inward, e.g. {900, 800, 700} becomes {700, 800, 900} and
                // the out flag is set.
                if (ensureAscendingWavelength)
                {
                    if (arrWavelengths.Length > 1)
                        bInvertedWavelengthOrder = (arrWavelengths[0] > arrWavelengths[arrWavelengths.Length - 1]);
                    if (bInvertedWavelengthOrder)
                    {
                        var j = arrWavelengths.Length - 1;
                        for (long i = 0; i < arrWavelengths.Length / 2; i++)
                        {
                            Swap(ref arrWavelengths[i], ref arrWavelengths[j]);
                            j--;
                        }
                    }
                }
            }
            catch (ArithmeticException)
            {
                // Fallback values are the pixel indices 0, 1, 2, ...
                for (long i = 0; i < arrWavelengths.Length; i++)
                    arrWavelengths[i] = (float)i;
                bInvertedWavelengthOrder = false;
                result = false;
            }


            return result;
        }

        /// <summary>
        /// By default a module depends only on itself.
        /// </summary>
        public virtual bool IsDependentFrom(ISpectralModule comparer)
        {
            if (this == comparer)
                return true;
            return false;
        }

        /// <summary>
        /// PostSubcomponentsInit sets this to null.
        /// </summary>
        public virtual IList<ISpectralModule> ListModulesInActionGroup { get; set; }

        #endregion Calculation

        #region Synchronizable

        public virtual bool SynchronizeTime()
        {
            return true;
        }

        /// <summary>
        /// Converts between a day count, where 0 is 1600-01-01, and a date at 12:00; revers = true
        /// converts the date into the count.
        /// </summary>
        public static void JulianToDate(ref int julian, ref DateTime date, bool revers)
        {
            int day;
            int month;
            int year;
            if (revers)
            {
                day = date.Day;
                int mon = date.Month;
                year = date.Year;
                // January and February 1600 are handled directly: 1600-01-01 gives 0 and
                // 1600-02-01 gives 1 + 30 = 31.
                if (year == 1600 && mon < 3)
                {
                    if (mon == 1)
                        julian = day - 1;
                    else
                        julian = day + 30;
                    return;
                }
                // Months are renumbered so the counting year starts in March; January and February
                // are counted in the previous year.
                if (mon > 2)
                    mon -= 3;
                else
                {
                    mon += 9;
                    year -= 1;
                }
                year -= 1600;
                // Trace for 1600-03-01: mon 0, year 0, so 0 + 0 + (0 + 2) / 5 + (1 + 59) = 60.
                julian = ((year / 100) * 146097) / 4 + (year % 100) * 1461 / 4
                       + (mon * 153 + 2) / 5 + (day + 59);
                return;
            }

            // Counts 0 to 59 are January and February 1600: 0 gives 1 January and 31 gives 1
            // February.
            if (julian <= 59)
            {
                year = 1600;
                if (julian <= 30)
                {
                    month = 1;
                    day = julian + 1;
                }
                else
                {
                    month = 2;
                    day = julian - 30;
                }
            }
            else
            {
                // Trace for 60: count 3, ebene 3, year 0, count 2, month 0, day 1; month becomes
                // 3, giving 1600-03-01, the inverse of the reverse path.
                int count = (julian - 59) * 4 - 1;
                int ebene = (count % 146097) / 4 * 4 + 3;
                year = (count / 146097) * 100 + ebene / 1461;
                count = ((ebene % 1461) + 4) / 4 * 5 - 3;
                month = count / 153;
                day = (count % 153 + 5) / 5;
                if (month < 10)
                    month += 3;
                else
                {
                    month -= 9;
                    year += 1;
                }
                year += 1600;
            }
            date = new DateTime(year, month, day, 12, 0, 0);
        }
        #endregion

        /// <summary>
        /// Writes the calibration coefficients as C0, C1, ... using the invariant culture, e.g.
        /// {0.5, 2} gives C0=0.5 and C1=2. Nothing is written when the entry is missing or empty.
        /// </summary>
        public override void WriteHardwareInfoToIni(IIniFileWrapper ini, string section)
        {
            //coefficients
            if (!CalibrationParameter.Contains("Calib_C_Coefficients"))
                return;
            var cCoeff = ((SpectralArgument)CalibrationParameter["Calib_C_Coefficients"].Value).Data[0];
            if (cCoeff.IsNullOrEmpty())
                return;
            for (var i = 0; i < cCoeff.Length; i++)
                ini.WriteIniValue(section, $"C{i}", cCoeff[i].ToString(CultureInfo.InvariantCulture));
        }

        #region output 

        /// <summary>
        /// Stores _result with the current wavelengths, time stamp, integration time, average,
        /// serial and a behavior/flags tag. It skips silently when the folder is blank or missing
        /// or the mode is Off. Errors are logged, not passed to the caller.
        /// </summary>
        protected virtual void WriteRawSpectrum()
        {
            if (String.IsNullOrWhiteSpace(RawDataOutputFolder) || RawDataOutput == RawDataOutputMode.Off) return;
            try
            {
                if (Directory.Exists(RawDataOutputFolder))
                {
                    var data = new Spectrum(_result.Data, WavelengthArray);
                    var meta = new AspectMetaData
                    {
                        TimeStamp = _result.TimeStamp,
                        SampleIntTime = IntegrationTimeMsWithRange.Value,
                        SampleAverage = AverageWithRange.Value,
                        SerialNumber = ModuleSerial,
                        InfoShort = $"Tag: {OperationBehavior}, {StatusFlags}"
                    };
                    var mds = new MetaDataSpectrum(data, meta, null, false);
                    switch (RawDataOutput)
                    {
                        case RawDataOutputMode.SeparateFiles:
                            // One file per spectrum, e.g. a module named Mod1 at local
                            // 14:03:05.123 gives
                            // "Mod1-(14-03-05.123)-OP-<behavior>-Flag-<flags>.dat".
                            var aspectFile = new AspectFilePersistence
                            {
                                Filename = Path.Combine(RawDataOutputFolder,
                                    string.Format(FileSystemUtility.EncodeFilename(Name) + "-({0:HH-mm-ss.fff})-OP-{1}-Flag-{2}.dat"
                                        , _result.TimeStamp.ToLocalTime(), OperationBehavior, StatusFlags))
                            };
                            aspectFile.Write(mds, false);
                            aspectFile.Dispose();
                            break;
                        case RawDataOutputMode.SerialFile:
                            // Appends every spectrum of this module to one Name.sdat file.
                            var serialFile = new SerialAspectFilePersistence
                            {
                                Filename = Path.Combine(RawDataOutputFolder, FileSystemUtility.EncodeFilename(Name) + ".sdat")
                            };
                            serialFile.Append(mds, true);
                            serialFile.Dispose();
                            break;
                        case RawDataOutputMode.SerialFileByBehavior:
                            // One appended file per module and behavior, named from the encoded
                            // module name joined to the behavior.
                            var serialBehaviorFile = new SerialAspectFilePersistence
                            {
                                Filename = Path.Combine(RawDataOutputFolder, FileSystemUtility.EncodeFilename(Name + OperationBehavior.ToString()) + ".sdat")
                            };
                            serialBehaviorFile.Append(mds, true);
                            serialBehaviorFile.Dispose();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warning("Error while writing raw data: " + ex.GetWellFormatedExceptionTree());
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Fallback chain: the given serial; else the parent measurement unit's serial if it has no
        /// underscore; else a non-blank, non-"0" Calib_SerialNo of another connected module; else a
        /// number derived from UniqueID.
        /// </summary>
        protected virtual string GetSimulationDeviceSerial(string deviceSerialFromReferences)
        {
            if (!string.IsNullOrEmpty(deviceSerialFromReferences))
                return deviceSerialFromReferences;
            var device = FindParentComponentsOfTypeRecursive<SpectralMeasurementUnitBase>().FirstOrDefault();
            if (device != null && !string.IsNullOrEmpty(device.DeviceSerial) && !device.DeviceSerial.Contains("_"))
                return device.DeviceSerial;
            var root = GetRootChild(this);
            if (root != this)
            {
                var srcs = new List<SpectralModuleBase>();
                GetConnectedParentObjectsOfType<SpectralModuleBase, SpectralModuleBase>(root, srcs);
                foreach (var p in srcs)
                    if (p != this && p.CalibrationParameter.Contains("Calib_SerialNo"))
                    {
                        var id = p.CalibrationParameter["Calib_SerialNo"].Value as string;
                        if (!string.IsNullOrWhiteSpace(id) && id != "0")
                            return id;
                    }
            }
            // Last resort: the absolute hash code of UniqueID as text, so the result is never
            // empty.
            return Math.Abs(UniqueID.GetHashCode()).ToString();
        }

        /// <summary>
        /// Follows the first child at each level until it reaches a component without children, and
        /// returns that component.
        /// </summary>
        private IComposable GetRootChild(IComposable item)
        {
            var root = item.GetChildComponents().FirstOrDefault();
            return root != null ? GetRootChild(root) : item;
        }

        #endregion

        #endregion
    }
}
