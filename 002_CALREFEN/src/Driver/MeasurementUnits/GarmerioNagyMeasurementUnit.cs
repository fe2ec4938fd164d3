using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using OfficeOpenXml;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver.Collections;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Nagy;
using CALREFEN.Math.Interpolation;
using CALREFEN.Properties;

namespace CALREFEN.Driver.MeasurementUnits;

/// <summary> The GarmerioNAGYMU-Class built on top of the GarmerioResistanceMeasurementUnit class. </summary>
[ComposableType(ComposableKind.MeasurementUnit, "Garmerio NAGY Measurement Unit", "PelbeVel NAGY Measurement Unit", CompatibleNames = ["Garmerio NAGY Measurement Unit", "PelbeVel NAGY Measurement Unit"])]
public class GarmerioNagyMeasurementUnit : GarmerioResistanceMeasurementUnit
{
    /// <summary> A queue to store items of scans for detecting glasses. </summary>
    private readonly Queue<ChannelScan> _detectionWindow = new();

    /// <summary> A queue to store the scans read in the gap. </summary>
    private readonly Queue<ChannelScan> _gapReadings = new();

    /// <summary> The nagy resistance range. </summary>
    private NagyResistanceRange _nagyResistanceRange;

    /// <summary> The current zero value. (used in conductive siemens mode) </summary>
    private double _currentZeroValue;

    /// <summary> The measurement box area from delta minimum up to delta maximum. </summary>
    private double _measBoxDelta;

    /// <summary> The measurement box area from minimum value threshold up to maximum value threshold. </summary>
    private double _measBoxThreshold;

    /// <summary> The current edge detection state. Determined edge detection states: 0: off, 1: on, 2: gap. Must be an integer value to be secure against multithreaded access. </summary>
    private int _currentEdgeDetectionState;

    /// <summary> State of the last edge detection. Determined edge detection states: 0: off, 1: on, 2: gap. Must be an integer value to be secure against multithreaded access. </summary>
    private int _lastEdgeDetectionstate;

    /// <summary> Timestamp of next sample when edge has been detected. </summary>
    private DateTime _timestampNextSample;

    /// <summary> Number of measured results in the edge detection mode. </summary>
    private uint _measCountInEdgeDetectionMode;

    /// <summary> A flag to determine whether the initial distance compensation setting has been completed. </summary>
    private bool _initialDistanceCompensationSet;

    /// <summary> Two-dimensional matrix for correcting the distance value. Read out in function PostSubcomponentsInit(). </summary>
    private double[][] _distanceCorrectionMatrix;

    /// <summary> Timestamp when the edge has been detected. Should be set to the beginning of the plate. </summary>
    private DateTime _timestampEdgeDetected = DateTime.MaxValue;

    /// <summary> Gets or sets the expected numerical measurement type for plate recognition. </summary>
    /// <value> The plate recognition measurement type. </value>
    [Property(nameof(PlateRecognitionMeasurementType), "Detection Mode", "Plate Recognition", "PlateRecognitionMeasurementTypeDescription", NumericalMeasurementType.Distance, -100, 100, SortOrder = 3010, EditorType = EditorType.FilteredAvailableValueList,
        AvailableValues = [NumericalMeasurementType.Distance, NumericalMeasurementType.SheetResistance])]
    public NumericalMeasurementType PlateRecognitionMeasurementType { get; set; }

    /// <summary> Gets or sets the expected value in millimeters when no glass is present. </summary>
    /// <value> The maximum distance value. </value>
    [Property("ExpectedSampleDistanceValueMm", "Gap Distance [mm]", "Plate Recognition", "Defines the distance value in mm when no material is present.", 31.0, 0, 100, SortOrder = 3020)]
    public double MaximumDistanceValueInGap { get; set; }

    /// <summary> Gets a value indicating whether this unit is in simulation mode. </summary>
    /// <value> true if this unit is in simulation mode. </value>
    public override bool IsSimulated
    {
        get
        {
            if (!IsInitialized)
            {
                return false;
            }
            var inputChannels = AllComposables().OfType<INagyInputChannel>();
            return inputChannels.Any() && inputChannels.All(m => m is NagyChannelSimulation);
        }
    }

    /// <summary> Gets or sets the value indicating that device specific internal parameters for distance compensation (deprecated). </summary>
    /// <value> true if these values are set. </value>
    public override bool IsDistanceCompensationEnabled
    {
        get
        {
            if (!IsInitialized)
            {
                return false;
            }
            return ((INagyInputChannel)MeasurementChannel).IsDistanceCompensationEnabled;
        }
        set => MeasurementParameter["DistanceCompensation"].Value = value;
    }

    /// <summary> Gets or sets the value indicating that the distance compensation matrix shall be used to calculate distance-corrected resistance results. </summary>
    /// <value> true if to use distance compensation. </value>
    [Property(nameof(UseDistanceCompensation), "Use Distance Compensation", "General", "Enabled or disabled the distance compensation if applicable.", true, SortOrder = 12)]
    public bool UseDistanceCompensation { get; set; }

    /// <summary> Gets or sets the distance correction file. </summary>
    /// <value> The distance correction file. </value>
    [Property(nameof(DistanceCorrectionFile), nameof(DistanceCorrectionFile), "General", "DistanceCorrectionFileDescription", SortOrder = 13, EditorType = EditorType.DataFile,
            FileExtensions = ["Excel Files", "xlsx"])]
    public NamedByteData DistanceCorrectionFile { get; set; }

