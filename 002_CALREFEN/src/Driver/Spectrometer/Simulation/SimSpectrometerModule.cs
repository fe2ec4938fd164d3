/*
 * Simulates a spectrometer module whose spectra, temperature and distance values are generated
 * from its configuration properties. PostSubcomponentsInit builds the wavelength axis,
 * integration-time and ADC ranges and calibration values, then marks the module initialized and
 * Idle. A measurement runs as PrepareMeasurement (copies known parameters, picks the signal level
 * and registers the slot's trigger bit with the frame), then StartMeasurement (sets the due time),
 * then repeated CheckMeasuringAndCreateResult polls. Each poll returns early until the due time
 * has passed or a simulated trigger has fired; the poll that produces a spectrum sets the state to
 * Finished. The runtime state, due time and trigger flag are shared by these methods, and up to
 * three recent temperatures are kept in a queue.
 */
#nullable disable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Composables.StatusValues;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Common.Utility;
using CALREFEN.Babel;
using CALREFEN.IO.Extensions;

namespace CALREFEN.Driver.Spectrometer.Simulation;

/// <summary>
/// Registers the class as a SpectrometerModule composable under the "Simulation" type name.
/// </summary>
[ComposableType(ComposableKind.SpectrometerModule, "Simulation", "Simulation Module")]
public class SimSpectrometerModule :SpectralModuleBase, IModuleControlStatus, ISimulatedModule, ISlot
{
    #region Configuration
    /// <summary>
    /// When true, PreSubcomponentsInit offers TriggerMode.Hardware, and
    /// RefreshConfigurationProperties shows RequireExplicitTriggering.
    /// </summary>
    [Property("SupportsHardwareTrigger", "SupportsHardwareTrigger_Name", "Hardware Reference",
              "SupportsHardwareTrigger_Description", false,
              SortOrder = 10000,
              MayAffectOtherProperties = true)]
    public bool SupportsHardwareTrigger { get; set; }

    /// <summary>
    /// In hardware trigger mode with SupportsHardwareTrigger set, a result is produced only after
    /// SignalHardwareTrigger has been called.
    /// </summary>
    [Property("RequireExplicitTriggering", "RequireExplicitTriggering_Name", "Hardware Reference",
              "RequireExplicitTriggering_Description", false, SortOrder = 10010)]
    public bool RequireExplicitTriggering { get; set; }

    /// <summary>
    /// When set and readable, its wavelength array replaces the linear axis built from
    /// MinWavelength, MaxWavelength and PixelNumber.
    /// </summary>
    [Property("WavelengthArraySource", "WavelengthArraySource_Name", "Simulation",
              "WavelengthArraySource_Description", null, EditorType = EditorType.SpectralFile,
              FileExtensions = new []{"Spectral Files", "dat"},
              SortOrder = 10009)]
    public NamedByteData WavelengthArraySource { get; set; }

    /// <summary>
    /// Used only without a wavelength file; it must be below MaxWavelength or CalculateWavelengths
    /// throws.
    /// </summary>
    [Property("minwavelength", "Minimum wavelength (nm)", "Simulation",
              "Minimum wavelength to simulate", 300u, SortOrder = 10020)]
    public uint MinWavelength { get; set; }

    [Property("maxwavelength", "Maximum wavelength (nm)", "Simulation",
              "Maximum wavelength to simulate", 1050u, SortOrder = 10030)]
    public uint MaxWavelength { get; set; }

    /// <summary>
    /// With the defaults (300 to 1050 nm, 444 pixels) the linear step is 750 / 443 ≈ 1.693 nm per
    /// pixel.
    /// </summary>
    [Property("pixelcount", "Pixel count", "Simulation",
              "Number of pixels per spectrum", 444u, 1u, 8192u, SortOrder = 10010)]
    public uint PixelNumber { get; set; }

    /// <summary>
    /// Each row after the first is the previous row plus 10 counts in every pixel.
    /// </summary>
    [Property("ResultRows", "Number of result rows", "Simulation",
              "Number of values per pixel", 1, 1, 1024, SortOrder = 10011)]
    public override int ResultRows { get; set; }

    [Property("SimulatedDarkOffset", "Dark offset (counts)", "Simulation",
              "Dark offset for measured values", 100.0, 0.0, 30000.0, SortOrder = 10040)]
    public double SimulatedDarkOffset { get; set; }

