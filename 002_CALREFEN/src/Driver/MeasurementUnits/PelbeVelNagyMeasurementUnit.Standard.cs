/*
 * Wraps a NAGY sheet resistance device, which may also have a distance channel, as a measurement
 * unit. Each read takes the device's raw channel array under a shared lock, scales it by the
 * configured digit counts, flags distance limits and adds sheet resistance and distance entries to
 * a ChannelScan. ApplyResistanceUnit converts resistance values between the Ohm and Siemens
 * families, clamps or invalidates them against the range chosen by the device, and can apply a
 * distance correction matrix loaded from a spreadsheet. In PlaterecognitionWithInterval mode each
 * scan passes through a sliding window that decides sample present, gap or undecided, fires glass
 * and gap events on transitions and emits samples spaced by StreamIntervalMs after a safety delay.
 * PostSubcomponentsInit loads the matrix, sets the device unit and range and hooks a channel event
 * that PreSubcomponentsDeInit removes, while user calibration and R-Zero referencing run as
 * composable actions under the same read lock.
 */
using System.ComponentModel;
using System.Collections.Generic;
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Composables.Action;
using CALREFEN.Data;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Driver.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Driver;
using CALREFEN.Driver.Collections;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Nagy;
using CALREFEN.Common.Utility;
using CALREFEN.Common.Extensions;
using CALREFEN.Properties;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using CALREFEN.Math.Interpolation;
using CALREFEN.Referencing;

namespace CALREFEN.Driver.MeasurementUnits
{
    /// <summary>
    /// A generic measurement unit for the Resistance measurement in the Pelbevel context.
    /// </summary>
    [ComposableType(ComposableKind.MeasurementUnit, "Garmerio NAGY Measurement Unit",
        "PelbeVel NAGY Measurement Unit", CompatibleNames = new[] {"Garmerio NAGY Measurement Unit", "PelbeVel NAGY Measurement Unit"})]
    public class PelbeVelNagyMeasurementUnit : PelbevelResistanceMeasurementUnit, ISupportUserCalibration
    {
        #region private fields

        /// <summary>
        /// Keep track of past values to use edge detection
        /// </summary>
        private readonly Queue<ChannelScan> _detectionWindow = new Queue<ChannelScan>();
        // Holds the most recent gap scans, at most 20 with the oldest dropped first; on a
        // transition to sample present their average sheet resistance becomes the Siemens zero
        // offset.
        private readonly Queue<ChannelScan> _gapReadings = new Queue<ChannelScan>();
        // Serializes device access: reads, zero and R-Zero calibration and the zero step of the
        // user calibration all lock on this object, which is exposed as NagyReadLock.
        private readonly object _nagyReadLock = new object();
        // Range picked from MeasurementRanges by DetermineDeviceMeasuringRange; it stays null when
        // range detection is off or the id is unknown, and null skips range clamping and the range
        // based unit factors.
        private NagyResistanceRange _nagyResistanceRange;
        // Zero offset subtracted from Siemens results in plate recognition modes; it is taken from
        // the gap readings at each glass edge and reset to 0 after a minimum referencing read.
        private double _currentZeroValue;
        // Oldest timestamp in the detection window at the last glass edge; set back to
        // DateTime.MaxValue when a new gap is detected.
        private DateTime _timestampEdgeDetected = DateTime.MaxValue;
        // Largest peak-to-peak spread allowed inside the detection window before the window counts
        // as unstable; set by DetermineMeasBoxLimitsForPlateRecognition.
        private double _measBoxDelta;
        // Level that every window value must be below (distance) or above (sheet resistance) for
        // the sample to count as present.
        private double _measBoxThreshold;
        // Edge detection state of the latest scan: 0 undecided, 1 sample present, 2 gap.
        private int _currentEdgeDetectionState;
        // State of the scan before; comparing it with the current state detects transitions, so
        // the glass and gap events fire once per edge.
        private int _lastEdgeDetectionstate;
        // Due time of the next emitted sample; it starts at the edge time plus SafetyMs and
        // advances by StreamIntervalMs per emitted sample.
        private DateTime _timestampNextSample;
        // Samples emitted since the last glass edge, compared with the requested cycle count.
        private uint _measCountInEdgeDetectionMode;
        // Reset to false by each PostSubcomponentsInit, so the first
        // ApplyParameterPastSubcomponentsInternal writes the distance compensation state to the
        // device even when it already seems to match.
        private bool _initialDistanceCompensationSet;
        // Rows of the first worksheet of DistanceCorrectionFile. It is null when no file is set
        // and after deinit; while it is set, valid resistance results pass through
        // NagyCorrectionInterpolation.
        private double[][] _distanceCorrectionMatrix;
        // True while ExecuteUserCalibration runs; GetUserCalibrationInfo reports CanExecute false
        // while it is set, and the finally block clears it.
        private bool _isExecutingUserCalibration;
        #endregion
        #region public properties and fields