    /// <summary> Gets or sets the distance measurement result name. </summary>
    /// <value> The distance result channel name. </value>
    [Property(nameof(DistanceResultChannelName), "Distance Result Channel Name", "General", "The name of the result channel for distance values (if valid for this unit).", "Distance", SortOrder = 14)]
    public string DistanceResultChannelName { get; set; }

    /// <summary> Gets or sets the number of digits resistance. </summary>
    /// <value> The number of digits resistance. </value>
    [Property("noOfDigits", "Resistance Digits", "Resistance Channel", "Resistance.Digits.Description", 3, SortOrder = 21)]
    public int NumberOfDigitsResistance { get; set; }

    /// <summary> Gets or sets the number of digits distance. </summary>
    /// <value> The number of digits distance. </value>
    [Property("noOfDigitsDis", "Distance Digits", "Distance Channel", "Distance.Digits.Description", 1, SortOrder = 26)]
    public int NumberOfDigitsDistance { get; set; }

    /// <summary> Gets or sets the distance index of the NAGY channel indicating whether and which distance channel to use. </summary>
    /// <value> The index of the distance channel. Zero value means unused. -1 for not available for NAGY. </value>
    [Property(nameof(DistanceChannelIndex), "Distance Channel Index", "Distance Channel", "Selects the associated distance channel of the NAGY device. Set to -1 if no distance channel is available.", 1, -1, 25, SortOrder = 1001)]
    public int DistanceChannelIndex { get; set; }

    /// <summary> Gets or sets a value indicating whether this measurement unit has a glass detector device attached. </summary>
    /// <value> true if this instance has a glass detector, false if not</value>
    [Property(nameof(HasGlassDetector), "Has Glass Detector", "Glass Detector", "Specifies whether the unit has the optional glass detector mounted.", false, SortOrder = 0, IsVisible = false)]
    public bool HasGlassDetector { get; set; }

    /// <summary> Gets or sets the numerical input channels for measuring data. </summary>
    /// <value> The numerical input channels. </value>
    [ComposableLink(ComposableKind.NumericalInputChannel, ["NAGY SRM-50 PB", "NAGY SRM-50 Simulation", "NAGY SRM-50 Serial/Ethernet"], 0, 1, 1)]
    public override IComposableCollection<INumericalInputChannel> NumericalChannels
    {
        get;
        set;
    }

    /// <summary> Gets or sets the channel index of the NAGY channel indicating which resistance to read. </summary>
    /// <value> The channel index. Zero value means invalid. </value>
    [Property(nameof(ChannelIndex), "Resistance Channel Index", "Resistance Channel", "Selects the channel of the NAGY device.", 0u, 0, 20, SortOrder = 1000)]
    public uint ChannelIndex { get; set; }

    /// <summary> Static constructor. </summary>
    static GarmerioNagyMeasurementUnit()
    {
        BuildKnownMeasurementRanges();
    }

    /// <summary> Initializes a new instance of the <see cref="GarmerioNagyMeasurementUnit" /> class. </summary>
    public GarmerioNagyMeasurementUnit()
    {
        Name = "NAGY Measurement Unit";
        AvailableTriggerModes = new TriggerModeCollection(TriggerMode.None, TriggerMode.Software);
        StopReadingTimeout = 1000;
        TriggerMode = TriggerMode.None;
    }

    /// <summary> Performs actions after all subcomponents have been initialized. </summary>
    public override bool PostSubcomponentsInit()
    {
        // The table is read before base initialization, so a bad file stops initialization early.
        // The compensation flag is cleared so that the next parameter apply always pushes the
        // setting to the device.
        ReadDistanceCorrectionMatrix();
        _initialDistanceCompensationSet = false;
        var result = base.PostSubcomponentsInit();
        if (result)
        {
            if (MeasurementChannel is IExtendedNagyInputChannel extendedChannel)
            {
                // The device result unit must be set before the range is queried, so that the
                // range matches the unit in use.
                extendedChannel.SetDeviceResistanceResultUnit(DeviceNativeResultUnit);
                DetermineDeviceMeasuringRange();
            }

            if (MeasurementChannel is INagyInputChannel nagyChannel)
            {
                // Hook handler for distance compensation event from device or when turned on manually.
                nagyChannel.PropertyChanged += OnMeasurementChannelPropertyChanged;
            }
        }
        return result;
    }