    /// <summary>
    /// The level fields are percentages; PrepareMeasurement copies one of them into _currentLevel
    /// according to the operation behaviour.
    /// </summary>
    [Property("SimulatedMinLevel", "Min level (%)", "Simulation",
              "Signal level of the minimum operation behaviour", (uint)10, 0u, 100u, SortOrder = 10050)]
    public uint SimulatedMinLevel { get; set; }

    [Property("SimulatedMaxLevel", "Max level (%)", "Simulation",
              "Signal level of the maximum operation behaviour", (uint)100, 0u, 100u, SortOrder = 10060)]
    public uint SimulatedMaxLevel { get; set; }

    [Property("SimulatedSampleLevel", "Sample level (%)", "Simulation",
              "Signal level of the sample operation behaviour", (uint)80, 0u, 100u, SortOrder = 10070)]
    public uint SimulatedSampleLevel { get; set; }

    /// <summary>
    /// Multiplies the integration time passed to the spectrum generator; it does not lengthen the
    /// simulated measuring time.
    /// </summary>
    [Property("Gain", "Gain", "Simulation", "Gain for the result", 1.0, 0.0, (1000.0), SortOrder = 10080)]
    public double Gain { get; set; }

    /// <summary>
    /// The integration limits are ordered with Min/Max in PostSubcomponentsInit, so swapped values
    /// still give a valid range.
    /// </summary>
    [Property("IntegMin", "Integration time minimum", "Simulation",
              "Integration time in ms", 0.14, 0.01, (100), SortOrder = 10090)]
    public double EepIntegMin { get; set; }
    [Property("IntegMax", "Integration time maximum", "Simulation",
              "Integration time in ms", 4444, 3, 10000.0, SortOrder = 10093)]
    public double EepIntegMax { get; set; }
    /// <summary>
    /// Grid used by TransmitPara to round the requested integration time.
    /// </summary>
    [Property("IntegStepWidth", "Integration time increment", "Simulation",
              "Increment of integration time in ms", 0.1, 0.001, 10.0, SortOrder = 10095)]
    public double IntegStepWidth { get; set; }

    /// <summary>
    /// Copied into the "ModuleSerial" measurement parameter and into "Calib_ModuleSerial".
    /// </summary>
    [Property("ModuleSerial", "Serial number", "Simulation", "Serial number of module", "111", SortOrder = 10000)]
    public override string ModuleSerial { get; set; }

    /// <summary>
    /// Has no Property attribute; GetSimulationDeviceSerial turns it into "Calib_SerialNo".
    /// </summary>
    public string DeviceSerial { get; set; }

    /// <summary>
    /// Selects the trigger bit (slot 0 gives mask 1, slot 3 gives 8); slot and module index
    /// together identify duplicates.
    /// </summary>
    [Property("slotindex", "Slot index", "Hardware Reference", "SlotIndex_Description", (uint)0, EditorType = EditorType.WhitelistEnumeration)]
    public uint SlotIndex { get; set; }

    [Property("moduleindex", "Module index", "Hardware Reference", "ModuleIndex_Description", (uint)0, EditorType = EditorType.WhitelistEnumeration)]
    public uint ModuleIndex { get; set; }

    /// <summary>
    /// The ADC limits are ordered with Max/Min in PostSubcomponentsInit, so a swapped pair is
    /// tolerated.
    /// </summary>
    [Property("ADCMax", "ADCMax", "Simulation", "ADCMax_Description", (uint)55555, SortOrder = 10100)]
    public override uint EepAdcMax { get; set; }

    [Property("ADCMin", "ADCMin", "Simulation", "ADCMin_Description", (-5555), SortOrder = 10110)]
    public override int EepAdcMin { get; set; }

    /// <summary>
    /// Base temperature; unless IsConstantTemperature is set, GetNextTemperature adds a jitter from
    /// 0 up to but not including 2.
    /// </summary>
    [Property("TemperatureInGradForSimulatedValues", "Temperature", "Simulation", "Temperature in grad for simulated values", 46.4, -300, 300, SortOrder = 10300)]
    public double TemperatureInGradForSimulatedValues { get; set; }

    [Property("IsConstantTemperature", "Temperature is constant", "Simulation", "Simulated temperature is constant (otherwise with jitter)", false, SortOrder = 10350)]
    public bool IsConstantTemperature { get; set; }

