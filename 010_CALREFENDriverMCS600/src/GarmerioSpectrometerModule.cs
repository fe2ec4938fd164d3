/*
 * Drives one slot of a GARMERIO frame as a spectral module. It declares calibration and
 * stream-mode measurement parameters, packs them into the start parameter blocks that the frame
 * receives, and polls the frame for spectra. PreSubcomponentsInit checks the slot.
 * PrepareMeasurement copies parameters and fills _para4eoStartMeasurement and
 * _userPara4eoStartMeasurement. StartMeasurement hands both to the frame and sets a deadline.
 * CheckMeasuringAndCreateResult turns the frame's result into a Spectrum and maps its type code
 * onto OperationBehavior. Two modules on the same frame may not share a slot, which
 * IsDependentFrom and AdvertiseAndCheckInternal reject with DuplicateObjectException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Simulation;

namespace CALREFEN.Driver.MCS600
{
  /// <summary>
  /// This class serves as the CALREFEN driver for user-defined GARMERIO module. It implements 
  /// commands defined in the command table for the spectrometer library.
  /// </summary>
  [ComposableType(ComposableKind.SpectrometerModule, "GARMERIO Module", CompatibleNames = new[]{"GARMERIO Module","PelbeVel Module"})]
  public class GarmerioSpectrometerModule : SpectralModuleBase, ISlot
  {
    #region ModuleParameters

    // Absolute UTC deadline in ticks, set by StartMeasurement and passed to Frame.GetResult on
    // every poll.
    private long _timeoutTimeInTicks;
    // The start parameter blocks are reset by SetDefaultPara, filled by PrepareMeasurement and
    // passed by ref to Frame.StartMeasurement. GetResult also receives the user block's nRequestID
    // by ref.
    private Ethspec.dev_param_t _para4eoStartMeasurement;
    private Ethspec.userpara_t _userPara4eoStartMeasurement;
    // Multiplied by the integration time in ms to give the integration time sent when a
    // measurement starts.
    private uint _pixelClock;
    private DateTime _measTime;
    private ushort _pixelNumber;
    // When true, the next internal maximum reference result is discarded, and the flag is then
    // cleared.
    private bool _skipFirstReference;

    // First linked frame, or null when no frame is linked. SupportsGarmerioCommands reports
    // whether one exists.
    private GarmerioSpectrometerFrame Frame
    {
      get { return Frames.FirstOrDefault(); }
    }

    public override bool SupportsGarmerioCommands
    {
      get { return Frame != null; }
    }

    [ComposableLink(ComposableKind.SpectrometerFrame, new[] { "GARMERIO Frame" }, 0, 1, 1)]
    public IComposableCollection<GarmerioSpectrometerFrame> Frames { get; set; }

    [Property("slotindex", "Slot index", "Hardware Reference", "SlotIndex_Description", 0u, EditorType = EditorType.ComboBox)]
    public uint SlotIndex { get; set; }
    #endregion

    #region ModuleCommand
    // Replaces the choices of the slotindex property with the zero-based slots 0 to 3, labelled 1
    // to 4. First throws if the base list holds no slotindex entry.
    protected override List<PropertyAttribute> UpdateComposableProperties(List<PropertyAttribute> properties)
    {
      properties = base.UpdateComposableProperties(properties);
      properties.First(x => x.Name == "slotindex").AvailableValues = new object[]
      {

        new AnnotatedValue((uint)0, "1"),
        new AnnotatedValue((uint)1, "2"),
        new AnnotatedValue((uint)2, "3"),
        new AnnotatedValue((uint)3, "4"),
      };
      return properties;
    }
    #endregion

    #region CoefficientHandling

    // Overlays int, uint and float on the same four bytes. lowWord reads offset 0 and highWord
    // reads offset 2, which lets a float's bit pattern be split into two 16-bit words. On a
    // little-endian machine lowWord is the less significant half.
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    private struct ConvertUnion
    {
      [FieldOffset(0)]
      public int signedValue;
      [FieldOffset(0)]
      public uint unsignedValue;
      [FieldOffset(0)]
      public float singleValue;
      [FieldOffset(0)]
      public UInt16 lowWord;
      [FieldOffset(2)]
      public UInt16 highWord;
    }

    // Always returns a five-element array. Requesting the auto-reference channel reads three
    // coeffs values plus coeffRef3 and coeffRef4 when DoHasAutoRef allows it. Without the
    // auto-reference channel, the coefficient source depends on eep.flags. The method returns
    // false only when auto-reference is requested but not available.
    public static unsafe bool GetCalibCoeffsFromEep(out double[] fCoeff, ref Ethspec.eepromIDMcs600 eep, bool bAutoReferenceChannel)
    {
      var bRet = true;
      fCoeff = new double[5];

      if (bAutoReferenceChannel)
      {
        if (DoHasAutoRef(ref eep))
        {
          // fixed pins the struct's inline buffer so it can be read through a pointer. Only its
          // first three elements are read here.
          fixed (double* refCoeffs = &eep.coeffs.FixedElementField)
          {
            for (int index = 0; index < 3; ++index)
            {
              fCoeff[index] = refCoeffs[index];
            }
          }

          fCoeff[3] = eep.coeffRef3;
          fCoeff[4] = eep.coeffRef4;
        }
        else
        {
          // The result is then {0, 1, 0, 0, 0}, and the false return tells the caller that no
          // auto-reference coefficients were found.
          fCoeff[1] = 1.0; // Disable normalization
          bRet = false;
        }
      }
      else
      {
        // The bit with value 2 selects all five values from c. Otherwise only three values come
        // from coeffs, and elements 3 and 4 stay 0.
        if ((eep.flags & 2) != 0)
        {
          fixed (double* refCoeffs = &eep.c.FixedElementField)
          {
            for (int index = 0; index < 5; ++index)
            {
              fCoeff[index] = refCoeffs[index];
            }
          }
        }
        else
        {
          fixed (double* refCoeffs = &eep.coeffs.FixedElementField)
          {
            for (int index = 0; index < 3; ++index)
            {
              fCoeff[index] = refCoeffs[index];
            }
          }
        }

      }
      return bRet;
    }

    private static bool DoHasAutoRef(ref Ethspec.eepromIDMcs600 eep)
    {
      return false;
    }

    #endregion

    #region ModuleLifeTime

    // Does nothing and returns false before initialization. Otherwise it drops integration time
    // and averaging to their minimums and clears both start parameter blocks.
    public override bool SetDefaultPara()
    {
      if (!IsInitialized)
        return false;

      IntegrationTimeMsWithRange.Value = IntegrationTimeMsWithRange.Min;

      AverageWithRange.Value = AverageWithRange.Min;

      Ethspec.ResetPara4Start(ref _para4eoStartMeasurement, ref _userPara4eoStartMeasurement);
      return true;
    }

    public GarmerioSpectrometerModule()
    {
      CalibrationParameter.Add(new Property("Calib_ModuleSerial", typeof(string), string.Empty));
      CalibrationParameter.Add(new Property("Calib_C_Coefficients", typeof(SpectralArgument), new SpectralArgument()));
      CalibrationParameter.Add(new Property("Calib_SerialNo", typeof(string), "0"));
      CalibrationParameter.Add(new Property("Calib_ManufactureDate", typeof(DateTime), default(DateTime)));
      CalibrationParameter.Add(new Property("Calib_CalibrationDate", typeof(DateTime), default(DateTime)));
      // Removing before adding replaces any entry the base class registered under the same name.
      // The new entries have double or UInt16 types and zero defaults.
      CalibrationParameter.Remove("Calib_IntegrationTimeMinMs");
      CalibrationParameter.Add(new Property("Calib_IntegrationTimeMinMs", typeof(double), 0.0));
      CalibrationParameter.Remove("Calib_IntegrationTimeMaxMs");
      CalibrationParameter.Add(new Property("Calib_IntegrationTimeMaxMs", typeof(double), 0.0));
      CalibrationParameter.Remove("Calib_PixelNumb");
      CalibrationParameter.Add(new Property("Calib_PixelNumb", typeof(UInt16), 0 ));

      // Only these three external trigger modes are offered. In PrepareMeasurement,
      // ExternalBothEdge forces single measurement and FrameDependentExternalBothEdge forces plate
      // recognition.
      _availableTriggerModes = new TriggerModeCollection(new List<TriggerMode>{TriggerMode.ExternalRisingEdge,TriggerMode.ExternalBothEdge,TriggerMode.FrameDependentExternalBothEdge});

      const string garmerioCategory = "Stream mode";
      // The stream-mode parameters below are read in PrepareMeasurement only when the module runs
      // in stream mode with plate recognition on.
      MeasurementParameter.Add(new Property("OptoAutomaticPlateRecognition", false)
      {DisplayName = "Automatic plate recognition", Description = "If not checked a longscan will be performed", Category = garmerioCategory, IsVisible = false, SortOrder = 10000 });
      MeasurementParameter.Add(new Property("OptoMonitorPixel", typeof(UInt16), 124u)
      {DisplayName = "Pixel to monitor", Description = "Zero based index of pixel to monitor", Category = garmerioCategory, SortOrder = 10010 });
      MeasurementParameter.Add(new Property("OptoPixelAverage", typeof(UInt16), 1u)
      {DisplayName = "Pixel average", Description = "+/- pixel to be used for averaging around the monitored pixel", Category = garmerioCategory, SortOrder = 10011, IsVisible = false });
      MeasurementParameter.Add(new Property("OptoMeasBoxWidth", typeof(UInt16), 2u)
      {DisplayName = "Measurement box width", Description = "as scan number", Category = garmerioCategory, SortOrder = 10020 });
      MeasurementParameter.Add(new Property("OptoSafetyInMs", typeof(UInt16), 100u)
      {DisplayName = "Delay After Edge [ms]", Description = "after edge in ms", Category = garmerioCategory, SortOrder = 10070 });
      MeasurementParameter.Add(new Property("OptoMeasBoxHeightInPercent", typeof(float), 1f)
      {DisplayName = "Measurement box height", Description = "in % of maximum energy", Category = garmerioCategory, SortOrder = 10030 });
      MeasurementParameter.Add(new Property("OptoDarkEvery", typeof(UInt16), 20u)
      {DisplayName = "Dark measurement every", Description = "Number of plates before refreshing the dark measurement (0 means never)", Category = garmerioCategory, SortOrder = 10050 });
      MeasurementParameter.Add(new Property("OptoFloatingReference", false)
      {DisplayName = "Floating reference", Description = "", Category = garmerioCategory, SortOrder = 10060 });
      MeasurementParameter.Add(new Property("OptoLevelDiffInPercent", typeof(float), 4f)
      {DisplayName = "Gap reference/sample", Description = "Difference between maximum reference and sample energy in %", Category = garmerioCategory, SortOrder = 10040 });
    }

    //this is necessary because on some spectrometers it is not possible to measure ref and scan seperated (ABBA -> ABBA...)
    //because of the changed measuring time for every scan the measuring time for ref and scan is not equal -> problems!!!
    //this problems don't come, if there is only measured one kind of spectrum (only ref or scan)
    public bool IsSingleMeasurement { get; set; }

    // After the base check, two GARMERIO modules on the same frame and the same slot raise
    // DuplicateObjectException instead of returning true. Any other pairing counts as independent.
    public override bool IsDependentFrom(ISpectralModule comparer)
    {
      if (base.IsDependentFrom(comparer))
      {
        return true;
      }

      var otherPxCalc = comparer as GarmerioSpectrometerModule;
      if (otherPxCalc == null)
      {
        return false;
      }

      if (Frame != otherPxCalc.Frame)
      {
        return false;
      }

      if (SlotIndex == otherPxCalc.SlotIndex)
      {
        throw new DuplicateObjectException(UniqueID, comparer.UniqueID, "spectrometer module", Name, comparer.Name);
      }

      return false;
    }

    // Rejects slot indices above 3, matching the four choices offered in the editor, before
    // subcomponents initialize. It needs a linked frame because it then copies UseLocalTime to it.
    public override void PreSubcomponentsInit()
    {
      if (SlotIndex >= 4)
      {
        throw new MissingObjectException(UniqueID, "Invalid slot index for module", Name);
      }

      Frame.UseLocalTime = UseLocalTime;
    }


    public override void ResetMeasurement(Guid callerIdMu, Guid callerIdParent)
    {
      // The frame's buffers for this slot are cleared before the base reset runs.
      Frame.ResetBuffers(SlotIndex,callerIdMu,IsBypass);
      base.ResetMeasurement(callerIdMu, callerIdParent);
    }

    public override void PrepareMeasurement(Guid callerId, PropertyCollection param)
    {
      if (param == null)
      {
        throw new ArgumentNullException("param".Localize());
      }

      // Only names already declared in MeasurementParameter are copied, each from a clone of the
      // incoming value. Unknown names are ignored.
      foreach (var propertyKeyValuePair in param)
      {
        if (MeasurementParameter.Contains(propertyKeyValuePair.Name))
        {
          MeasurementParameter[propertyKeyValuePair.Name].Value = param[propertyKeyValuePair.Name].Clone().Value;
        }
      }

      // The result is truncated to uint. For example, a pixel clock of 1000 and 2.5 ms give 2500.
      _para4eoStartMeasurement.integrationTime = (uint)(_pixelClock * IntegrationTimeMsWithRange.Value); // integration time for start measurement should be set and is not needed for GetMultipleSpecMessage and GetSpecMessage

      // Stream mode needs a sequence read of sample measurements that is not triggered by
      // ExternalBothEdge. For example, Sequence with SampleMeasurementBehaviour and
      // ExternalRisingEdge gives false. In single mode the opto fields and nApplicationMode are
      // left untouched, so they keep their earlier values.
      IsSingleMeasurement = ReadMode != ReadMode.Sequence || OperationBehavior != SpectralOperationBehavior.SampleMeasurementBehaviour || TriggerMode == TriggerMode.ExternalBothEdge;

      //only supported for Garmerio
      _userPara4eoStartMeasurement.nAverage = (Int16) AverageWithRange.Value;

      var convert = new ConvertUnion();
      if (!IsSingleMeasurement)
      {
        // Plate recognition is on when frame-dependent triggering is selected or the parameter is
        // checked. nApplicationMode mirrors the result as 1 or 0.
        _userPara4eoStartMeasurement.nOptoAutomaticPlateRecognition = TriggerMode == TriggerMode.FrameDependentExternalBothEdge || (bool)MeasurementParameter["OptoAutomaticPlateRecognition"].Value ? (ushort)1 : (ushort)0;
        _userPara4eoStartMeasurement.nApplicationMode = _userPara4eoStartMeasurement.nOptoAutomaticPlateRecognition;

        if (_userPara4eoStartMeasurement.nApplicationMode != 0) // Automatic Plate Recognition
        {
          _userPara4eoStartMeasurement.nOptoMonitorPixel = (UInt16)MeasurementParameter["OptoMonitorPixel"].Value;
          _userPara4eoStartMeasurement.nOptoPixelAverage = (UInt16)MeasurementParameter["OptoPixelAverage"].Value;
          _userPara4eoStartMeasurement.nOptoMeasBoxWidth = (UInt16)MeasurementParameter["OptoMeasBoxWidth"].Value;
          _userPara4eoStartMeasurement.nOptoSafety = (UInt16)MeasurementParameter["OptoSafetyInMs"].Value;
          _userPara4eoStartMeasurement.nOptoDelay = 0;

          // The percentage becomes a fraction and its 32-bit float pattern is sent as two 16-bit
          // words. For example, 1 % becomes 0.01f, which ConvertUnion then splits into highWord
          // and lowWord.
          convert.singleValue = (float)MeasurementParameter["OptoMeasBoxHeightInPercent"].Value;
          convert.singleValue = convert.singleValue / 100;
          _userPara4eoStartMeasurement.nOptoMeasBoxHeight_highWordOfSingle = convert.highWord;
          _userPara4eoStartMeasurement.nOptoMeasBoxHeight_lowWordOfSingle = convert.lowWord;

          _userPara4eoStartMeasurement.nOptoDarkEvery = (UInt16)MeasurementParameter["OptoDarkEvery"].Value;
          _userPara4eoStartMeasurement.nOptoFloatingReference = (bool)MeasurementParameter["OptoFloatingReference"].Value ? (ushort)1 : (ushort)0;

          convert.singleValue = (float)MeasurementParameter["OptoLevelDiffInPercent"].Value;
          convert.singleValue = convert.singleValue / 100;
          _userPara4eoStartMeasurement.nOptoLevelDiff_highWordOfSingle = convert.highWord;
          _userPara4eoStartMeasurement.nOptoLevelDiff_lowWordOfSingle = convert.lowWord;
        }
        //else -> nothing more to do
      }
      //else -> nothing more to do

    }

    // Receives each spectrum by ref from Frame.GetResult and starts out empty.
    private double[] _measSpec = new double[0];

    public override void StartMeasurement(Guid callerId)
    {
      if (!IsInitialized)
      {
        throw new NotInitializedException(UniqueID, "StartMeasurement", Name);
      }

      // With plate recognition requested, the first internal reference is skipped if the frame
      // does not report recognition for this slot. If the frame does report it, the flag keeps its
      // previous value. Without plate recognition the flag is cleared.
      if (_userPara4eoStartMeasurement.nApplicationMode != 0) // Automatic Plate Recognition
      {
        if (!Frame.IsAutomaticPlateRecognition(SlotIndex))
        {
          _skipFirstReference = true;
        }
      }
      else
      {
        _skipFirstReference = false;
      }

      // The first argument is true for stream mode, that is, when IsSingleMeasurement is false.
      Frame.StartMeasurement(!IsSingleMeasurement, IsBypass, SlotIndex, callerId, ref _para4eoStartMeasurement, ref _userPara4eoStartMeasurement);

      // Error detection should not lead to "infinite" waiting time, we allow 5s on top of the expected measuring time
      var milliSecPerSpectrum = AverageWithRange.Value * IntegrationTimeMsWithRange.Value;
      // For example, 10 averages of 50 ms give 500 ms, so the deadline is now plus 5500 ms.
      // Fractional milliseconds are truncated.
      _timeoutTimeInTicks = CalrefenDateTime.UtcNow.Ticks + ((long)milliSecPerSpectrum + 5000) * TimeSpan.TicksPerMillisecond;

      _runtimeState = SpectralModuleRuntimeState.IsMeasuring;
    }

    // Returns the state to IsInitialized, so a later CheckMeasuringAndCreateResult throws.
    public override void StopMeasurement(Guid callerId)
    {
      Frame.StopMeasurement(IsBypass, SlotIndex, callerId);
      _runtimeState = SpectralModuleRuntimeState.IsInitialized;
    }

    // Each call polls once. It throws when no measurement is running and returns at once once a
    // spectrum has been accepted. When the frame has no result yet, the state stays IsMeasuring so
    // the caller can poll again.
    public override void CheckMeasuringAndCreateResult(Guid callerId)
    {
      if (_runtimeState == SpectralModuleRuntimeState.WasInitialized || _runtimeState == SpectralModuleRuntimeState.IsInitialized)
      {
        throw new DataServiceException(UniqueID, "No measurement running.", Name);
      }

      if (_runtimeState == SpectralModuleRuntimeState.HasMeasured) return;

      UInt32 type = 0;
      if (Frame.GetResult(IsBypass, SlotIndex, callerId, ref _userPara4eoStartMeasurement.nRequestID, _invertedWavelengthOrder, _pixelNumber, _timeoutTimeInTicks, ref _measSpec, ref _measTime, ref type))
      {
        ++SpectraMeasured;

        // The frame's time is moved back by the whole acquisition time, for example 50 ms × 10 =
        // 500 ms earlier.
        _result = new Spectrum(_measSpec, WavelengthArray, _measTime.AddMilliseconds(-IntegrationTimeMsWithRange.Value * AverageWithRange.Value));

        // Type codes 1 to 4 choose the behaviour. Any other code leaves OperationBehavior as it
        // was.
        switch (type)
        {
          case 1:
            OperationBehavior = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern;
            break;
          case 2:
            OperationBehavior = SpectralOperationBehavior.SampleMeasurementBehaviour;
            break;
          case 3:
            OperationBehavior = SpectralOperationBehavior.DarkMeasurementBehaviour;
            break;
          case 4:
            OperationBehavior = SpectralOperationBehavior.MaximumReferenceMeasurementBehaviour;
            break;
        }

        // A skipped reference still counts in SpectraMeasured. It clears _result and leaves the
        // state at IsMeasuring, so the next poll fetches another spectrum. The flag flips to
        // false, so only one reference is skipped.
        if (_skipFirstReference && OperationBehavior == SpectralOperationBehavior.MaximumReferenceMeasurementBehaviourIntern)
        {
          _skipFirstReference = !_skipFirstReference;
          Logger.Information(Name, "Skipping first reference spectrum because of uncertainty...", false);
          _result = null;
          return;
        }

        // Only accepted spectra are written raw, and only they end the poll cycle with
        // HasMeasured.
        WriteRawSpectrum();
        _runtimeState = SpectralModuleRuntimeState.HasMeasured;
      }
    }
    #endregion

    public override bool SynchronizeTime()
    {
      return Frame.SynchronizeTime(UseLocalTime);
    }

    // Same slot rule as IsDependentFrom, but sharing a frame and slot is an error only when both
    // parent devices are enabled. A disabled device may therefore reuse a slot.
    protected override void AdvertiseAndCheckInternal(IComposable composable)
    {
      var otherPxCalc = composable as GarmerioSpectrometerModule;
      if (otherPxCalc == null)
      {
        return;
      }

      if (Frame != otherPxCalc.Frame)
      {
        return;
      }

      if (SlotIndex == otherPxCalc.SlotIndex && IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
      {
        throw new DuplicateObjectException(UniqueID, composable.UniqueID, "spectrometer module", Name, composable.Name);
      }
    }
  }
}