    private void ReadDistanceCorrectionMatrix()
    {
        // A missing or empty file leaves the matrix null, and distance correction is then skipped.
        if (DistanceCorrectionFile?.IsEmpty ?? true)
        {
            return;
        }
        try
        {
            using (var excelPackage = new ExcelPackage(DistanceCorrectionFile.GetStream()))
            {
                var worksheet = excelPackage.Workbook.Worksheets.First();
                var cells = worksheet.Cells;

                // The sheet is read from its used range, with one-based cells mapped to zero-based
                // arrays. Empty cells stay 0. A non-numeric cell makes the cast throw, which is
                // reported as a NotInitializedException.
                var columnLength = worksheet.Dimension.Columns;
                var rowLength = worksheet.Dimension.Rows;

                _distanceCorrectionMatrix = new double[rowLength][];
                for (var row = 1; row <= rowLength; row++)
                {
                    _distanceCorrectionMatrix[row - 1] = new double[columnLength];
                    for (var column = 1; column <= columnLength; column++)
                    {
                        if (cells[row, column].Value != null)
                        {
                            _distanceCorrectionMatrix[row - 1][column - 1] = (double)cells[row, column].Value;
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            throw new NotInitializedException(UniqueID, "Cannot read distance correction file. The original error message was: " + exception.Message, Name);
        }
    }

    /// <summary> This method is called before the sub components are deinitialized. </summary>
    public override void PreSubcomponentsDeInit()
    {
        // Unhook handler for distance compensation event from device
        if (MeasurementChannel is INagyInputChannel nagyChannel)
        {
            nagyChannel.PropertyChanged -= OnMeasurementChannelPropertyChanged;
        }
        _distanceCorrectionMatrix = null;
    }

    private void OnMeasurementChannelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(INagyInputChannel.IsDistanceCompensationEnabled))
        {
            // Set value of configuration parameter accordings. Another measurement is not triggered since value is reassigned before.
            MeasurementParameter["DistanceCompensation"].Value = ((INagyInputChannel)MeasurementChannel).IsDistanceCompensationEnabled;
        }
    }

    /// <summary> Builds the default parameter. </summary>
    protected override void BuildDefaultParamter()
    {
        base.BuildDefaultParamter();
        MeasurementParameter.Add(new("DistanceCompensation", typeof(bool), UseDistanceCompensation) { Category = CommonResources.General, DisplayName = DataResources.DistanceCompensation, SortOrder = 30 });

        var isHighlight = TriggerMode is TriggerMode.PlaterecognitionWithInterval or TriggerMode.PlaterecognitionWithHardwareTrigger;
        Property param;

        //Width of Measurement Box
        param = new Property("OptoMeasBoxWidth", typeof(ushort), 2u) { DisplayName = "Measurement box width", Description = "as scan number", Category = "Automatic plate recognition", SortOrder = 100, IsVisible = isHighlight };
        MeasurementParameter.Add(param);

        //Height of Measurement Box
        param = new Property("OptoMeasBoxHeightInPercent", typeof(float), 1f) { DisplayName = "Measurement box height", Description = "in % of maximum energy", Category = "Automatic plate recognition", SortOrder = 101, IsVisible = isHighlight };
        MeasurementParameter.Add(param);

        //MaxLevelDiff initial value 4
        param = new Property("OptoLevelDiffInPercent", typeof(float), 4f) { DisplayName = "Gap reference/sample", Description = "Difference between maximum reference and sample energy in %", Category = "Automatic plate recognition", SortOrder = 102, IsVisible = isHighlight };
        MeasurementParameter.Add(param);

        // Safety time in ms after end of trigger
        param = new Property("OptoSafetyInMs", typeof(uint), 100u) { DisplayName = "Delay After Edge [ms]", Description = "after edge in ms", Category = "Automatic plate recognition", SortOrder = 103, IsVisible = isHighlight };
        MeasurementParameter.Add(param);

        // Add reference parameter
        param = new Property(nameof(Reference), typeof(double), 0) { DisplayName = "Calibrated Reference", Description = "The resistance value for the reference sample. A calibration will be done if the value of this field changes and parameters are applied.", Category = "Resistance Calibration", SortOrder = 70 };
        param.AvailableValues = [0d];
        MeasurementParameter.Add(param);
    }

    /// <summary> Handles a change of a measurement parameter. </summary>
    /// <param name="sender"> The changed parameter. </param>
    /// <param name="e"> The event arguments. </param>
    protected override void OnMeasurementParameterChanged(object sender, PropertyChangedEventArgs e)
    {
        base.OnMeasurementParameterChanged(sender, e);
        if (sender is Property { Name: "TriggerMode" })
        {
            var newMode = (TriggerMode)MeasurementParameter["TriggerMode"].Value;
            MeasurementParameter["OptoSafetyInMs"].IsVisible = newMode is TriggerMode.PlaterecognitionWithInterval or TriggerMode.PlaterecognitionWithHardwareTrigger;
            MeasurementParameter["OptoLevelDiffInPercent"].IsVisible = newMode is TriggerMode.PlaterecognitionWithInterval or TriggerMode.PlaterecognitionWithHardwareTrigger;
            MeasurementParameter["OptoMeasBoxWidth"].IsVisible = newMode is TriggerMode.PlaterecognitionWithInterval or TriggerMode.PlaterecognitionWithHardwareTrigger;
            MeasurementParameter["OptoMeasBoxHeightInPercent"].IsVisible = newMode is TriggerMode.PlaterecognitionWithInterval or TriggerMode.PlaterecognitionWithHardwareTrigger;
        }
    }

    /// <summary> Applies the parameter past subcomponents are properly initialized. </summary>
    protected override void ApplyParameterPastSubcomponentsInternal()
    {
        if (NumericalChannels[0] is not INagyInputChannel nagyInputChannel)
        {
            return;
        }

        //////////////////////////////////////
        // distance compensation parameters //
        //////////////////////////////////////
        // check if distance parameters have changed, if not there's nothing to do
        if ((bool)MeasurementParameter["DistanceCompensation"].Value != nagyInputChannel.IsDistanceCompensationEnabled || !_initialDistanceCompensationSet)
        {
            // distance compensation value is different store new values
            nagyInputChannel.SetDistanceCompensationEnabled((bool)MeasurementParameter["DistanceCompensation"].Value);
            _initialDistanceCompensationSet = true;
        }

        var performedResistanceCalibrationOnExternalReference = false;
        // A calibration runs only when the reference differs by more than 0.01 from the last
        // applied value, which is stored in AvailableValues[0]. Storing the new value afterwards
        // keeps repeated applies from recalibrating.
        if (System.Math.Abs((double)MeasurementParameter["Reference"].Value - (double)MeasurementParameter["Reference"].AvailableValues[0]) > 0.01)
        {
            // Switch to OperationBehavior.SampleMeasurementBehavior when changing the to an external reference
            if ((ResistanceOperationBehavior)MeasurementParameter["OperationBehaviourEnum"].Value != ResistanceOperationBehavior.SampleMeasurementBehavior)
            {
                throw new InvalidOperationException("Cannot measure minimum reference and reference at the same time. Select Sample Measurement as operation behavior when referencing to the external standard.");
            }

            if ((bool)MeasurementParameter["DistanceCompensation"].Value)
            {
                throw new InvalidOperationException("Cannot measure external reference when distance compensation is enabled.");
            }

            Logger.Information(Name, $"Calibrating resistance channel {ResistanceResultChannelName} to {MeasurementParameter["Reference"].Value}.");
            // The device numbers channels from one, while ChannelIndex counts from zero.
            nagyInputChannel.SetResistanceCalibration((double)MeasurementParameter["Reference"].Value, (int)ChannelIndex + 1, NumberOfDigitsResistance);
            performedResistanceCalibrationOnExternalReference = true;
            MeasurementParameter["Reference"].AvailableValues[0] = MeasurementParameter["Reference"].Value;

        }

        if (performedResistanceCalibrationOnExternalReference && (ResistanceOperationBehavior)MeasurementParameter["OperationBehaviourEnum"].Value != ResistanceOperationBehavior.SampleMeasurementBehavior)
        {
            throw new InvalidOperationException("Cannot measure minimum reference and reference at the same time. Select Sample Measurement as operation behavior when referencing to the external standard.".Localize());
        }
    }

    /// <summary> Determines the supported trigger modes. </summary>
    /// <returns> The supported trigger modes. </returns>
    protected override List<TriggerMode> DetermineSupportedTriggerModes()
    {
        var supportedModes = base.DetermineSupportedTriggerModes();
        if (!supportedModes.Contains(TriggerMode.PlaterecognitionWithInterval) && SupportsPlateRecognition)
        {
            if ((DistanceChannelIndex != -1 && PlateRecognitionMeasurementType == NumericalMeasurementType.Distance) || (DeviceNativeResultUnitIsSiemens() && PlateRecognitionMeasurementType == NumericalMeasurementType.SheetResistance))
            {
                supportedModes.Add(TriggerMode.PlaterecognitionWithInterval);
            }
        }
        return supportedModes;
    }

    /// <summary> Determines the measurement duration for a measurement </summary>
    protected override void DetermineMeasureDuration()
    {
        // NAGY devices can measure every 6-8ms without connecting any sensors. The internal RAM can store 8000
        // instand values. Because of typical communication times the minimum duration is assumed to be 10ms.
        // RS232-devices are much slower and the internal RAM is also smaller. Thus we use two different maximum
        // value to determine the duration.
        MeasurementDurationMs = 10;
        // Serial channels on an RS232 interface are slower, so a longer per-value duration is
        // assumed.
        if (MeasurementChannel is NAGYSerialChannel ethernetChannel && ethernetChannel.SerialInterfaces.First() is NagyRS232HardwareInterface)
        {
            MeasurementDurationMs = 200; // Milliseconds measurement time for each value
        }
    }

    /// <summary> Adds the results from the mu copying the scan flags. </summary>
    /// <param name="result"> The result. </param>
    protected override void AddResults(ChannelScan result)
    {
        var nagyChannel = (INagyInputChannel)MeasurementChannel;
        if (OperationBehavior == ResistanceOperationBehavior.MinimumReferenceMeasurementBehaviour)
        {
            // In minimum-reference behaviour, a zero calibration runs before every read, and the
            // local zero offset is cleared.
            nagyChannel.DoZeroCalibration(ChannelIndex + 1);
            LastZeroMeasurement = DateTime.UtcNow;
        }

        var values = nagyChannel.NagyRead();
        var timestamp = UseLocalTime ? DateTime.Now : DateTime.UtcNow;
        // Raw device values are integers scaled by the digit setting. For example, 12345 with 3
        // digits gives 12.345. An index beyond the returned array yields no value.
        var resistanceValue = ChannelIndex < values.Length ? values[ChannelIndex] / System.Math.Pow(10d, NumberOfDigitsResistance) : null as double?;
        var distanceValue = DistanceChannelIndex >= 0 && DistanceChannelIndex < values.Length ? values[DistanceChannelIndex] / System.Math.Pow(10d, NumberOfDigitsDistance) : null as double?;
        if (resistanceValue != null)
        {
            result.Add(new ResistanceChannelData(UniqueID, ResistanceResultChannelName, NumericalMeasurementType.SheetResistance, timestamp, (double)resistanceValue, OperationBehavior));
            if (OperationBehavior == ResistanceOperationBehavior.MinimumReferenceMeasurementBehaviour)
            {
                _currentZeroValue = 0.0d;
            }
        }
        if (distanceValue != null)
        {
            result.Add(new ResistanceChannelData(UniqueID, DistanceResultChannelName, NumericalMeasurementType.Distance, timestamp, (double)distanceValue, OperationBehavior));
        }
    }

    private void DetermineDeviceMeasuringRange()
    {
        if (MeasurementChannel is IExtendedNagyInputChannel extendedChannel)
        {
            // A return of -1 means the range is unknown. Unknown range keys also leave the
            // previous range unchanged.
            var deviceMeasuringRange = extendedChannel.DetermineDeviceMeasuringRangeForHeadWithIndex(ChannelIndex);
            if (deviceMeasuringRange != -1)
            {
                if (MeasurementRanges.TryGetValue(deviceMeasuringRange, out var measurementRange))
                {
                    _nagyResistanceRange = measurementRange;
                }
            }
        }
    }

    /// <summary> Applies the resistance unit. </summary>
    /// <param name="resistanceResult"> The resistance result. </param>
    protected override void ApplyResistanceUnit(ChannelScan resistanceResult)
    {
        var sheetResistances = resistanceResult.GetResistanceChannelDataArray().Where(rv => rv.NumericalMeasurementType == NumericalMeasurementType.SheetResistance);
        var distanceValue = resistanceResult.GetResistanceChannelDataArray().FirstOrDefault(rv => rv.NumericalMeasurementType == NumericalMeasurementType.Distance);

        foreach (var resistanceValue in sheetResistances)
        {
            resistanceValue.SetResistanceValue(ConvertToOutputResultUnit(resistanceValue.Data, resistanceResult, distanceValue));
        }
    }

    private double ConvertToOutputResultUnit(double deviceNativeResistanceValue, ChannelScan channelScan, ResistanceChannelData distanceValue)
    {
        // The zero offset is subtracted before the unit conversion, so it is in device-native
        // units.
        var convertedValue = deviceNativeResistanceValue;
        if (DeviceNativeResultUnitIsSiemens())
        {
            if (TriggerMode is TriggerMode.PlaterecognitionWithInterval or TriggerMode.PlaterecognitionWithHardwareTrigger)
            {
                convertedValue -= _currentZeroValue;
            }
        }
        if (DeviceNativeResultNotEqualToOutputResultUnit())
        {
            // Converts between Ohm and Siemens by taking the reciprocal in SI units and scaling to
            // the output unit. For example, 2 mS native to Ohm output gives 1/(2×0.001)/1 = 500
            // Ohm. A converted value of zero gives infinity.
            convertedValue = 1.0 / (convertedValue * GetInputSiFactor()) / GetOutputSiFactor();
        }
        if (_nagyResistanceRange != null)
        {
            if (DeviceOutputResultUnitIsSiemens())
            {
                // Siemens output is clamped to the range's SiemensRangeStart from above. Negative
                // values, which subtracting the zero offset can produce, are clamped to 0.
                if (convertedValue > _nagyResistanceRange.SiemensRangeStart)
                {
                    convertedValue = _nagyResistanceRange.SiemensRangeStart;
                }

                // These settings prevent a result underflow by normalizing the value to zero (Siemens = 1/Ohm / Leitwert
                // in convertedValue can be 0)
                if (convertedValue <= 0)
                {
                    convertedValue = 0;
                }
            }

            if (DeviceOutputResultUnitIsOhm())
            {
                // An Ohm value outside the range is replaced by the range's overflow value and the
                // scan is marked invalid. Invalid scans skip the distance correction below.
                if (convertedValue > _nagyResistanceRange.OhmRangeEnd || convertedValue < _nagyResistanceRange.OhmRangeStart)
                {
                    convertedValue = _nagyResistanceRange.OhmOverflow;
                    channelScan.Validity = ScanValidity.Invalid;
                }
            }
        }

        // Distance correction applies only when a table was loaded, the scan carries a distance
        // value, and the scan is still valid.
        if (_distanceCorrectionMatrix != null && distanceValue != null && channelScan.Validity != ScanValidity.Invalid)
        {
            convertedValue = NagyCorrectionInterpolation.GetCorrectedResult(_distanceCorrectionMatrix, distanceValue.Data, convertedValue);
        }
        return convertedValue;
    }

    /// <summary> Determine measure box limits for plate recognition. </summary>
    private void DetermineMeasBoxLimitsForPlateRecognition()
    {
        var plateRecognitionMeasurementMaximumValue = 0.0;
        // Throws when no maximum can be found. PrepareStart calls this in interval mode, so
        // starting without a usable recognition source fails early.
        if (PlateRecognitionMeasurementType == NumericalMeasurementType.SheetResistance && DeviceOutputResultUnitIsSiemens() && _nagyResistanceRange != null)
        {
            plateRecognitionMeasurementMaximumValue = _nagyResistanceRange.SiemensRangeStart;
        }
        else if (GetNumericalMeasurementTypeForEdgeDetection() == NumericalMeasurementType.Distance && DistanceChannelIndex != -1)
        {
            plateRecognitionMeasurementMaximumValue = MaximumDistanceValueInGap;
        }
        else
        {
            throw new InvalidOperationException("Could not determine valid maximum value for edge detection.");
        }
        // Box height and gap are percentages of the gap maximum. For example, 31 mm with a 1 %
        // height gives a 0.31 mm allowed spread. With a 4 % gap the threshold is 0.96 × 31 = 29.76
        // mm.
        _measBoxDelta = MeasBoxHeight * plateRecognitionMeasurementMaximumValue / 100.0;
        _measBoxThreshold = (1.0 - MeasBoxGap / 100.0) * plateRecognitionMeasurementMaximumValue;
    }

    /// <summary>
    /// Edge detection always uses the distance type here, so the else-if branch depends only on
    /// DistanceChannelIndex.
    /// </summary>
    private static NumericalMeasurementType GetNumericalMeasurementTypeForEdgeDetection()
    {
        return NumericalMeasurementType.Distance;
    }

    /// <summary> Prepare start. </summary>
    protected override void PrepareStart()
    {
        if (TriggerMode == TriggerMode.PlaterecognitionWithInterval)
        {
            DetermineMeasBoxLimitsForPlateRecognition();
        }
        _detectionWindow.Clear();
        _gapReadings.Clear();
    }

    /// <summary> Expecting results and taking them into account into the results. </summary>
    /// <returns> The sleep time for the loop reading the CALREFEN.Driver. </returns>
    protected override int ProcessChannelScan(ChannelScan channelScan, uint requestedCycleCount)
    {
        if (TriggerMode == TriggerMode.PlaterecognitionWithInterval)
        {
            return ProcessChannelScanInEdgeDetectionMode(channelScan, requestedCycleCount);
        }
        return base.ProcessChannelScan(channelScan, requestedCycleCount);
    }

    /// <summary>
    /// For distance, a plate makes the value drop below the threshold, since the gap distance is
    /// the maximum. For sheet resistance in Siemens, a plate makes the conductance rise above it.
    /// Returning 0 means the state is undecided for other types.
    /// </summary>
    private int CheckThresholdInDetectionWindow(IEnumerable<NumericalChannelData> values)
    {
        if (PlateRecognitionMeasurementType == NumericalMeasurementType.Distance)
        {
            return values.All(v => v.Data < _measBoxThreshold) ? 1 : 2;
        }
        if (PlateRecognitionMeasurementType == NumericalMeasurementType.SheetResistance)
        {
            return values.All(v => v.Data > _measBoxThreshold) ? 1 : 2;
        }
        return 0;
    }

    private int GetCurrentEdgeDetectionState(ChannelScan channelScan)
    {
        try
        {
            // This is a sliding window of the last MeasBoxWidth scans. State 0 is returned until
            // the window is full, so a plate or gap is never reported from fewer scans than that.
            _detectionWindow.Enqueue(channelScan);

            if (_detectionWindow.Count > MeasBoxWidth)
            {
                _detectionWindow.Dequeue();
            }

            if (_detectionWindow.Count < MeasBoxWidth)
            {
                return 0;
            }

            // First() throws if a scan has no value of the recognition type. The catch below logs
            // this and reports state 0.
            var values = _detectionWindow.Select(cs => cs.GetNumericalChannelDataArray().First(ns => ns.NumericalMeasurementType == PlateRecognitionMeasurementType)).ToList();

            // If the window's values spread more than _measBoxDelta, the signal is still changing
            // and the state stays undecided. This keeps a ramp from counting as a stable edge.
            if (GetDetectionWindowDelta(values) > _measBoxDelta)
            {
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

    /// <summary>
    /// Runs once per scan in interval plate-recognition mode. State 1 means every value in the
    /// window is on the plate side of the threshold, 2 means gap, and 0 means undecided.
    /// Transitions are found by comparing against the state of the previous scan, so the edge
    /// events fire only once per change.
    /// </summary>
    private int ProcessChannelScanInEdgeDetectionMode(ChannelScan channelScan, uint requestedCycleCount)
    {
        // The previous state must be saved before the new one is computed, or the edge-ON and
        // edge-OFF checks below would never see a change.
        _lastEdgeDetectionstate = _currentEdgeDetectionState;
        _currentEdgeDetectionState = GetCurrentEdgeDetectionState(channelScan);
        if (_currentEdgeDetectionState == 1 && _lastEdgeDetectionstate != 1)
        {
            // Edge ON
            InvokeGlassDetectedEvent(new GlassOrGapDetectedEventArgs(channelScan.GetOldestTimestamp()));
            _measCountInEdgeDetectionMode = 0;
            // The plate start is set to the oldest scan in the window, not the current one. The
            // window only reports "on" after MeasBoxWidth stable scans, so the plate actually
            // arrived that many scans earlier.
            _timestampEdgeDetected = _detectionWindow.Min(cs => cs.GetOldestTimestamp());
            // SafetyMs is added after the edge so that the first sample skips the plate border.
            // For example, an edge at t0 with 100 ms safety gives a first sample at t0+100 ms.
            _timestampNextSample = _timestampEdgeDetected.AddMilliseconds(SafetyMs);

            // In Siemens mode the average of up to 20 gap scans becomes the zero offset.
            // ConvertToOutputResultUnit subtracts this offset, but only in plate-recognition
            // trigger modes. With no gap readings, the previous zero value is kept.
            if (DeviceNativeResultUnitIsSiemens() && _gapReadings.Count > 0)
            {
                // if we are conductive, we will measure gap values and take average as reference
                _currentZeroValue = _gapReadings.Average(gr => gr.GetResistanceChannelDataArray().First(rd => rd.NumericalMeasurementType == NumericalMeasurementType.SheetResistance).Data);
            }

            // The window scans are already in the past when the edge is confirmed. Any of them at
            // or after the next sample time are emitted now so that samples are not lost during
            // the detection delay.
            FireResultsFromDetectionWindow();
        }
        // Samples are emitted only while the state stays "on" and once the scan time has reached
        // the scheduled sample time. Each emitted sample moves the schedule forward by
        // StreamIntervalMs.
        if (_currentEdgeDetectionState == 1 && channelScan.GetOldestTimestamp() >= _timestampNextSample)
        {
            // A requestedCycleCount of zero means there is no limit on samples per plate.
            if (_measCountInEdgeDetectionMode < requestedCycleCount || requestedCycleCount == 0)
            {
                // At least two scans must be in the window here. State 1 requires a full window,
                // so this relies on MeasBoxWidth being 2 or more.
                var scan1 = _detectionWindow.ElementAt(_detectionWindow.Count - 2);
                var scan2 = _detectionWindow.ElementAt(_detectionWindow.Count - 1);
                var newscan = CloneScan(GetInterpolatedValueFromDetectionWindow(_timestampNextSample, scan1, scan2));
                ApplyResistanceUnit(newscan);
                InvokeDataReadEvent(newscan);
                _measCountInEdgeDetectionMode++;
                _timestampNextSample = _timestampNextSample.AddMilliseconds(StreamIntervalMs);
            }
        }
        if (_currentEdgeDetectionState == 2 && _lastEdgeDetectionstate != 2)
        {
            // Edge OFF
            InvokeGapDetectedEvent(new GlassOrGapDetectedEventArgs(channelScan.GetOldestTimestamp()));
            // The gap buffer is restarted on each edge-OFF, so the zero reference uses only
            // readings from the current gap.
            _gapReadings.Clear();
            _gapReadings.Enqueue(channelScan);
            // Resetting the edge time to MaxValue marks that no plate is present until the next
            // edge-ON.
            _timestampEdgeDetected = DateTime.MaxValue; // reset edge detect reference to avoid further measurements until next edge is deteced
        }
        if (_currentEdgeDetectionState == 2)
        {
            // store gap edge values in gap window
            _gapReadings.Enqueue(channelScan);
            // store up to 20 values
            if (_gapReadings.Count > 20)
            {
                _gapReadings.Dequeue();
            }
        }
        var sleepTimeInMs = SleepTimeForEdgeDetectionInRespectToMeasurementDuration();
        return sleepTimeInMs;
    }

    /// <summary>
    /// Copies only the resistance channel data into a new scan owned by this unit, so unit
    /// conversion does not change the buffered scan.
    /// </summary>
    private ChannelScan CloneScan(ChannelScan scan)
    {
        List<IChannelData> data = [];
        foreach (var pair in scan.GetResistanceChannelDataArray())
        {
            data.Add(pair.Clone(pair.Data, pair.TimeStamp));
        }
        return new(UniqueID, Name, data);
    }

    private ChannelScan GetInterpolatedValueFromDetectionWindow(DateTime timestamp, ChannelScan cs1, ChannelScan cs2)
    {
        // The value is not interpolated; the encoder and measurement buffer behavior is simulated instead.
        return cs2;
    }

    private int SleepTimeForEdgeDetectionInRespectToMeasurementDuration()
    {
        // Do not sleep to calculate as fast as possible
        return MeasurementDurationMs > 10.0 ? 0 : 10;
    }

    private void FireResultsFromDetectionWindow()
    {
        ChannelScan lastScan = null;

        // The scan before each one is tracked so that a sample can use the pair. The first scan in
        // the window has no predecessor, so a copy of it is emitted instead.
        foreach (var scan in _detectionWindow)
        {
            var lastTrueScan = lastScan;
            lastScan = scan;
            if (scan.GetOldestTimestamp() >= _timestampNextSample)
            {
                ChannelScan newscan = null;
                if (lastTrueScan != null)
                {
                    newscan = CloneScan(GetInterpolatedValueFromDetectionWindow(_timestampNextSample, lastTrueScan, lastScan));
                }
                else
                {
                    newscan = CloneScan(scan);
                }
                _measCountInEdgeDetectionMode++;
                ApplyResistanceUnit(newscan);
                InvokeDataReadEvent(newscan);
                _timestampNextSample = _timestampNextSample.AddMilliseconds(StreamIntervalMs);
            }
        }
    }

    private static double GetDetectionWindowDelta(IEnumerable<NumericalChannelData> values)
    {
        var minimum = double.MaxValue;
        var maximum = double.MinValue;
        foreach (var value in values)
        {
            if (value.Data < minimum)
            {
                minimum = value.Data;
            }
            if (value.Data > maximum)
            {
                maximum = value.Data;
            }
        }
        // With no values this returns the difference of the initial extremes. Callers only pass a
        // full window.
        return System.Math.Abs(maximum - minimum);
    }

    private double GetInputSiFactor()
    {
        // Range-specific milli units take priority over DeviceNativeResultUnit, but only when a
        // range was detected.
        if (_nagyResistanceRange != null && DeviceNativeResultUnitIsOhm() && _nagyResistanceRange.OhmResistanceResultUnit == ResistanceResultUnit.MilliOhm)
        {
            return 0.001;
        }
        if (_nagyResistanceRange != null && DeviceNativeResultUnitIsSiemens() && _nagyResistanceRange.SiemensResistanceResultUnit == ResistanceResultUnit.MilliSiemens)
        {
            return 0.001;
        }
        if (DeviceNativeResultUnit == ResistanceResultUnit.MilliOhm)
        {
            return 0.001;
        }
        if (DeviceNativeResultUnit == ResistanceResultUnit.MilliSiemens)
        {
            return 0.001;
        }
        return 1.0;
    }

    private double GetOutputSiFactor()
    {
        if (OutputResistanceResultUnit == ResistanceResultUnit.MilliOhm)
        {
            return 0.001;
        }
        if (OutputResistanceResultUnit == ResistanceResultUnit.MilliSiemens)
        {
            return 0.001;
        }
        return 1.0;
    }

    private bool DeviceNativeResultNotEqualToOutputResultUnit()
    {
        return (DeviceNativeResultUnitIsSiemens() && DeviceOutputResultUnitIsOhm())
               || (DeviceNativeResultUnitIsOhm() && DeviceOutputResultUnitIsSiemens());
    }

    private bool DeviceNativeResultUnitIsOhm()
    {
        return DeviceNativeResultUnit == ResistanceResultUnit.MilliOhm || DeviceNativeResultUnit == ResistanceResultUnit.Ohm;
    }

    private bool DeviceNativeResultUnitIsSiemens()
    {
        return DeviceNativeResultUnit is ResistanceResultUnit.MilliSiemens or ResistanceResultUnit.Siemens;
    }

    private bool DeviceOutputResultUnitIsOhm()
    {
        return OutputResistanceResultUnit is ResistanceResultUnit.MilliOhm or ResistanceResultUnit.Ohm;
    }

    private bool DeviceOutputResultUnitIsSiemens()
    {
        return OutputResistanceResultUnit is ResistanceResultUnit.MilliSiemens or ResistanceResultUnit.Siemens;
    }

    /// <summary> Builds the known measurement ranges. </summary>
    private static void BuildKnownMeasurementRanges()
    {
        // The range table is keyed by the device range code. Its entries are used for unit
        // scaling, clamping and plate-recognition maxima.
        MeasurementRanges.Add(0, new(100.0, ResistanceResultUnit.MilliOhm, 95.1, 4000.0, 9999.9, 9999.9, 10.515, ResistanceResultUnit.Siemens));
        MeasurementRanges.Add(2, new(0.5, ResistanceResultUnit.Ohm, 0.476, 20.0, 49.999, 99.999, 2.1008, ResistanceResultUnit.Siemens));
        MeasurementRanges.Add(4, new(2.0, ResistanceResultUnit.Ohm, 1.9, 80, 199.99, 999.99, 526.32, ResistanceResultUnit.MilliSiemens));
        MeasurementRanges.Add(6, new(10.0, ResistanceResultUnit.Ohm, 9.51, 400, 999.99, 999.99, 105.15, ResistanceResultUnit.MilliSiemens));
        MeasurementRanges.Add(8, new(10, ResistanceResultUnit.MilliOhm, 9.51, 400, 999.99, 999.99, 105.15, ResistanceResultUnit.Siemens));
        MeasurementRanges.Add(10, new(5.0, ResistanceResultUnit.MilliOhm, 4.76, 200, 499.99, 999.99, 210.08, ResistanceResultUnit.Siemens));
        MeasurementRanges.Add(12, new(20.0, ResistanceResultUnit.Ohm, 19.0, 800.0, 1999.9, 9999.9, 52.632, ResistanceResultUnit.MilliSiemens));
        MeasurementRanges.Add(14, new(0.5, ResistanceResultUnit.MilliOhm, 0.476, 20, 49.999, 99.999, 52.632, ResistanceResultUnit.MilliSiemens));
        MeasurementRanges.Add(16, new(50.0, ResistanceResultUnit.MilliOhm, 47.6, 2000.0, 4999.9, 9999.9, 21.008, ResistanceResultUnit.Siemens));
        MeasurementRanges.Add(18, new(2.0, ResistanceResultUnit.MilliOhm, 1.9, 80, 1999.9, 999.99, 526.32, ResistanceResultUnit.Siemens));
        MeasurementRanges.Add(20, new(1.0, ResistanceResultUnit.Ohm, 0.951, 40, 99.999, 99.999, 1.0515, ResistanceResultUnit.Siemens));
        MeasurementRanges.Add(22, new(0.05, ResistanceResultUnit.MilliOhm, 0.0476, 4.9999, 4.9999, 9.9999, 21008.0, ResistanceResultUnit.Siemens));
        MeasurementRanges.Add(24, new(20.0, ResistanceResultUnit.MilliOhm, 19, 800.0, 1999.9, 9999.9, 52.632, ResistanceResultUnit.Siemens));
        MeasurementRanges.Add(26, new(0.2, ResistanceResultUnit.Ohm, 0.19, 8000.0, 19.999, 99.999, 5.2632, ResistanceResultUnit.Siemens));
        MeasurementRanges.Add(28, new(5d, ResistanceResultUnit.Ohm, 4.76, 200, 499.99, 999.99, 210.08, ResistanceResultUnit.MilliSiemens));
    }

    /// <summary> Gets the unit parameters fot this unit. </summary>
    /// <returns> The unit parameters. </returns>
    public override UnitParameter GetUnitParameter()
    {
        var unitParameter = base.GetUnitParameter();
        // The distance result channel is only announced for a positive distance index. This is
        // stricter than in AddResults, which also reads index 0.
        if (DistanceChannelIndex > 0)
        {
            unitParameter.ChannelParameters.Add(new ResistanceResultChannelParameter(DistanceResultChannelName, NumericalMeasurementType.Distance));
        }
        this.CopyPropertiesByReflectionTo(unitParameter, true);
        return unitParameter;
    }

    /// <summary> Refreshes the visibility of configurations properties. </summary>
    public override bool RefreshConfigurationProperties()
    {
        bool result = true;
        base.RefreshConfigurationProperties();

        // Navigate to the properties of interest
        var properties = ((IComposable)this).ComposableProperties;
        var scanModeIsSupported = SupportsPlateRecognition;

        // Plate-recognition settings are shown only when the unit supports plate recognition.
        if (scanModeIsSupported == false)
        {
            ChangeConfigurationProperty(properties.FirstOrDefault(p => p.Name == nameof(PlateRecognitionMeasurementType)), true, false);
            ChangeConfigurationProperty(properties.FirstOrDefault(p => p.Name == "ExpectedSampleDistanceValueMm"), true, false);
        }
        else if (scanModeIsSupported == result)
        {
            ChangeConfigurationProperty(properties.FirstOrDefault(p => p.Name == nameof(PlateRecognitionMeasurementType)), false, true);
            ChangeConfigurationProperty(properties.FirstOrDefault(p => p.Name == "ExpectedSampleDistanceValueMm"), false, true);
        }

        return result;
    }
}