    /// <summary>
    /// Base distance; unless constant, 0 to under 5 is added and the sum truncated, so 143 yields
    /// 143 to 147.
    /// </summary>
    [Property("DistanceInMmForSimulatedValues", "Distance", "Simulation", "Distance in mm for simulated values", 143, -100, 1000, SortOrder = 10400)]
    public int DistanceInMmForSimulatedValues { get; set; }

    [Property("IsConstantDistance", "Distance is constant", "Simulation", "Simulated distance is constant (otherwise with jitter)", false, SortOrder = 10450)]
    public bool IsConstantDistance { get; set; }

    /// <summary>
    /// When false, CheckMeasuringAndCreateResult does not wait for the computed end time.
    /// </summary>
    [Property("SimulateMeasuringTime", "SimulateMeasuringTime_Name", "Simulation", "SimulateMeasuringTime_Description", true, SortOrder = 10500)]
    public bool SimulatedMeasuringTime { get; set; }

    public double? SimulatedCheckWavelength { get; set; }

    [Property("CooledNir", "Cooled NIR", "Simulation", "", true, SortOrder = 10550)]
    public override bool IsCooledNir { get; set; }
    /// <summary>
    /// Limits the slot index to four choices shown as 1 to 4 (stored 0 to 3) and the module index
    /// to two. First throws if either property is absent.
    /// </summary>
    protected override List<PropertyAttribute> UpdateComposableProperties(List<PropertyAttribute> properties)
    {
      properties = base.UpdateComposableProperties(properties);
      properties.First(x => x.Name == "slotindex").AvailableValues =
      new object[]{new AnnotatedValue(0u,"1"),
                   new AnnotatedValue(1u,"2"),
                   new AnnotatedValue(2u,"3"),
                   new AnnotatedValue(3u,"4")};

      properties.First(x => x.Name == "moduleindex").AvailableValues =
      new object[]{new AnnotatedValue(0u,"1"),
                   new AnnotatedValue(1u,"2")};

      return properties;
    }
    #endregion Configuration
    #region Hardware References and Links
    [ComposableLink(ComposableKind.SpectrometerFrame, new[] { "Simulation" }, 0, 1, 1)]
    public IComposableCollection<SimSpectrometerFrame> Frames { get; set; }

    /// <summary>
    /// Returns the first linked frame or null; the measurement methods dereference it without
    /// checking.
    /// </summary>
    public SimSpectrometerFrame Frame
    {
      get { return Frames.FirstOrDefault(); }
    }
    #endregion Hardware References and Links
    #region Constructor and destructor
    /// <summary>
    /// UTC tick count at which the next result becomes due; advanced by one interval per streamed
    /// cycle.
    /// </summary>
    protected long _measurementEndTimeInTicks;
    protected long _measurementIntervalInTicks;
    /// <summary>
    /// Cycle limit copied from StreamCycleCount at start, compared against CycleId in
    /// explicit-trigger streaming.
    /// </summary>
    protected int _measurementCount;
    protected bool _hwTriggeredMeasurementRunning;
    protected bool _isDarkSimulated;
    /// <summary>
    /// Signal level in percent chosen by PrepareMeasurement; it keeps its previous value for dark
    /// measurements.
    /// </summary>
    protected uint _currentLevel;

    /// <summary>
    /// Only None and Software trigger modes are offered here; Hardware is added by
    /// PreSubcomponentsInit. The calibration entries are created with placeholder values so
    /// PostSubcomponentsInit can assign them by name.
    /// </summary>
    public SimSpectrometerModule()
    {
      UseLocalTime = true;
      _availableTriggerModes = new TriggerModeCollection {TriggerMode.None, TriggerMode.Software};

      CalibrationParameter.Add(new Property("Calib_ModuleSerial", typeof(string), "0"));
      CalibrationParameter.Add(new Property("Calib_SerialNo", typeof(string), "0"));
      CalibrationParameter.Add(new Property("Calib_C_Coefficients", typeof(SpectralArgument),  new SpectralArgument(new double[5])));
      CalibrationParameter.Add(new Property("Calib_ManufactureDate", typeof(DateTime), new DateTime()));
      CalibrationParameter.Add(new Property("Calib_CalibrationDate", typeof(DateTime), new DateTime()));
      CalibrationParameter.Add(new Property("Calib_ModuleCompensationsGeneral", typeof(NamedByteData), new NamedByteData()));
      CalibrationParameter.Add(new Property("Calib_ModuleCompensationsMatrix", typeof(NamedByteData), new NamedByteData()));
      CalibrationParameter.Add(new Property("Calib_ModuleSpectralSensitivity", typeof(NamedByteData), new NamedByteData()));
    }
    #endregion Constructor and destructor
    #region Implementing abstract methods of base-class
    public override bool RefreshConfigurationProperties()
    {
      base.RefreshConfigurationProperties();
      // RequireExplicitTriggering is shown only while SupportsHardwareTrigger is true.
      ShowConfigurationProperty(((IComposable)this).ComposableProperties,GetComposablePropertyName("RequireExplicitTriggering"),SupportsHardwareTrigger);
      return true;
    }