        /// <summary>
        /// Determines if a connected NAGY device is configured as a simulation,
        /// making any readings artificial.
        /// </summary>
        public override bool IsSimulated {
            // False before initialization and when no INagyInputChannel is composed; true only
            // when every composed NAGY channel is a NagyChannelSimulation, so a single real
            // channel among simulations gives false.
            get
            {
                if (!IsInitialized)
                {
                    return false;
                }
                INagyInputChannel[] inputChannels = AllComposables().OfType<INagyInputChannel>().ToArray();
                if (inputChannels.Any())
                {
                    // True if all channels are simulations
                    if (inputChannels.All(m => m is NagyChannelSimulation))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Determines if the distance compensation is enabled or not.
        /// Only applicable to certain NAGY devices, otherwise ignored.
        /// </summary>
        public override bool IsDistanceCompensationEnabled
        {
            // Reads the state from the device channel, which this cast requires to be an
            // INagyInputChannel; before initialization it reports false.
            get
            {
                if (!IsInitialized)
                {
                    return false;
                }
                return ((INagyInputChannel)MeasurementChannel).IsDistanceCompensationEnabled;
            }
            // Writing only updates the DistanceCompensation parameter; the device follows when
            // ApplyParameterPastSubcomponentsInternal compares that parameter with the device
            // state.
            set
            {
                MeasurementParameter["DistanceCompensation"].Value = value;
            }
        }

        /// <summary>
        /// If set, compensation referencing will use this parameter instead of the distance measurement
        /// of the NAGY device. Used for special systems like Thin Glass Double measurements.
        /// </summary>
        public double GlassThicknessFromExternalSource { get; set; }

        /// <summary>
        /// True if the firmware of the NAGY device supports R-Zero referencing.
        /// </summary>
        public bool SupportsRZero { get; private set; }

        // Accepts the three listed NAGY channel kinds; ApplyParameterPastSubcomponentsInternal
        // talks to the first entry of this collection.
        [ComposableLink(ComposableKind.NumericalInputChannel, new[]
        {
            "NAGY SRM-50 PB",
            "NAGY SRM-50 Simulation",
            "NAGY SRM-50 Serial/Ethernet"
        }, 0, 1, 1)]
        public override IComposableCollection<INumericalInputChannel> NumericalChannels { get; set; }

        /// <summary>
        /// Selects if the distance compensation for the sensitivity compensatoin via distance measurement should be used.
        /// </summary>
        [Property("UseDistanceCompensation", "Use Distance Compensation",
            "General", "Enabled or disabled the distance compensation if applicable.", true, SortOrder = 12)]
        public bool UseDistanceCompensation { get; set; }

        /// <summary>
        /// Determines if the device should read the measuring range from the device.
        /// </summary>
        [Property("DetermineResistanceRange", "Determine measurement range",
            "General", "When enabled, reads and applies the measurement range provided by the device", true, SortOrder = 13)]
        public bool DetermineResistanceRange { get; set; }

        // Spreadsheet read by ReadDistanceCorrectionMatrix during init; every cell must hold a
        // number readable with the invariant culture, or initialization fails.
        [Property(
            "DistanceCorrectionFile",
            "DistanceCorrectionFile",
            "General",
            "DistanceCorrectionFileDescription", 
            EditorType = EditorType.FilePath, 
            FileExtensions = new[]{ "Excel Files", "xlsx" } , 
            SortOrder = 13)]
        public NamedByteData DistanceCorrectionFile { get; set; }

        // Name used for the distance entries in scans and for the channel parameter that
        // GetUnitParameter adds.
        [Property("DistanceResultChannelName", "Distance Result Channel Name",
            "General", "The name of the result channel for distance values (if valid for this unit).", "Distance", SortOrder = 14)]
        public string DistanceResultChannelName { get; set; }

        /// <summary>
        /// Enables or disables the usage of R-Zero referencing.
        /// </summary>
        [Property("UseRZeroReferencing", "UseRZeroReferencing_Name",
            "General", "UseRZeroReferencing_Description", false, SortOrder = 20,
            MayAffectOtherProperties = true)]
        public bool UseRZeroReferencing { get; set; }

        /// <summary>
        /// Determines the time in intervals between the R-Zero measurements.
        /// </summary>
        [Property("RZeroDurationInMin", "RZeroDurationInMin_Name",
            "General", "RZeroDurationInMin_Description", 1, 1, 60, SortOrder = 21,
            MayAffectOtherProperties = true)]
        public int RZeroDurationInMin { get; set; }

        // Raw readings for the resistance channel are divided by 10 to this power: with the
        // default 3, a raw value of 12345 becomes 12.345.
        [Property("noOfDigits", "Resistance Digits", "Resistance Channel",
            "Resistance.Digits.Description", 3, SortOrder = 21)]
        public int NumberOfDigitsResistance { get; set; }

        // Same scaling for the distance channel: with the default 1, a raw value of 215 becomes
        // 21.5.
        [Property("noOfDigitsDis", "Distance Digits", "Distance Channel",
            "Distance.Digits.Description", 1, SortOrder = 26
        )]
        public int NumberOfDigitsDistance { get; set; }

        // When set, AddResults flags distances outside the warning limits and marks the scan
        // invalid above the upper limit.
        [Property("ValidateDistance", "ValidateDistance_Name",
            "SampleMeasurementCategory", "ValidateDistance_Description", false, SortOrder = 501, MayAffectOtherProperties = true)]
        public bool ValidateDistance { get; set; }

        // Zero-based index into the array returned by NagyRead; -1 turns distance results off, and
        // an index past the array end gives no distance entry.
        [Property("DistanceChannelIndex", "Distance Channel Index", "Distance Channel",
            "Selects the associated distance channel of the NAGY device. Set to -1 if no distance channel is available.", 1, -1, 25, SortOrder = 1001, MayAffectOtherProperties = true)]
        public int DistanceChannelIndex {
            get; set;
        }

        // Distances below this value only add warning flags; the scan stays valid.
        [Property("DistanceLowerWarningLimit", "DistanceLowerWarningLimit_Name",
            "SampleMeasurementCategory", "DistanceLowerWarningLimit_Description", 5d, SortOrder = 1002)]
        public double DistanceLowerWarningLimit { get; set; }

        // Distances above this value add the critical upper limit flag and mark the whole scan
        // invalid, so the distance correction skips it.
        [Property("DistanceUpperWarningLimit", "DistanceUpperWarningLimit_Name",
            "SampleMeasurementCategory", "DistanceUpperWarningLimit_Description", 23d, SortOrder = 1002)]
        public double DistanceUpperWarningLimit { get; set; }

        #region User calibration

        // When null, ExecuteUserCalibration asks the user for the standard's resistance value
        // instead.
        [Property("CalibrationSampleResistance", "CalibrationSampleResistance_Name",
            "User calibration", "CalibrationSampleResistance_Description", SortOrder = 2001)]
        public double? CalibrationSampleResistance { get; set; }

        // Set together with UserCalibrationState when ExecuteUserCalibration finishes its
        // calibration reads.
        [Property("UserCalibrationTimestamp", "UserCalibrationTimestamp_Name",
            "User calibration", "UserCalibrationTimestamp_Description", IsReadonly = true, SortOrder = 2003)]
        public DateTime? UserCalibrationTimestamp { get; set; }

        [Property("UserCalibrationState", "UserCalibrationState_Name",
             "User calibration", "UserCalibrationState_Description", IsReadonly = true, SortOrder = 2004)]
        public UserCalibrationState UserCalibrationState { get; set; }

        #endregion

        // Chooses which channel the edge detection window reads and the direction of the threshold
        // test in CheckThresholdInDetectionWindow.
        [Property("PlateRecognitionMeasurementType", "Detection Mode", "Plate Recognition", "PlateRecognitionMeasurementTypeDescription", NumericalMeasurementType.Distance, -100, 100, SortOrder = 3010, EditorType = EditorType.ComboBox, AvailableValues = new object[]{NumericalMeasurementType.Distance, NumericalMeasurementType.SheetResistance})]
        public NumericalMeasurementType PlateRecognitionMeasurementType { get; set; }

        // Serves as the maximum value for the measurement box limits when detection runs on
        // distance.
        [Property("ExpectedSampleDistanceValueMm", "Gap Distance [mm]",
            "Plate Recognition", "Defines the distance value in mm when no material is present.", 31d, 0, 100, SortOrder = 3020
        )]
        public double MaximumDistanceValueInGap { get; set; }

        // Zero-based index of the resistance value in the NagyRead array; device calls use
        // ChannelIndex + 1 as the head index.
        [Property("ChannelIndex", "Resistance Channel Index", "Resistance Channel",
            "Selects the channel of the NAGY device.", 0u, 0, 20, SortOrder = 1000)]
        public uint ChannelIndex { get; set; }

        #endregion

        #region Constructors
        // Fills the shared MeasurementRanges table once for the type, before any instance can look
        // up a range id.
        static PelbeVelNagyMeasurementUnit()
        {
            BuildKnownMeasurementRanges();
        }

        // Only the None and Software trigger modes are offered here;
        // DetermineSupportedTriggerModes can add interval plate recognition later.
        public PelbeVelNagyMeasurementUnit()
        {
            Name = @"NAGY Measurement Unit";
            AvailableTriggerModes = new TriggerModeCollection(new[] {TriggerMode.None, TriggerMode.Software});
            StopReadingTimeout = 1000;
            TriggerMode = TriggerMode.None;
        }
        #endregion

        // Loads the correction matrix before the base initialization, so a bad file stops
        // initialization early, and resets the per-init state. After a successful base init it
        // sets the device's native unit, picks the range if configured and asks the firmware about
        // R-Zero. Requesting R-Zero referencing without support throws NotInitializedException;
        // this includes channels that are not IExtendedNagyInputChannel, because SupportsRZero
        // then stays false.
        public override bool PostSubcomponentsInit()
        {
            ReadDistanceCorrectionMatrix();
            _initialDistanceCompensationSet = false;
            SupportsRZero = false;
            var result = base.PostSubcomponentsInit();
            if (result)
            {
                if (MeasurementChannel is IExtendedNagyInputChannel nagyInput)
                {
                    // Set device native units.
                    uint nagyHeadIndex = ChannelIndex + 1u;
                    nagyInput.SetDeviceResistanceResultUnit(DeviceNativeResultUnit);
                    if (DetermineResistanceRange)
                    {
                        DetermineDeviceMeasuringRange();
                    }
                    SupportsRZero = nagyInput.RZeroSupportedByFirmware(nagyHeadIndex);
                    if (SupportsRZero && UseRZeroReferencing)
                    {
                        nagyInput.ConfigureRzero(nagyHeadIndex, RZeroDurationInMin);
                    }
                }
                if (UseRZeroReferencing && !SupportsRZero)
                {
                    throw new NotInitializedException(UniqueID, "ERR_NAGY_RZERO".Localize(), Name);
                }
                if (MeasurementChannel is INagyInputChannel nagyMeasurementChannel)
                {
                    // Mirrors front panel changes of distance compensation into the parameter;
                    // PreSubcomponentsDeInit removes this handler again.
                    nagyMeasurementChannel.PropertyChanged += OnMeasurementChannelPropertyChanged;
                }
            }
            return result;
        }

        // Leaves the matrix untouched when no file is set or the file is empty. Otherwise it reads
        // the first SheetData of the first worksheet part and turns each row into one array of
        // doubles, so rows may differ in length. Any failure, such as a cell without a value or
        // non-numeric text, is wrapped in a NotInitializedException that names this unit.
        private void ReadDistanceCorrectionMatrix()
        {
            if (DistanceCorrectionFile?.IsEmpty??true)
            {
                return;
            }

            try
            {
                using (var document = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(
                    DistanceCorrectionFile.GetStream(), false))
                {
                    var sheetData = document.WorkbookPart.WorksheetParts.First().Worksheet
                        .Elements<DocumentFormat.OpenXml.Spreadsheet.SheetData>().First();
                    _distanceCorrectionMatrix = sheetData.Elements<DocumentFormat.OpenXml.Spreadsheet.Row>()
                        .Select(row => row.Elements<DocumentFormat.OpenXml.Spreadsheet.Cell>().Select(cell => 
                            double.Parse(cell.CellValue.Text, CultureInfo.InvariantCulture)).ToArray()).ToArray();
                }
            }
            catch (Exception e)
            {
                throw new NotInitializedException(UniqueID,
                    "Cannot read distance correction file. The original error message was: " + e.Message, Name);
            }
        }

        // Unhooks the channel handler and drops the matrix, so the next init reloads it from the
        // current file setting.
        public override void PreSubcomponentsDeInit()
        {
            if (MeasurementChannel is INagyInputChannel nagyChannel)
            {
                nagyChannel.PropertyChanged -= OnMeasurementChannelPropertyChanged;
            }
            _distanceCorrectionMatrix = null;
        }

        // Only the distance compensation property is mirrored; other property changes of the
        // channel are ignored.
        private void OnMeasurementChannelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDistanceCompensationEnabled")
            {
                // When the NAGY device returns the keypresses from the front,
                // the underlying measurement unit is needed to represent the device and
                // its parameters (for example for serialization and deserialization).
                // => Synchronize the properties
                MeasurementParameter["DistanceCompensation"].Value =
                    ((INagyInputChannel)MeasurementChannel).IsDistanceCompensationEnabled;
            }
        }
        // The DistanceCompensation parameter starts from UseDistanceCompensation. The four plate
        // recognition parameters are visible only when the trigger mode at build time is one of
        // the two plate recognition modes, and OnMeasurementParameterChanged updates that
        // visibility later.
        protected override void BuildDefaultParamter()
        {
            // add the rest after the base call
            base.BuildDefaultParamter();

            MeasurementParameter.Add(new Property("DistanceCompensation", typeof(bool), UseDistanceCompensation)
            {
                Category = CommonResources.General,
                DisplayName = DataResources.DistanceCompensation,
                SortOrder = 30
            });

            // Is only relevant for the mapping measurement
            // user: used to tune the plate recognition algorithm
            bool isMeasSupervised = TriggerMode == TriggerMode.PlaterecognitionWithInterval ||
                                    TriggerMode == TriggerMode.PlaterecognitionWithHardwareTrigger;
            var item = new Property("OptoMeasBoxWidth", typeof(ushort), 2u)
            {
                DisplayName = "Measurement box width",
                Description = "as scan number",
                Category = "Automatic plate recognition",
                SortOrder = 100,
                IsVisible = isMeasSupervised
            };
            MeasurementParameter.Add(item);

            item = new Property("OptoMeasBoxHeightInPercent", typeof(float), 1f)
            {
                DisplayName = "Measurement box height",
                Description = "in % of maximum energy",
                Category = "Automatic plate recognition",
                SortOrder = 101,
                IsVisible = isMeasSupervised
            };
            MeasurementParameter.Add(item);

            item = new Property("OptoLevelDiffInPercent", typeof(float), 4f)
            {
                DisplayName = "Gap reference/sample",
                Description = "Difference between maximum reference and sample energy in %",
                Category = "Automatic plate recognition",
                SortOrder = 102,
                IsVisible = isMeasSupervised
            };
            MeasurementParameter.Add(item);

            item = new Property("OptoSafetyInMs", typeof(uint), 100u)
            {
                DisplayName = "Delay After Edge [ms]",
                Description = "after edge in ms",
                Category = "Automatic plate recognition",
                SortOrder = 103,
                IsVisible = isMeasSupervised
            };
            MeasurementParameter.Add(item);
        }

        // After the base handling, a TriggerMode change toggles the visibility of all four plate
        // recognition parameters together, using the same two modes as BuildDefaultParamter.
        protected override void OnMeasurementParameterChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnMeasurementParameterChanged(sender, e);
            if (sender is Property p)
            {
                if (p.Name == "TriggerMode")
                {
                    TriggerMode triggerMode = (TriggerMode)MeasurementParameter["TriggerMode"].Value;
                    MeasurementParameter["OptoSafetyInMs"].IsVisible =
                        triggerMode == TriggerMode.PlaterecognitionWithInterval
                        || triggerMode == TriggerMode.PlaterecognitionWithHardwareTrigger;
                    MeasurementParameter["OptoLevelDiffInPercent"].IsVisible =
                        triggerMode == TriggerMode.PlaterecognitionWithInterval
                        || triggerMode == TriggerMode.PlaterecognitionWithHardwareTrigger;
                    MeasurementParameter["OptoMeasBoxWidth"].IsVisible =
                        triggerMode == TriggerMode.PlaterecognitionWithInterval
                        || triggerMode == TriggerMode.PlaterecognitionWithHardwareTrigger;
                    MeasurementParameter["OptoMeasBoxHeightInPercent"].IsVisible =
                        triggerMode == TriggerMode.PlaterecognitionWithInterval
                        || triggerMode == TriggerMode.PlaterecognitionWithHardwareTrigger;
                }
            }
        }

        // Does nothing when the first numerical channel is not a NAGY channel. Otherwise it pushes
        // the DistanceCompensation parameter to the device only on a real change, or once after
        // each init because _initialDistanceCompensationSet starts false.
        protected override void ApplyParameterPastSubcomponentsInternal()
        {
            if (!(NumericalChannels.First() is INagyInputChannel NAGYDevice))
            {
                return;
            }

            bool tdcd = (bool)MeasurementParameter["DistanceCompensation"].Value;
            // Changing the state of the distance compensation involves a change of the instrument's state,
            // which can take 1-3s depending on the state.
            if (tdcd != NAGYDevice.IsDistanceCompensationEnabled || !_initialDistanceCompensationSet)
            {
                NAGYDevice.SetDistanceCompensationEnabled(tdcd);
                _initialDistanceCompensationSet = true;
            }
        }

        // Adds interval plate recognition only when the base list lacks it, the unit supports
        // plate recognition and the chosen detection channel exists: a distance channel for
        // Distance, or a Siemens native unit for SheetResistance. Hardware-trigger plate
        // recognition is never added here.
        protected override List<TriggerMode> DetermineSupportedTriggerModes()
        {
            var supported = base.DetermineSupportedTriggerModes();
            if (!supported.Contains(TriggerMode.PlaterecognitionWithInterval))
            {
                if (SupportsPlateRecognition)
                {
                    // want to use default measurement type for Glass Testing
                    if ((DistanceChannelIndex != -1 && PlateRecognitionMeasurementType == NumericalMeasurementType.Distance) ||
                        DeviceNativeResultUnitIsSiemens() && PlateRecognitionMeasurementType == NumericalMeasurementType.SheetResistance)
                    {
                        supported.Add(TriggerMode.PlaterecognitionWithInterval);
                    }
                }
            }
            return supported;
        }

        // Uses 10 for most channels and 200 for a serial channel whose first interface is RS232;
        // SleepTimeForEdgeDetectionInRespectToMeasurementDuration uses this value to pick the loop
        // sleep.
        protected override void DetermineMeasureDuration()
        {
            MeasurementDurationMs = 10;
            if (MeasurementChannel is NAGYSerialChannel channel)
            {
                if (channel.SerialInterfaces.First() is NagyRS232HardwareInterface)
                {
                    MeasurementDurationMs = 200;
                }
            }
        }

        // Public, so code outside this class can take the same lock as reads and calibrations.
        public object NagyReadLock
        {
            get
            {
                return _nagyReadLock;
            }
        }

        // Single sample Read.
        private void AddResults(ChannelScan result, ResistanceOperationBehavior operationBehavior)
        {
            // Everything runs under NagyReadLock, so a read never overlaps a calibration. For
            // minimum referencing the zero, or the R-Zero when it is enabled and supported, runs
            // before the read, so the returned values already reflect the new zero. A missing
            // array slot yields no entry instead of an exception. Example: raw values [12345, 215]
            // with 3 and 1 digits give a resistance of 12.345 and a distance of 21.5, which lies
            // inside the default 5..23 limits.
            lock (NagyReadLock)
            {
                if (operationBehavior == ResistanceOperationBehavior.MinimumReferencing)
                {
                    uint nagyHeadIndex = ChannelIndex + 1u;
                    if (UseRZeroReferencing && SupportsRZero)
                    {
                        ((IExtendedNagyInputChannel)MeasurementChannel).DoRZeroCalibration(nagyHeadIndex);
                    }
                    else
                    {
                        ((IResistanceInputChannel)MeasurementChannel).DoZeroCalibration(nagyHeadIndex);
                    }
                    LastZeroMeasurement = CalrefenDateTime.UtcNow;
                }

                double[] nagyResults = ((INagyInputChannel)MeasurementChannel).NagyRead();
                // UseLocalTime decides whether result timestamps are local or UTC;
                // LastZeroMeasurement above is always UTC.
                var timestamp = UseLocalTime ? CalrefenDateTime.Now : CalrefenDateTime.UtcNow;
                double? resistanceValue = ChannelIndex >= nagyResults.Length
                    ? (double?)null
                    : nagyResults[ChannelIndex] / System.Math.Pow(10, NumberOfDigitsResistance);
                double? distanceValue = DistanceChannelIndex < 0 || DistanceChannelIndex >= nagyResults.Length
                    ? (double?) null
                    : nagyResults[DistanceChannelIndex] / System.Math.Pow(10, NumberOfDigitsDistance);
                DateTime? referenceTimestamp;
                DateTime? lastZeroTimestamp;
                // Both entries share this status: the reference state flags converted to result
                // flags, plus SimulatedReference when every channel is simulated.
                var status = this.GetResistanceReferenceStatusFlags(out referenceTimestamp, out lastZeroTimestamp).ToResistanceStatusFlags();
                if (IsSimulated)
                {
                    status |= ResistanceStatusFlags.SimulatedReference;
                }

                if (distanceValue != null)
                {
                    if (ValidateDistance)
                    {
                        if(distanceValue < DistanceLowerWarningLimit)
                            status |= ResistanceStatusFlags.DistanceWarningLowerLimit | ResistanceStatusFlags.DistanceWarning;
                        // The upper limit is critical: besides the flags it marks the whole scan
                        // invalid, and the distance correction then skips the scan.
                        if (distanceValue > DistanceUpperWarningLimit)
                        {
                            status |= ResistanceStatusFlags.DistanceCriticalUpperLimit | ResistanceStatusFlags.DistanceWarning;
                            // mark result invalid if this channel is invalid
                            result.Validity = ScanValidity.Invalid;
                        }
                    }
                    // ApplyResistanceUnit finds the entries by measurement type, not by position,
                    // so the distance entry may come first.
                    var distanceData = new ResistanceChannelData(UniqueID,
                            DistanceResultChannelName, 
                            NumericalMeasurementType.Distance, timestamp,
                            distanceValue.Value, operationBehavior, status);
                    result.Add(distanceData);
                }
                
                if (resistanceValue != null)
                {
                    var resistanceData = new ResistanceChannelData(UniqueID,
                        ResistanceResultChannelName, NumericalMeasurementType.SheetResistance, timestamp,
                        resistanceValue.Value, operationBehavior, status);
                    result.Add(resistanceData);
                    // After a minimum referencing read, the Siemens zero offset from plate
                    // recognition is cleared.
                    if (operationBehavior == ResistanceOperationBehavior.MinimumReferencing)
                    {
                        _currentZeroValue = 0;
                    }
                }
            }
        }

        // Normal reads use the configured OperationBehavior.
        protected override void AddResults(ChannelScan result)
        {
            AddResults(result, OperationBehavior);
        }

        // Builds a fresh scan and fills it with one zero-then-read pass; no unit conversion runs
        // here, so the resistance stays in the device's native unit.
        public ChannelScan ExecuteMinimumReference()
        {
            var channelScan = new ChannelScan(UniqueID, Name);
            AddResults(channelScan, ResistanceOperationBehavior.MinimumReferencing);
            return channelScan;
        }

        // Keeps the previous range when the device reports -1 or an id missing from
        // MeasurementRanges; channels without the extended interface never set a range.
        private void DetermineDeviceMeasuringRange()
        {
            if (MeasurementChannel is IExtendedNagyInputChannel nagyChannel)
            {
                int selectedRangeId = nagyChannel.DetermineDeviceMeasuringRangeForHeadWithIndex(ChannelIndex);
                if (selectedRangeId != -1 && MeasurementRanges.ContainsKey(selectedRangeId))
                {
                    _nagyResistanceRange = MeasurementRanges[selectedRangeId];
                }
            }
        }

        // Only sheet resistance entries are converted; the first distance entry, if any, is passed
        // along for the distance correction.
        protected override void ApplyResistanceUnit(ChannelScan resistanceResult)
        {
            // At this time this filters out alien results (i.e. the distance).
            ResistanceChannelData[] resistanceValues = resistanceResult.GetResistanceChannelDataArray()
                .Where(rv => rv.NumericalMeasurementType == NumericalMeasurementType.SheetResistance).ToArray();
            ResistanceChannelData distanceValue = resistanceResult.GetResistanceChannelDataArray()
                .FirstOrDefault(rv => rv.NumericalMeasurementType == NumericalMeasurementType.Distance);

            foreach (ResistanceChannelData resistanceValue in resistanceValues)
            {
                resistanceValue.SetResistanceValue(
                    ConvertToOutputResultUnit(resistanceValue.Data, resistanceResult, distanceValue));
            }
        }

        // The steps run in this order: Siemens zero offset, Ohm/Siemens inversion, range limits,
        // distance correction. Example with no range set: a native 50 in MilliOhms with
        // MilliSiemens output becomes 1 / (50 × 0.001) / 0.001 = 20000. Siemens output above the
        // range's SiemensRangeStart is capped there and a value of 0 or below becomes 0, with the
        // scan still valid; Ohm output outside OhmRangeStart..OhmRangeEnd is replaced by
        // OhmOverflow and invalidates the scan.
        private double ConvertToOutputResultUnit(double deviceNativeResistanceValue, ChannelScan channelScan, ResistanceChannelData distanceValue)
        {
            double outputValue = deviceNativeResistanceValue;
            // 1. Subtract Value Zero for Siemens because Siemens cannot output Zero-Value.
            if (DeviceNativeResultUnitIsSiemens())
            {
                // Zero-Offset is directly subtracted from value in Siemens unit as it is the unit that cannot output Zero
                // Ohm can output zero, so subtracting would not be correct.
                if (TriggerMode == TriggerMode.PlaterecognitionWithInterval || TriggerMode == TriggerMode.PlaterecognitionWithHardwareTrigger)
                {
                    // Applied only in plate recognition modes, where _currentZeroValue comes from
                    // the gap readings; in other modes the value passes unchanged.
                    outputValue -= _currentZeroValue;
                }
            }
            // If the output unit is unequal to device result unit, i.e.
            // if the device fires Ohm as result unit, but Siemens is specified as output unit,
            // then perform inverse-conversion.
            if (DeviceNativeResultNotEqualToOutputResultUnit())
            {
                // Indirect conversion. First convert to basic SI unit (Siemens or Ohm),
                // then convert to output unit:
                outputValue = 1.0 / (outputValue * GetInputSiFactor()) / GetOutputSiFactor();
            }

            if (_nagyResistanceRange != null)
            {
                if (DeviceOutputResultUnitIsSiemens())
                {
                    double siemens = _nagyResistanceRange.SiemensRangeStart;
                    if (outputValue > siemens)
                    {
                        outputValue = siemens;
                    }

                    if (outputValue <= 0)
                    {
                        outputValue = 0.0;
                    }
                }
                
                if (DeviceOutputResultUnitIsOhm())
                {
                    if (outputValue > _nagyResistanceRange.OhmRangeEnd
                        || outputValue < _nagyResistanceRange.OhmRangeStart)
                    {
                        outputValue = _nagyResistanceRange.OhmOverflow;
                        channelScan.Validity = ScanValidity.Invalid;
                    }
                }
            }
            // The correction needs a loaded matrix and a scan that is still valid. An external
            // glass thickness above 0 takes precedence over the measured distance, and without
            // either the value passes through.
            if (_distanceCorrectionMatrix != null && channelScan.Validity != ScanValidity.Invalid)
            {
                double glassThickness = GlassThicknessFromExternalSource;
                if (glassThickness > 0)
                {
                    outputValue = NagyCorrectionInterpolation.GetCorrectedResult(_distanceCorrectionMatrix,
                        glassThickness, outputValue);
                }
                else if (distanceValue != null)
                {
                    outputValue = NagyCorrectionInterpolation.GetCorrectedResult(_distanceCorrectionMatrix,
                        distanceValue.Data, outputValue);
                }
            }
            return outputValue;
        }

        // The maximum is the range's SiemensRangeStart for sheet resistance detection with Siemens
        // output, otherwise the gap distance. The delta is MeasBoxHeight divided by 100, times
        // that maximum: a height of 1 with the default 31 gives 0.31. The threshold lies
        // MeasBoxGap percent below the maximum. When neither source applies it throws, and
        // PrepareStart lets the exception through.
        private void DetermineMeasBoxLimitsForPlateRecognition()
        {
            double maximumPossibleValue;
            if (PlateRecognitionMeasurementType == NumericalMeasurementType.SheetResistance
                && DeviceOutputResultUnitIsSiemens() && _nagyResistanceRange != null)
            {
                maximumPossibleValue = _nagyResistanceRange.SiemensRangeStart;
            }
            else if (GetNumericalMeasurementTypeForEdgeDetection() == NumericalMeasurementType.Distance && DistanceChannelIndex != -1)
            {
                maximumPossibleValue = MaximumDistanceValueInGap;
            }
            else
            {
                throw new InvalidOperationException("Could not determine valid maximum value for edge detection.");
            }
            _measBoxDelta = MeasBoxHeight * maximumPossibleValue / 100;
            _measBoxThreshold = (1 - (MeasBoxGap / 100)) * maximumPossibleValue;
        }

        private static NumericalMeasurementType GetNumericalMeasurementTypeForEdgeDetection()
        {
            return NumericalMeasurementType.Distance;
        }

        // Box limits are computed only for interval plate recognition. Both windows are emptied at
        // every start, so scans from an earlier run cannot count toward the next edge.
        protected override void PrepareStart()
        {
            if (TriggerMode == TriggerMode.PlaterecognitionWithInterval)
            {
                DetermineMeasBoxLimitsForPlateRecognition();
            }
            _detectionWindow.Clear();
            _gapReadings.Clear();
        }

        // Interval plate recognition replaces the base handling, and the returned value is the
        // sleep time for that mode.
        protected override int ProcessChannelScan(ChannelScan channelScan, uint requestedCycleCount)
        {
            if (TriggerMode == TriggerMode.PlaterecognitionWithInterval)
            {
                return ProcessChannelScanInEdgeDetectionMode(channelScan, requestedCycleCount);
            }
            return base.ProcessChannelScan(channelScan, requestedCycleCount);
        }

        // Returns 1 when every window value lies beyond the threshold in the sample direction, 2
        // when at least one does not, and 0 for any other measurement type. For distance, a sample
        // is present when all values are smaller than the threshold.
        private int CheckThresholdInDetectionWindow(IEnumerable<NumericalChannelData> values)
        {
            if (PlateRecognitionMeasurementType == NumericalMeasurementType.Distance)
            {
                // Sample is present when all values in the measurement box are below the threshold.
                if (!values.All(v => v.Data < _measBoxThreshold))
                {
                    return 2;
                }
                return 1;
            }
            if (PlateRecognitionMeasurementType == NumericalMeasurementType.SheetResistance)
            {
                // Sample is present when all values in the measurement box are above the threshold.
                if (!values.All(v => v.Data > _measBoxThreshold))
                {
                    return 2;
                }
                return 1;
            }
            return 0;
        }

        // Keeps a sliding window of the last MeasBoxWidth scans and reports 0 until the window is
        // full. Each scan contributes its first entry of PlateRecognitionMeasurementType, and a
        // window whose peak-to-peak spread exceeds _measBoxDelta counts as unstable and reports 0.
        // A scan without that entry makes First throw, which is logged and also reported as 0.
        private int GetCurrentEdgeDetectionState(ChannelScan channelScan)
        {
            try
            {
                _detectionWindow.Enqueue(channelScan);
                if (_detectionWindow.Count > MeasBoxWidth)
                {
                    _detectionWindow.Dequeue();
                }
                if (_detectionWindow.Count < MeasBoxWidth)
                {
                    return 0;
                }

                List<NumericalChannelData> values = _detectionWindow.Select(cs =>
                        cs.GetNumericalChannelDataArray().First(ns => ns.NumericalMeasurementType == PlateRecognitionMeasurementType))
                    .ToList();

                if (GetDetectionWindowDelta(values) > _measBoxDelta)
                {
                    // too unstable result, ignore
                    return 0;
                }
                return CheckThresholdInDetectionWindow(values);
            }
            catch (Exception e)
            {
                Logger.Error(Name, "Exception in GetCurrentEdgeDetectionState()" + e.Message);
                return 0;
            }
        }
        
        // Called for each scan in interval plate recognition. The previous and new states are
        // compared, so the glass and gap events fire once per transition instead of on every scan.
        // Example: states 2, 0, 1, 1 fire the gap event on the first scan and the glass event on
        // the third, and the state-0 scan in between emits nothing.
        private int ProcessChannelScanInEdgeDetectionMode(ChannelScan channelScan, uint requestedCycleCount)
        {
            // temporarily store previous edge detection state
            _lastEdgeDetectionstate = _currentEdgeDetectionState;
            _currentEdgeDetectionState = GetCurrentEdgeDetectionState(channelScan);

            // determine edge detection state
            switch (_currentEdgeDetectionState)
            {
                case 1:
                    // 1. Non-trivial case: Glass was just detected.
                    //    Start sampling, but firstly, call Edge Detection and
                    //    provide filled edge detection window for interpolation to correct time.
                    if (_lastEdgeDetectionstate != 1)
                    {
                        InvokeGlassDetectedEvent(new GlassOrGapDetectedEventArgs(channelScan.GetOldestTimestamp()));
                        _measCountInEdgeDetectionMode = 0;
                        // The edge is dated at the oldest scan in the window, so the first sample
                        // falls SafetyMs after that scan.
                        _timestampEdgeDetected = _detectionWindow.Min(cs => cs.GetOldestTimestamp());

                        // prepare sample time for first sample, duration below will prepare next sample.
                        _timestampNextSample =
                            _timestampEdgeDetected.AddMilliseconds(SafetyMs);

                        // determine zero offset for Siemens
                        if (DeviceNativeResultUnitIsSiemens() && _gapReadings.Count > 0)
                        {
                            // The Siemens zero offset is the mean sheet resistance of the buffered
                            // gap scans; with no gap scans the old offset stays.
                            _currentZeroValue = _gapReadings.Average(gr =>
                                gr.GetResistanceChannelDataArray()
                                    .First(rd =>
                                        rd.NumericalMeasurementType == NumericalMeasurementType.SheetResistance)
                                    .Data);
                        }
                        // Emits the window scans that already lie at or past the first sample time
                        // and advances _timestampNextSample, so the scans collected in the box
                        // before detection also yield samples.
                        FireResultsFromDetectionWindow();
                    }

                    // 1.1. After Edge detection, take samples and measure
                    //      Sample Acquisition.
                    if (_timestampNextSample <= channelScan.GetOldestTimestamp())
                    {
                        // A requested count of 0 means no limit; otherwise sampling stops after
                        // that many samples per edge, counting those from the window, while the
                        // state stays 1.
                        if (_measCountInEdgeDetectionMode < requestedCycleCount || requestedCycleCount == 0)
                        {
                            var cs1 = _detectionWindow.ElementAt(_detectionWindow.Count - 2);
                            var cs2 = _detectionWindow.ElementAt(_detectionWindow.Count - 1);
                            // Converts and publishes a new scan built by CloneScan instead of the
                            // scan stored in the window.
                            var interpolatedValue = CloneScan(GetInterpolatedValueFromDetectionWindow(_timestampNextSample, cs1, cs2));
                            ApplyResistanceUnit(interpolatedValue);
                            InvokeDataReadEvent(interpolatedValue);
                            _measCountInEdgeDetectionMode++;
                            // The next due time advances from the planned time, not from the scan
                            // time, so the spacing does not drift; when scans arrive more slowly
                            // than StreamIntervalMs, at most one sample is emitted per scan.
                            _timestampNextSample = _timestampNextSample.AddMilliseconds(StreamIntervalMs);
                        }
                    }
                    break;
                case 2:
                    // 2. Non-trivial case: Gap was just detected.
                    //    Start gap reading acquisition for later use with the edge detection.
                    if (_lastEdgeDetectionstate != 2)
                    {
                        InvokeGapDetectedEvent(new GlassOrGapDetectedEventArgs(channelScan.GetOldestTimestamp()));
                        // A new gap restarts the gap buffer, so the next zero offset uses only
                        // readings from this gap.
                        _gapReadings.Clear();
                        _gapReadings.Enqueue(channelScan);
                        _timestampEdgeDetected = DateTime.MaxValue;
                    }
                    break;
                default:
                    // 3. Glass or gap changed/not conditional state: Do not measure due to possible movement while changing object.
                    break;
            }
            // Every scan in the gap state is buffered, keeping at most 20.
            if (_currentEdgeDetectionState == 2)
            {
                _gapReadings.Enqueue(channelScan);
                if (_gapReadings.Count > 20)
                {
                    _gapReadings.Dequeue();
                }
            }
            return SleepTimeForEdgeDetectionInRespectToMeasurementDuration();
        }

        // Builds a new scan with this unit's id and name from a Clone of each entry returned by
        // GetResistanceChannelDataArray, so the published scan is a separate ChannelScan object.
        private ChannelScan CloneScan(ChannelScan scan)
        {
            var channelData = new List<IChannelData>();
            foreach (var item in scan.GetResistanceChannelDataArray())
            {
                channelData.Add(item.Clone(item.Data, item.TimeStamp));
            }
            return new ChannelScan(this.UniqueID, this.Name, channelData);
        }

        private ChannelScan GetInterpolatedValueFromDetectionWindow(DateTime timestamp, ChannelScan cs1, ChannelScan cs2)
        {
            return cs2;
        }

        // Channels with a measurement duration above 10, such as RS232 at 200, get no extra sleep;
        // faster channels sleep 10.
        private int SleepTimeForEdgeDetectionInRespectToMeasurementDuration()
        {
            return (MeasurementDurationMs > 10) ? 0 : 10;
        }
        // Walks the window from oldest to newest and emits each scan at or after the next sample
        // time, pairing it with the scan before it; the first scan has no partner and is emitted
        // as it is. Each emission counts toward the cycle count and moves the next sample time on
        // by StreamIntervalMs.
        private void FireResultsFromDetectionWindow()
        {
            ChannelScan prev = null;
            foreach (var cs in _detectionWindow)
            {
                var prevPrev = prev;
                prev = cs;
                if (cs.GetOldestTimestamp() >= _timestampNextSample)
                {
                    var result = CloneScan(prevPrev == null ? cs : GetInterpolatedValueFromDetectionWindow(_timestampNextSample, prevPrev, prev));
                    _measCountInEdgeDetectionMode++;
                    ApplyResistanceUnit(result);
                    InvokeDataReadEvent(result);
                    _timestampNextSample = _timestampNextSample.AddMilliseconds(StreamIntervalMs);  // For usage in generation of next sample time.
                }
            }
        }

        /// <summary>
        /// This method computes the peak-to-peak values of a collection of double values.
        /// </summary>
        /// <param name="values">Values arranged in a collection.</param>
        /// <returns>Peak-to-peak value, i.e. the absolute difference between the largest and smallest value.</returns>
        private static double GetDetectionWindowDelta(IEnumerable<NumericalChannelData> values)
        {
            // Starting from the extremes means any real value replaces them; an empty collection
            // yields positive infinity, which exceeds any _measBoxDelta.
            double minValue = double.MaxValue;
            double maxValue = double.MinValue;
            foreach(var value in values)
            {
                if (value.Data < minValue)
                {
                    minValue = value.Data;
                }
                if (value.Data > maxValue)
                {
                    maxValue = value.Data;
                }
            }
            return System.Math.Abs(maxValue - minValue);
        }

        // Returns the factor that turns a native value into base Ohm or Siemens. The detected
        // range's unit is checked first, then the configured native unit: a native OhmsPerSquare
        // value with a range reporting MilliOhms is scaled by 0.001. Without a range only
        // MilliOhms and MilliSiemens give 0.001, and every other unit gives 1.
        private double GetInputSiFactor()
        {
            if (_nagyResistanceRange != null && (DeviceNativeResultUnitIsOhm() && _nagyResistanceRange.OhmResistanceResultUnit == ResistanceResultUnit.MilliOhms))
            {
                return 0.001;
            }
            if (_nagyResistanceRange != null && (DeviceNativeResultUnitIsSiemens() && _nagyResistanceRange.SiemensResistanceResultUnit == ResistanceResultUnit.MilliSiemens))
            {
                return 0.001;
            }
           
            if (DeviceNativeResultUnit == ResistanceResultUnit.MilliOhms)
            {
                return 0.001;
            }
            if (DeviceNativeResultUnit == ResistanceResultUnit.MilliSiemens)
            {
                return 0.001;
            }
            return 1.0;
        }

        // Divides a base Ohm or Siemens value back into the output unit; only the milli units
        // differ from 1.
        private double GetOutputSiFactor()
        {
            if (OutputResistanceResultUnit == ResistanceResultUnit.MilliOhms)
            {
                return 0.001;
            }
            if (OutputResistanceResultUnit == ResistanceResultUnit.MilliSiemens)
            {
                return 0.001;
            }
            return 1.0;
        }
		
        #region DeviceUnitMethods

        // True only when the native and output units belong to different families, Ohm versus
        // Siemens; this is the only case in which ConvertToOutputResultUnit inverts the value.
        private bool DeviceNativeResultNotEqualToOutputResultUnit()
        {
            return
                (DeviceNativeResultUnitIsSiemens() && DeviceOutputResultUnitIsOhm()) ||
                (DeviceNativeResultUnitIsOhm() && DeviceOutputResultUnitIsSiemens());
        }

        private bool DeviceNativeResultUnitIsOhm()
        {
            return DeviceNativeResultUnit == ResistanceResultUnit.OhmsPerSquare ||
                   DeviceNativeResultUnit == ResistanceResultUnit.MilliOhms;
        }

        private bool DeviceNativeResultUnitIsSiemens()
        {
            return DeviceNativeResultUnit == ResistanceResultUnit.Siemens ||
                   DeviceNativeResultUnit == ResistanceResultUnit.MilliSiemens;
        }

        private bool DeviceOutputResultUnitIsOhm()
        {
            return OutputResistanceResultUnit == ResistanceResultUnit.OhmsPerSquare ||
                   OutputResistanceResultUnit == ResistanceResultUnit.MilliOhms;
        }

        private bool DeviceOutputResultUnitIsSiemens()
        {
            return OutputResistanceResultUnit == ResistanceResultUnit.Siemens ||
                   OutputResistanceResultUnit == ResistanceResultUnit.MilliSiemens;
        }
        #endregion

        #region RangeMeasurement
        // Maps the range ids returned by DetermineDeviceMeasuringRangeForHeadWithIndex to
        // NagyResistanceRange entries; an id not listed leaves the range unset. Dictionary Add
        // throws on a repeated key, so each id may appear only once.
        private static void BuildKnownMeasurementRanges()
        {
            MeasurementRanges.Add(0, new NagyResistanceRange(100, ResistanceResultUnit.MilliOhms, 95.1, 4000, 9999.9, 9999.9,
                10.515, ResistanceResultUnit.Siemens));
            MeasurementRanges.Add(2, new NagyResistanceRange(0.5, ResistanceResultUnit.OhmsPerSquare, 0.476, 20, 49.999, 99.999, 2.1008,
                ResistanceResultUnit.Siemens));
            MeasurementRanges.Add(4, new NagyResistanceRange(2, ResistanceResultUnit.OhmsPerSquare, 1.9, 80, 199.99, 999.99, 526.32,
                ResistanceResultUnit.MilliSiemens));
            MeasurementRanges.Add(6, new NagyResistanceRange(10, ResistanceResultUnit.OhmsPerSquare, 9.51, 400, 999.99, 999.99, 105.15,
                ResistanceResultUnit.MilliSiemens));
            MeasurementRanges.Add(8, new NagyResistanceRange(10, ResistanceResultUnit.MilliOhms, 9.51, 400, 999.99, 999.99, 105.15,
                ResistanceResultUnit.Siemens));
            MeasurementRanges.Add(10, new NagyResistanceRange(5, ResistanceResultUnit.MilliOhms, 4.76, 200, 499.99, 999.99, 210.08,
                ResistanceResultUnit.Siemens));
            MeasurementRanges.Add(12, new NagyResistanceRange(20, ResistanceResultUnit.OhmsPerSquare, 19, 800, 1999.9, 9999.9, 52.632,
                ResistanceResultUnit.MilliSiemens));
            MeasurementRanges.Add(14, new NagyResistanceRange(0.5, ResistanceResultUnit.MilliOhms, 0.476, 20, 49.999, 99.999, 52.632,
                ResistanceResultUnit.MilliSiemens));
            MeasurementRanges.Add(16, new NagyResistanceRange(50, ResistanceResultUnit.MilliOhms, 47.6, 2000, 4999.9, 9999.9, 21.008,
                ResistanceResultUnit.Siemens));
            MeasurementRanges.Add(18, new NagyResistanceRange(2, ResistanceResultUnit.MilliOhms, 1.9, 80, 1999.9, 999.99, 526.32,
                ResistanceResultUnit.Siemens));
            MeasurementRanges.Add(20, new NagyResistanceRange(1, ResistanceResultUnit.OhmsPerSquare, 0.951, 40, 99.999, 99.999, 1.0515,
                ResistanceResultUnit.Siemens));
            MeasurementRanges.Add(22, new NagyResistanceRange(0.05, ResistanceResultUnit.MilliOhms, 0.0476, 4.9999, 4.9999, 9.9999,
                21008, ResistanceResultUnit.Siemens));
            MeasurementRanges.Add(24, new NagyResistanceRange(20, ResistanceResultUnit.MilliOhms, 19, 800, 1999.9, 9999.9, 52.632,
                ResistanceResultUnit.Siemens));
            MeasurementRanges.Add(26, new NagyResistanceRange(0.2, ResistanceResultUnit.OhmsPerSquare, 0.19, 8000, 19.999, 99.999, 5.2632,
                ResistanceResultUnit.Siemens));
            MeasurementRanges.Add(28, new NagyResistanceRange(5, ResistanceResultUnit.OhmsPerSquare, 4.76, 200, 499.99, 999.99, 210.08,
                ResistanceResultUnit.MilliSiemens));
        }

        #endregion

        //copy the property values via reflection(specific to this measurement unit)
        public override UnitParameter GetUnitParameter()
        {
            // Adds a distance result channel parameter only for a distance index above 0, then
            // copies this unit's properties onto the parameter object.
            var param = base.GetUnitParameter();

            if (DistanceChannelIndex > 0)
            {
                param.ChannelParameters.Add(new ResistanceResultChannelParameter(DistanceResultChannelName, NumericalMeasurementType.Distance));
            }

            // Specialization of unit.
            this.CopyPropertiesByReflectionTo(param, true);
            return param;
        }

        // Updates the configuration entries from the current settings. The plate recognition
        // entries depend on SupportsPlateRecognition, distance validation needs a distance index
        // above 0 (and the limits also need ValidateDistance), and the R-Zero entries need an
        // extended NAGY channel. Always returns true.
        public override bool RefreshConfigurationProperties()
        {
            base.RefreshConfigurationProperties();
            var props = ((IComposable)this).ComposableProperties;
            if (!SupportsPlateRecognition)
            {
                ChangeConfigurationProperty(props.FirstOrDefault(p => p.Name == nameof(PlateRecognitionMeasurementType)), true);
                ChangeConfigurationProperty(props.FirstOrDefault(p => p.Name == "ExpectedSampleDistanceValueMm"), true);
            }
            else
            {
                ChangeConfigurationProperty(props.FirstOrDefault(p => p.Name == nameof(PlateRecognitionMeasurementType)), false, true);
                ChangeConfigurationProperty(props.FirstOrDefault(p => p.Name == "ExpectedSampleDistanceValueMm"), false, true);
            }
            ShowConfigurationProperty(props, nameof(ValidateDistance), DistanceChannelIndex > 0);
            ShowConfigurationProperty(props, nameof(DistanceLowerWarningLimit), DistanceChannelIndex > 0 && ValidateDistance);
            ShowConfigurationProperty(props, nameof(DistanceUpperWarningLimit), DistanceChannelIndex > 0 && ValidateDistance);
            var unitSupportsRZero = MeasurementChannel is IExtendedNagyInputChannel;
            ShowConfigurationProperty(props, nameof(RZeroDurationInMin), UseRZeroReferencing && unitSupportsRZero);
            ShowConfigurationProperty(props, nameof(UseRZeroReferencing),unitSupportsRZero);
            return true;
        }

        #region ISupportUserCalibration

        // CanExecute is false before initialization and while a calibration is running.
        public UserCalibrationInfo GetUserCalibrationInfo()
        {
            return new UserCalibrationInfo
            {
                CanExecute = IsInitialized && !_isExecutingUserCalibration,
                LastExecutionTime = UserCalibrationTimestamp,
                State = UserCalibrationState
            };
        }

        // Runs an interactive sequence. The user confirms and the zero is performed, then chooses
        // NAGY standard (button 0, distance compensation on), custom sample (button 1, off) or
        // cancel (button 2). After the standard's value is obtained, the unit calibrates, reads
        // ten times and restores the previous distance compensation. A cancel or non-numeric input
        // returns without updating the timestamp or state, a missing input request manager returns
        // silently, and the finally block always clears the running flag.
        public void ExecuteUserCalibration()
        {
            _isExecutingUserCalibration = true;
            try
            {
                var inputRequestManager = ServiceLocator.TryGet<IInputRequestManager>();
                if (inputRequestManager == null)
                    return;
                var nagyChannel = (INagyInputChannel)this.MeasurementChannel;
                var nagyIndex = (int)this.ChannelIndex + 1;
                var zeroRequest =
                    inputRequestManager.RequestAndWaitForResponse(new DialogRequest(null,
                        new LocalizableText("TITLE_RESISTANCE_MINIMUM"),
                        new LocalizableText("MESSAGE_REFERENCE_RESISTANCE_MINIMUM_MANUAL {0}", Name)));
                if (zeroRequest.IsCancelled)
                {
                    return;
                }
                // The zero shares the read lock, so it cannot interleave with a running read.
                lock (NagyReadLock)
                {
                    nagyChannel.DoZeroCalibration((uint)nagyIndex);
                }

                LastZeroMeasurement = CalrefenDateTime.UtcNow;

                // ask for what the user is referencing
                var nagyStandardResponse = (DialogResponse)inputRequestManager.RequestAndWaitForResponse(
                    new DialogRequest(null, "TITLE_USER_CALIBRATION_PLACE_STANDARD".ToLocalizableText(),
                        "MESSAGE_USER_CALIBRATION_PLACE_STANDARD".ToLocalizableText(),
                        InputRequestScope.Popup,
                        "CALIBRATION_ON_NAGY_STANDARD_BUTTON_LABEL".ToLocalizableText(),
                        "CALIBRATION_ON_CUSTOM_SAMPLE_BUTTON_LABEL".ToLocalizableText(),
                        "Cancel".ToLocalizableText()));

                if (nagyStandardResponse.ButtonIndex == 2)
                {
                    return;
                }
                // Only the first button enables distance compensation; the custom sample choice
                // calibrates with it off.
                bool enableDistanceCompensation = nagyStandardResponse.ButtonIndex == 0;
                var sampleResistanceValue = CalibrationSampleResistance;
                if (sampleResistanceValue == null)
                {
                    var vals = new InputResultDescriptionCollection
                    {
                        new InputResultDescription(
                            "CalibrationSampleResistance_Name".ToLocalizableText(), InputResultType.Numerical, Guid.NewGuid())
                    };
                    var response = (InputDialogResponse)inputRequestManager.RequestAndWaitForResponse(
                        new InputDialogRequest(null, "TITLE_USER_CALIBRATION_ENTER_STANDARD_RESISTANCE".ToLocalizableText(),
                            "MESSAGE_USER_CALIBRATION_ENTER_STANDARD_RESISTANCE".ToLocalizableText(),
                            vals, InputRequestScope.Popup));
                    if (response.IsCancelled)
                    {
                        return;
                    }
                    var only = response.Inputs.First();
                    // Input that is not a double ends the sequence before the device calibration
                    // is touched.
                    if (only.Value is double)
                    {
                        sampleResistanceValue = (double)only.Value;
                    }
                    else
                    {
                        return;
                    }
                }
                // The previous compensation state is kept so it can be restored after the
                // calibration reads.
                var distCompBefore = nagyChannel.IsDistanceCompensationEnabled;

                // correct distance compensation if requested
                nagyChannel.SetDistanceCompensationEnabled(enableDistanceCompensation);

                // The old calibration is reset before the new standard value is written together
                // with the resistance digit count.
                nagyChannel.ResetResistanceCalibration(nagyIndex);
                nagyChannel.SetResistanceCalibration(sampleResistanceValue.Value,
                    nagyIndex, NumberOfDigitsResistance);
                // Leave some time for instrument to adopt
                var scan = Read();
                // Ten reads in total; only the last scan is kept.
                for (int passes = 0; passes < 9; passes++)
                {
                    scan = Read();
                }
                var refValue = scan.GetNumericalChannelDataArray()
                    .FirstOrDefault(x => x.NumericalMeasurementType == NumericalMeasurementType.SheetResistance)?
                    .Data;

                nagyChannel.SetDistanceCompensationEnabled(distCompBefore);
                UserCalibrationTimestamp = CalrefenDateTime.UtcNow;
                UserCalibrationState = UserCalibrationState.Ok;

                // confirm calibration done
                inputRequestManager.RequestAndWaitForResponse(
                    new DialogRequest(null, "TITLE_USER_CALIBRATION_REMOVE_STANDARD".ToLocalizableText(),
                        "MESSAGE_USER_CALIBRATION_REMOVE_STANDARD".ToLocalizableText())
                    { ShowCancelButton = false });
            }
            finally
            {
                _isExecutingUserCalibration = false;
            }
        }

        // Runs the calibration from the action menu and returns a success result once the sequence
        // ends, including its early exits.
        [ComposableAction("ExecuteUserCalibration", "://L/SUser calibration", "", InInitializedStateOnly = true)]
        public IComposableActionResult ExecuteUserCalibrationAsComposableAction()
        {
            ExecuteUserCalibration();
            return new ComposableActionResult(true, null, null, true, null);
        }

        // Refuses with its own localized error when the firmware lacks R-Zero, when R-Zero
        // referencing is off, or when the channel lacks the extended interface. Otherwise it runs
        // R-Zero under the read lock and returns a log with the status before and after, the local
        // start time and the duration in milliseconds.
        [ComposableAction("RZERO", "://L/SNAGY_RZERO_EXECUTE", "", InInitializedStateOnly = true)]
        public IComposableActionResult RZeroAsComposableAction()
        {
            if (!SupportsRZero)
            {
                return new ComposableActionResult(false, "ERR_NAGY_RZERO".Localize(), null, false, null);
            }
            if (!UseRZeroReferencing)
            {
                return new ComposableActionResult(false, "ERR_NAGY_RZERO_DISABLED".Localize(), null, false, null);
            }

            if (MeasurementChannel is IExtendedNagyInputChannel nagyChannel)
            {
                lock (NagyReadLock)
                {
                    var nagyHeadId = ChannelIndex + 1;

                    var messageLog = "old:\t" + nagyChannel.GetRZeroStatus(nagyHeadId);
                    var startTime = CalrefenDateTime.Now;
                    // The stopwatch times only the R-Zero call, not the status queries around it.
                    var stopWatch = new Stopwatch();
                    stopWatch.Start();
                    nagyChannel.DoRZeroCalibration(nagyHeadId);
                    var duration = stopWatch.ElapsedMilliseconds;
                    var dateAsString = $"{startTime:yyyy/MM/dd-HH:mm:ss}: {duration} ms";

                    messageLog += Environment.NewLine;
                    messageLog += "new:\t" + nagyChannel.GetRZeroStatus(nagyHeadId);
                    messageLog += Environment.NewLine;
                    messageLog += "(adr, reading, zero, 4 buckets)";
                    messageLog += Environment.NewLine;
                    messageLog += dateAsString;
                    return new ComposableActionResult(true, "NAGY_RZERO_COMPLETED".Localize(), messageLog, false, null);
                }
            }
            return new ComposableActionResult(false, "ERR_NAGY_RZERO_WRONG_INTERFACE".Localize(), null, false, null);
        }

        #endregion
    }
}