    /// <summary>
    /// Reports dependence when the base reports it, or when another simulated module shares the
    /// frame (or the frame's first interface) and the slot. Example: slot 1/module 0 against slot
    /// 1/module 1 gives true; slot 1 against slot 2 gives false. An identical slot and module index
    /// throws instead.
    /// </summary>
    public override bool IsDependentFrom(ISpectralModule comparer)
    {
      bool dependentViaBase;
      if (dependentViaBase = base.IsDependentFrom(comparer))
      {
        return true;
      }
      if (!(comparer is SimSpectrometerModule comparerSim))
      {
        return false;
      }
      if (Frame != comparerSim.Frame)
      {
        if (Frame.Interfaces.FirstOrDefault() != comparerSim.Frame.Interfaces.FirstOrDefault())
        {
          return false;
        }
      }

      if ((SlotIndex == comparerSim.SlotIndex))
      {
        if ((ModuleIndex == comparerSim.ModuleIndex))
        {
          throw new DuplicateObjectException(UniqueID,
                                             ((IComposable)comparer).UniqueID,
                                             "spectrometer module",
                                             Name,
                                             ((IComposable)comparer).Name);
        }
        return true;
      }

      return false;
    }


    public override void PreSubcomponentsInit()
    {
      // One bit per slot: slot 2 gives 1 << 2 = 4.
      _triggerMask = (uint)(1 << (int)SlotIndex);
      // Adds or removes Hardware so repeated initialization matches the current setting without
      // duplicates.
      if (SupportsHardwareTrigger)
      {
        if (!_availableTriggerModes.Contains(TriggerMode.Hardware))
        {
          _availableTriggerModes.Add(TriggerMode.Hardware);
        }
      }
      else if (!SupportsHardwareTrigger)
      {
        if (_availableTriggerModes.Contains(TriggerMode.Hardware))
        {
          _availableTriggerModes.Remove(TriggerMode.Hardware);
        }
      }
      // Creates a fresh queue before PostSubcomponentsInit records the first temperature into it.
      ClearTemperatures();
    }

    public override bool PostSubcomponentsInit()
    {
      // Seeds from tick count plus hash so several simulated modules get different jitter.
      _random = new Random(Environment.TickCount + GetHashCode());

      _runtimeState = SpectralModuleRuntimeState.Undefined;
      MeasurementParameter["ADCMax"].Value = System.Math.Max((long)EepAdcMax,(long)EepAdcMin);
      MeasurementParameter["ADCMin"].Value = System.Math.Min((long)EepAdcMax,(long)EepAdcMin);
      double min = System.Math.Min(EepIntegMax, EepIntegMin);
      double max = System.Math.Max(EepIntegMax, EepIntegMin);
      // Built from the ordered limits, so the lower bound is never above the upper one.
      IntegrationTimeMsWithRange = new IntegrationTime(min, min, max, IntegStepWidth);
      // Averages are fixed to the range 1 to 333.
      AverageWithRange = new Average(1u, 1u, 333u);
      CalculateWavelengths(out var wavelengthArray);
      int width = wavelengthArray.GetLine(0).Length;
      // Stores a linear fit: offset is the smallest wavelength and slope the span over width−1.
      // For 300 to 1050 nm on 444 pixels this is [300, ≈1.693, 0, 0, 0]; a single pixel gives
      // slope 0.
      CalibrationParameter["Calib_C_Coefficients"].Value = new SpectralArgument(new []{wavelengthArray.GetMinValue(), width > 1 ? (wavelengthArray.GetMaxValue() - wavelengthArray.GetMinValue()) / (width - 1) : 0, 0.0, 0.0, 0.0});
      
      MeasurementParameter["ModuleSerial"].Value = ModuleSerial;
      CalibrationParameter["Calib_ModuleSerial"].Value = ModuleSerial;
      CalibrationParameter["Calib_SerialNo"].Value = GetSimulationDeviceSerial(DeviceSerial);
      DateTime now = CalrefenDateTime.Now;
      // The manufacture date is set 7 days and 5 hours before the calibration date.
      CalibrationParameter["Calib_ManufactureDate"].Value = now - new TimeSpan(7,5,0,0);
      CalibrationParameter["Calib_CalibrationDate"].Value = now;

      // Must be set first because SetDefaultPara and TransmitPara return early when uninitialized;
      // any failure resets it and rethrows.
      IsInitialized = true;
      try
      {
        SetDefaultPara();
        TransmitPara();
        base.PostSubcomponentsInit();

        // Draws a temperature, queues it, then takes it as the last internal reference
        // temperature.
        Refresh(SupportedRefreshModes);
        RefreshTemperatures(TemperatureInC);
        RefreshTemperatureOfLastInternalRef();
      }
      catch (Exception)
      {
        IsInitialized = false;
        throw;
      }
      // Idle is reached only when every step above succeeded; after a failure the state stays
      // Undefined.
      _runtimeState = SpectralModuleRuntimeState.Idle;
      return true;
    }

    private void CalculateWavelengths(out SpectralArgument wavelengthArray)
    {
      // A missing source or an unreadable file both yield null and fall back to the linear axis.
      wavelengthArray = WavelengthArraySource?.ReadSpectrumFromAspectFile()?.WavelengthArray;
      if (wavelengthArray == null)
      {
        if (PixelNumber < 1)
        {
          throw new MissingObjectException(UniqueID,
                                           "Number of configured pixels less than 1 and no wavelength array source defined (or cannot be read).",
                                           Name);
        }
        if (MinWavelength >= MaxWavelength)
        {
          throw new MissingObjectException(UniqueID,
                                           "Configured minimum wavelength must be less than maximimum wavelength.",
                                           Name);
        }

        double[] polyCoeffs = new double[5];
        polyCoeffs[0] = MinWavelength;
        // A single pixel gets step 0, avoiding a division by zero.
        polyCoeffs[1] = PixelNumber > 1 ? (MaxWavelength - polyCoeffs[0]) / (PixelNumber - 1) : 0.0;
        double[] calculatedWL = new double[PixelNumber];

        // The evaluation helper also reports whether the resulting order is reversed.
        EvalWavelengthFromPolynomialFit(polyCoeffs, calculatedWL, true, true, out _invertedWavelengthOrder);
        wavelengthArray = new SpectralArgument(calculatedWL);
      }
      else
      {
        // A file array is sorted ascending in place, so it is never reported as reversed.
        wavelengthArray.Data[0].Sort();
        _invertedWavelengthOrder = false;
      }
      MeasurementParameter["WavelengthArray"].Value = wavelengthArray.GetLine(0);
      MeasurementParameter["ReversedOrder"].Value = _invertedWavelengthOrder;
    }

    /// <summary>
    /// Returns false before initialization; otherwise resets integration time and averages to their
    /// minimums.
    /// </summary>
    public override bool SetDefaultPara()
    {
      if (!IsInitialized)
      {
        return false;
      }

      IntegrationTimeMsWithRange.Value = IntegrationTimeMsWithRange.Min;
      AverageWithRange.Value = AverageWithRange.Min;

      return true;
    }

    public override void ResetMeasurement(Guid callerIdMu, Guid callerIdParent)
    {
      base.ResetMeasurement(callerIdMu, callerIdParent);
      // Also clears the frame's trigger registrations, which PrepareMeasurement adds again.
      Frame.ResetTriggerMask();
    }

    public override void PrepareMeasurement(Guid callerId, PropertyCollection param)
    {
      if (param == null)
      {
        throw new ArgumentNullException("param".Localize());
      }

      // Registers this slot's bit so the frame includes this module when it triggers.
      Frame.Register4Trigger(_triggerMask);

      // override values in all keys of param, discard unknown
      foreach (Property propOfParam in param)
      {
        //new requirement: "ignore" unknown values
        //ignore missing
          if (MeasurementParameter.Contains(propOfParam.Name))
                  {
            // Only names already present in MeasurementParameter are taken over, as clones; others
            // are ignored.
            MeasurementParameter[propOfParam.Name].Value = param[propOfParam.Name].Clone().Value;
          }
      }

      // Level choice example with defaults: sample through bypass gives 100, otherwise 80; minimum
      // reference gives 100 through bypass, otherwise 10; either maximum reference gives 100. Dark
      // only sets the dark flag.
      _isDarkSimulated = OperationBehavior == SpectralOperationBehavior.DarkMeasurementBehaviour;
      if (!_isDarkSimulated)
      {
        //simulated signal, depends on port
        _currentLevel = IsBypass ? SimulatedMaxLevel : SimulatedSampleLevel;

        //black, white and reference levels use their own simulation signal
        if (OperationBehavior == SpectralOperationBehavior.MinimumReferenceMeasurementBehaviour)
        {
          _currentLevel = IsBypass ? SimulatedMaxLevel : SimulatedMinLevel;
        }
        if (OperationBehavior == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour)
        {
          _currentLevel = SimulatedMaxLevel;
        }
        if (OperationBehavior == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)
        {
          _currentLevel = SimulatedMaxLevel;
        }
      }

      // Snaps any integration time just copied from param onto the step grid and into range.
      TransmitPara();
    }

    public override void StartMeasurement(Guid callerId)
    {
      if (!IsInitialized)
      {
        throw new NotInitializedException(UniqueID,"StartMeasurement",Name);
      }

      // While a hardware-triggered run is active, a restart only sets Measuring and keeps the due
      // time and cycle counter.
      if ((TriggerMode == TriggerMode.Hardware) && _hwTriggeredMeasurementRunning)
      {
        _runtimeState = SpectralModuleRuntimeState.Measuring;
        return;
      }

      Frame.StartMeasurement();

      // Averages × integration time in ticks, e.g. 10 × 2.5 ms = 25 ms = 250000 ticks.
      long measurementDuration = (long)(AverageWithRange.Value * IntegrationTimeMsWithRange.Value * (double)TimeSpan.TicksPerMillisecond);
      _measurementEndTimeInTicks = CalrefenDateTime.UtcNow.Ticks + measurementDuration;
      // 10000 ticks make one millisecond.
      _measurementEndTimeInTicks += MeasurementDelayMs * 10000;
      // CycleId stays null for a single measurement and starts at 0 for hardware-triggered or
      // streamed runs.
      CycleId = null;
      if (TriggerMode == TriggerMode.Hardware || StreamCycleIntervalMs > 0)
      {
        _measurementIntervalInTicks = StreamCycleIntervalMs * 10000;
        _measurementCount = (int)StreamCycleCount;
        _hwTriggeredMeasurementRunning = true;
        CycleId = 0;
      }
      // Drops any trigger signalled before this start.
      _simulatedHardwareTriggerFired = false;
      _runtimeState = SpectralModuleRuntimeState.Measuring;
    }

    public override void StopMeasurement(Guid callerId)
    {
      // Waits 100 ms before reporting Idle; clearing the run flag makes the next start compute a
      // new due time.
      Thread.Sleep(100);
      _runtimeState = SpectralModuleRuntimeState.Idle;
      _hwTriggeredMeasurementRunning = false;
    }

    /// <summary>
    /// Sets the flag that the next result-producing poll consumes in explicit-trigger mode.
    /// </summary>
    public void SignalHardwareTrigger()
    {
      _simulatedHardwareTriggerFired = true;
    }

    public override void CheckMeasuringAndCreateResult(Guid callerId)
    {
      // Polling with no started measurement is an error.
      if ((_runtimeState == SpectralModuleRuntimeState.Undefined) || (_runtimeState == SpectralModuleRuntimeState.Idle))
      {
        throw new DataServiceException(UniqueID,
                                       "No measurement running.",
                                       Name, null);
      }

      // A finished result is not replaced until StartMeasurement sets Measuring again.
      if (_runtimeState == SpectralModuleRuntimeState.Finished)
      {
        return;
      }
      // Returns without a result while the simulated time has not elapsed, or, in explicit
      // hardware streaming, once CycleId has reached the cycle count; a null CycleId never
      // satisfies that comparison.
      if ((SimulatedMeasuringTime && (CalrefenDateTime.UtcNow.Ticks < _measurementEndTimeInTicks)) ||
          (TriggerMode == TriggerMode.Hardware && StreamCycleCount > 0 && CycleId >= _measurementCount && RequireExplicitTriggering))
      {
        Thread.Sleep(1);
        return;
      }
      // Without a pending simulated trigger the poll returns and waits.
      if ((TriggerMode == TriggerMode.Hardware) && RequireExplicitTriggering && SupportsHardwareTrigger)
      {
        if (!_simulatedHardwareTriggerFired)
        {
          Thread.Sleep(1);
          return;
        }
      }
      _simulatedHardwareTriggerFired = false;

      SpectraMeasured++;
      // In single mode CycleId is null and null + 1 stays null.
      CycleId = CycleId + 1;
      double[] singleSpectrumWithMinMaxLevel = SimSpectralArgument.GetNewSimulatedSpectrum(
        (uint)WavelengthArray.Length, 
        IntegrationTimeMsWithRange.Value * Gain,
        AverageWithRange.Value, 
        SimulatedDarkOffset,
        _currentLevel, 
        AdcMax,
        _isDarkSimulated);

      // Row example: a pixel of 500 in row 0 becomes 510 in row 1 and 520 in row 2.
      double[][] resultLines = new double[ResultRows][];
      resultLines[0] = singleSpectrumWithMinMaxLevel;
      for (int lineIdx = 1; lineIdx < ResultRows; lineIdx++)
      {
        resultLines[lineIdx] = new double[singleSpectrumWithMinMaxLevel.Length];
        for (int col = 0; col < singleSpectrumWithMinMaxLevel.Length; col++)
        {
          resultLines[lineIdx][col] = resultLines[lineIdx - 1][col] + 10; 
        }
      }

      // The constructor sets UseLocalTime, so results carry local time unless it is changed.
      _result = new Spectrum(resultLines, 
                             WavelengthArray, 
                             UseLocalTime ? CalrefenDateTime.Now : CalrefenDateTime.UtcNow);

      // Each result draws a fresh jittered temperature and raises its status change.
      TemperatureInC = GetNextTemperature();
      Temperature = (float)TemperatureInC;
      DistanceInMm = (int)(DistanceInMmForSimulatedValues + (IsConstantDistance ? 0 : (_random.NextDouble() * 5)));
      DigInCounter = Frame.GetDiginCounters();
      StatusFlags = SpectralStatusFlags.None;
      WriteRawSpectrum();
      // The next due time is one interval after the previous due time, not after now, so streamed
      // cycles keep a fixed spacing.
      if (TriggerMode == TriggerMode.Hardware || StreamCycleIntervalMs > 0)
      {
        _measurementEndTimeInTicks += _measurementIntervalInTicks;
      }
      _runtimeState = SpectralModuleRuntimeState.Finished;
    }

    /// <summary>
    /// Rounds the integration time to a multiple of the step width and clamps it to the range.
    /// Example with the defaults: 0.14 / 0.1 rounds to 1, giving 0.1, which is below the minimum
    /// and becomes 0.14; 2.34 becomes 2.3.
    /// </summary>
    private void TransmitPara()
    {
      if (!IsInitialized)
      {
        return;
      }
      // round the integration time to the configured step width
      double integTimePixelcount = System.Math.Round(IntegrationTimeMsWithRange.Value / IntegrationTimeMsWithRange.StepWidth);

      integTimePixelcount *= IntegrationTimeMsWithRange.StepWidth;
      
      if (integTimePixelcount < IntegrationTimeMsWithRange.Min)
      {
        IntegrationTimeMsWithRange.Value = IntegrationTimeMsWithRange.Min;
      }
      else if (integTimePixelcount > IntegrationTimeMsWithRange.Max)
      {
        IntegrationTimeMsWithRange.Value = IntegrationTimeMsWithRange.Max;
      }
      else
      {
        IntegrationTimeMsWithRange.Value = integTimePixelcount;
      }
     }
    #endregion Implementing abstract methods of base-class
    #region Simulation specific properties

    private double _temperatureInC;
    /// <summary>
    /// With the default 46.4 the result lies from 46.4 up to but not including 48.4.
    /// </summary>
    protected double GetNextTemperature()
    {
      return TemperatureInGradForSimulatedValues + (IsConstantTemperature ? 0 :(_random.NextDouble() * 2) );
    }

    private ulong _triggerMask;
    private Random _random;
    private bool _simulatedHardwareTriggerFired;

    [Property("ProvideTemperatureAsResult", "Module.ProvideTemperatureAsResult", "General", "Module.ProvideTemperatureAsResultDescription", false)]
    public bool ProvideTemperatureAsResult { get; set; }

    #endregion Simulation specific properties
    #region StatusValues

    [StatusValueProperty("Module Temperature", StatusValueClass.Condition, StatusValueScope.Device,
      Unit = EngineeringUnitCode.C)]
    public double TemperatureInC
    {
      get { return _temperatureInC; }
      // Every assignment raises a status value change, including repeated equal values.
      protected set
      {
        _temperatureInC = value;
        OnStatusValuePropertyChanged(value);
      }
    }
    
    /// <summary>
    /// Holds at most the three most recent temperatures, oldest first.
    /// </summary>
    private ConcurrentQueue<double> _lastTemperatures;
    private double? _temperatureOfLastInternalRef;

    public void ClearTemperatures()
    {
      // Maybe the module was already initialized once, there are
      // left over values queued.
      _lastTemperatures = new ConcurrentQueue<double>();
      _temperatureOfLastInternalRef = null;
    }

    /// <summary>
    /// With no value given, a new temperature is drawn through Refresh, which throws before
    /// initialization.
    /// </summary>
    public void RefreshTemperatures(double? temperature)
    {
      if (!temperature.HasValue)
      {
        Refresh(ModuleStatusRefreshMode.Temperature);
        temperature = TemperatureInC;
      }

      _lastTemperatures.Enqueue(temperature.Value);

      // Drops the oldest entry once a fourth has been queued.
      if (_lastTemperatures.Count > 3)
      {
        _lastTemperatures.TryDequeue(out _);
      }
    }

    public void RefreshTemperatureOfLastInternalRef()
    {
      // An empty queue yields 0.0 here, not null.
      _temperatureOfLastInternalRef = _lastTemperatures.LastOrDefault();
    }

    /// <summary>
    /// Gets the recorded temperatures of the last three measurements
    /// </summary>
    /// <returns>Array of 0 to 3 temperatures of the last measurements</returns>
    public double[] GetTemperatures()
    {
      // Null only if ClearTemperatures has never run.
      return _lastTemperatures?.ToArray();
    }

    /// <summary>
    /// Gets the temperature recorded during the last internal reference spectrum measurement
    /// </summary>
    /// <returns>The temperature recorded during the last internal reference measurement, or null if undefined</returns>
    public double? GetTemperatureOfLastInternalRef()
    {
      return _temperatureOfLastInternalRef;
    }

    #endregion StatusValues
    #region IModuleControlStatus Members

    /// <summary>
    /// Throws before initialization; only the Temperature flag has an effect.
    /// </summary>
    public  void Refresh(ModuleStatusRefreshMode mode)
    {
      if (!IsInitialized)
      {
        throw new NotInitializedException(UniqueID,"", Name);
      }
      if (mode.HasFlag(ModuleStatusRefreshMode.Temperature))
      {
        TemperatureInC = GetNextTemperature();
      }
    }

    public ModuleStatusRefreshMode SupportedRefreshModes => ModuleStatusRefreshMode.Temperature;

    #endregion IModuleControlStatus Members
    #region ISpectralModule
    /// <summary>
    /// Nothing to synchronize in simulation; always reports success.
    /// </summary>
    public override bool SynchronizeTime()
    {
      return true;
    }
    #endregion ISpectralModule

    public override bool SupportsMeasDelayCommands => true;

    protected override bool SupportsWaveTraceInHardware => true;

    /// <summary>
    /// Flags a duplicate only for another simulated module on the same frame with equal slot and
    /// module index while both parent devices are enabled; disabled devices may share a position.
    /// </summary>
    protected override void AdvertiseAndCheckInternal(IComposable composable)
    {
      if (!(composable is SimSpectrometerModule sim))
      {
        return;
      }

      SimSpectrometerFrame myFrame = Frame;
      if (myFrame != sim.Frame)
      {
        return;
      }

      if ((SlotIndex == sim.SlotIndex) &&
          (ModuleIndex == sim.ModuleIndex) &&
          IsParentDeviceEnabled() &&
          composable.IsParentDeviceEnabled())
      {
        throw new DuplicateObjectException(UniqueID,
                                           composable.UniqueID,
                                           "spectrometer module with identical slot and module index",
                                           Name,
                                           composable.Name);
      }
    }
  }
