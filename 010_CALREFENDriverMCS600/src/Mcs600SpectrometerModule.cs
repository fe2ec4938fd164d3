/*
 * Drives one spectrometer module in an MCS600/CORONA PLUS frame, addressed by slot 0 to 3 and
 * module index 0 or 1, and passes all hardware traffic to the first linked frame. SetDefaultPara
 * fills the baseline job and start parameters. PrepareMeasurement copies the caller's parameters,
 * decides between single and streamed mode and transmits them. StartMeasurement arms the frame and
 * sets a deadline, and repeated CheckMeasuringAndCreateResult polls build a Spectrum each time the
 * frame returns data. StopMeasurement leaves stream mode and forces the parameters to be sent
 * again.
 */
namespace CALREFEN.Driver.MCS600
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using System.Net;

  using CALREFEN.Babel;
  using CALREFEN.Common;
  using CALREFEN.Common.Constants;
  using CALREFEN.Common.Data;
  using CALREFEN.Common.Utility;
  using CALREFEN.Composables;
  using CALREFEN.Driver.Constants;
  using CALREFEN.Driver.Core;
  using CALREFEN.Driver.Exceptions;
  using CALREFEN.Driver.Spectrometer;

  [ComposableType(ComposableKind.SpectrometerModule, "MCS600|CORONA PLUS Module")]
  public class Mcs600SpectrometerModule : SpectralModuleBase, ISlot
  {
    // measurement fields
    private long _timeoutTimeInTicks;
    /// <summary>
    /// When this flag is set, SetDefaultPara doubles the line length, and the flag is passed to the
    /// frame whenever results are read or reset.
    /// </summary>
    private bool _isDualMouse;

    private CoronaPlusType _coronaPlusType;

    private uint _triggerMask;

    /// <summary>
    /// Starts as an empty array and is filled by reference in the frame's GetResult before being
    /// wrapped in the Spectrum result.
    /// </summary>
    private double[] _measSpec = new double[0];

    /// <summary>
    /// These parameter structures persist across calls. SetDefaultPara writes the baseline values,
    /// and TransmitPara overwrites the timing and sequence fields before each send.
    /// </summary>
    private EthspecOem.job_param_t _para4eoSetJobParameters;
    private EthspecOem.dev_param_t _para4eoStartMeasurement;
    private EthspecOem.userpara_t _userPara4eoStartMeasurement;
    private DateTime _measTime;
    private ushort _pixelNumber;
    private EthspecOem.slot_information_t _info;

    private bool _ismoduleFW2_19;

    /// <summary>
    /// This flag is true while a streamed measurement runs. It blocks TransmitPara and stops
    /// StartMeasurement from arming the frame again.
    /// </summary>
    private bool _isStreamMode;
    /// <summary>
    /// Counts the results taken in the current stream, and CheckMeasuringAndCreateResult compares
    /// it with StreamCycleCount.
    /// </summary>
    private uint _streamCount;

    [ComposableLink(ComposableKind.SpectrometerFrame, new[] { "MCS600|CORONA PLUS Frame" }, 0, 1, 1)]
    public IComposableCollection<Mcs600SpectrometerFrame> Frames { get; set; }

    [Property("slotindex", "Slot index", "Hardware Reference", "SlotIndex_Description", (uint)0, EditorType = EditorType.ListBox)]
    public uint SlotIndex { get; set; }

    [Property("moduleindex", "Module index", "Hardware Reference", "ModuleIndex_Description", (uint)0, EditorType = EditorType.ListBox)]
    public uint ModuleIndex { get; set; }

    [Property("HardwareTriggerEnabled", "Mcs600SpectrometerModule_HardwareTriggerEnabled_Name", "Hardware Reference", "Mcs600SpectrometerModule_HardwareTriggerEnabled_Description", true)]
    public bool HardwareTriggerEnabled { get; set; }

    /// <summary>
    /// The editor lists the zero-based indices with one-based labels: slots 0 to 3 appear as 1 to
    /// 4, and modules 0 and 1 appear as 1 and 2. First throws if either property is missing from
    /// the base list.
    /// </summary>
    protected override List<PropertyAttribute> UpdateComposableProperties(List<PropertyAttribute> properties)
    {
      properties = base.UpdateComposableProperties(properties);

      properties.First(x => x.Name == "slotindex").AvailableValues = new object[]
      {
        new AnnotatedValue(0U, "1"),
        new AnnotatedValue(1U, "2"),
        new AnnotatedValue(2U, "3"),
        new AnnotatedValue(3U, "4"),
      };

      properties.First(x => x.Name == "moduleindex").AvailableValues = new object[]
      {
        new AnnotatedValue(0U, "1"),
        new AnnotatedValue(1U, "2"),
      };

      return properties;
    }

    private Mcs600SpectrometerFrame Frame
    {
      get { return this.Frames.FirstOrDefault(); }
    }

    /// <summary>
    /// This is false only when the read mode is Timed, the behavior is Continuous and the trigger
    /// mode is neither Manual nor Software. PrepareMeasurement computes it, and
    /// PreSubcomponentsInit sets it back to true.
    /// </summary>
    private bool IsSingleMeasurement { get; set; }

    /// <summary>
    /// Adds the module-specific calibration entries. Several names are removed before being added
    /// again, so that each carries this module's type and default value.
    /// </summary>
    public Mcs600SpectrometerModule()
    {
      this.CalibrationParameter.Add(new Property("Calib_ModuleSerial", typeof(string), string.Empty));
      this.CalibrationParameter.Add(new Property("Calib_C_Coefficients", typeof(SpectralArgument), new SpectralArgument()));
      this.CalibrationParameter.Add(new Property("Calib_SerialNo", typeof(string), "0"));
      this.CalibrationParameter.Add(new Property("Calib_ManufactureDate", typeof(DateTime), new DateTime()));
      this.CalibrationParameter.Add(new Property("Calib_CalibrationDate", typeof(DateTime), new DateTime()));
      this.CalibrationParameter.Remove("Calib_IntegrationTimeMinMs");
      this.CalibrationParameter.Add(new Property("Calib_IntegrationTimeMinMs", typeof(double), 0.0));
      this.CalibrationParameter.Remove("Calib_IntegrationTimeMaxMs");
      this.CalibrationParameter.Add(new Property("Calib_IntegrationTimeMaxMs", typeof(double), 0.0));
      this.CalibrationParameter.Remove("Calib_PixelNumb");
      this.CalibrationParameter.Add(new Property("Calib_PixelNumb", typeof(ushort), 0));
      this.CalibrationParameter.Remove("Calib_SpectrumOffset");
      this.CalibrationParameter.Add(new Property("Calib_SpectrumOffset", typeof(int), "0"));
      this.CalibrationParameter.Remove("Calib_SpectrumFactor");
      this.CalibrationParameter.Add(new Property("Calib_SpectrumFactor", typeof(double), "1") { IsReadOnly = true });
      this.CalibrationParameter.Remove("Calib_CoronaPlusType");
      this.CalibrationParameter.Add(new Property("Calib_CoronaPlusType", typeof(byte), 0U));
    }

    /// <summary>
    /// Two modules on the same frame and slot count as dependent, while an identical slot and
    /// module index throws. For example, slot 2 module 0 against slot 2 module 1 returns true, and
    /// slot 2 module 0 against itself throws.
    /// </summary>
    public override bool IsDependentFrom(ISpectralModule comparer)
    {
      if (base.IsDependentFrom(comparer))
      {
        return true;
      }

      var module = comparer as Mcs600SpectrometerModule;

      if (module == null)
      {
        return false;
      }

      if (Frame != module.Frame)
      {
        return false;
      }

      if (this.SlotIndex == module.SlotIndex)
      {
        if (this.ModuleIndex == module.ModuleIndex)
        {
          throw new DuplicateObjectException(
            this.UniqueID,
            comparer.UniqueID,
            "spectrometer module",
            this.Name,
            comparer.Name);
        }

        return true;
      }

      return false;
    }

    /// <summary>
    /// In Timed read mode, dependent modules must share identical measurement parameters.
    /// </summary>
    public override bool RequireIdenticalMeasParaForDependentModule
    {
      get { return this.ReadMode == ReadMode.Timed; }
    }

    public override void PreSubcomponentsInit()
    {
      // The indices are zero-based, but the messages show them one-based, so a module index of 2
      // is reported as '3'.
      if (this.ModuleIndex > 1)
      {
        throw new MissingObjectException(
          this.UniqueID,
          string.Format("Invalid module index '{0}'", this.ModuleIndex + 1),
          this.Name);
      }

      if (this.SlotIndex >= 4)
      {
        throw new MissingObjectException(
          this.UniqueID,
          string.Format("Invalid slot index '{0}' for module", this.SlotIndex + 1),
          this.Name);
      }

      // Passes the module's time setting to the frame, and each initialization starts in single
      // mode with no stream running.
      this.Frame.UseLocalTime = this.UseLocalTime;
      this._isStreamMode = false;
      this.IsSingleMeasurement = true;
    }

    private static CoronaPlusType ConvertByteToCoronaPlusType(byte inp)
    {
      foreach (CoronaPlusType typePossibility in Enum.GetValues(typeof(CoronaPlusType)))
      {
        if ((uint)typePossibility == inp)
        {
          return typePossibility;
        }
      }

      // A byte that matches no declared member maps to default(CoronaPlusType), which is the enum
      // value 0.
      return default(CoronaPlusType);
    }
    /// <summary>
    /// returns the determined calibration coefficients
    /// </summary>
    /// <returns>false if the autoreference channel is requested but not available</returns>
    /// <param name="eep">eeprom structure</param>
    /// <param name="bAutoReferenceChannel">whether autoreference channel requested</param>
    /// <param name="fCoeff">return calibration coefficients</param>
    public static unsafe bool GetCalibCoeffsFromEep(out double[] fCoeff, ref EthspecOem.eepromIDMcs600 eep, bool bAutoReferenceChannel)
    {
      bool bRet = true;
      // The array always holds five entries. Any entry that is not copied stays 0.0, so the
      // three-coefficient paths leave indices 3 and 4 at zero.
      fCoeff = new double[5];
      if (bAutoReferenceChannel)
      {
        // CORONA header with persistent autoreference channel information
        if (DoHasAutoRef(ref eep))
        {
          fixed (double* pc = eep.coeffs)
          {
            for (int ne = 0; ne < 3; ne++)
            {
              fCoeff[ne] = pc[ne];
            }
          }

          // In this path the first three coefficients come from coeffs, and the two higher terms
          // come from the separate coeffRef fields.
          fCoeff[3] = eep.coeffRef3;
          fCoeff[4] = eep.coeffRef4;
        }
        else
        {
          // The fallback yields 0, 1, 0, 0, 0 and reports that autoreference data is unavailable.
          fCoeff[1] = 1.0;
          bRet = false;
        }
      }
      else if ((eep.flags & 2) != 0)
      {
        // spectrometer header with custom coefficients
        fixed (double* pc = eep.c)
        {
          // When flag bit value 2 is set, all five entries come from c, whereas the default path
          // copies only three from coeffs.
          for (int ne = 0; ne < 5; ne++)
          {
            fCoeff[ne] = pc[ne];
          }
        }
      }
      else
      {
        // spectrometer header with default coefficients
        fixed (double* pc = eep.coeffs)
        {
          for (int ne = 0; ne < 3; ne++)
          {
            fCoeff[ne] = pc[ne];
          }
        }
      }

      return bRet;
    }

    /// <summary>
    /// Autoreference needs flag bit value 32 and a corona_type from the listed cases. Any other
    /// type returns false even when the flag is set.
    /// </summary>
    private static bool DoHasAutoRef (ref EthspecOem.eepromIDMcs600 eep)
    {
      bool bRet = (eep.flags & 32) != 0;
      if (bRet)
      {
        switch ((CoronaPlusType)eep.corona_type)
        {
          case CoronaPlusType.CORONA_PLUS_DW_UV_VIS_STD:
          case CoronaPlusType.CORONA_PLUS_DW_VIS_STD:
          case CoronaPlusType.CORONA_PLUS_DW_VIS_NIR_STD:
          case CoronaPlusType.CORONA_PLUS_DW_NIR:
          case CoronaPlusType.CORONA_PLUS_UV_VIS_1:
          case CoronaPlusType.CORONA_PLUS_UV_VIS_2:
          case CoronaPlusType.CORONA_PLUS_RAD_VIS:
          case CoronaPlusType.CORONA_PLUS_LUM_VIS:
          case CoronaPlusType.CORONA_PLUS_QE_ATOP:
            break;
          default:
            bRet = false;
            break;
        }
      }
      return bRet;
    }

    /// <summary>
    /// Returns false before initialization and changes nothing. Otherwise it sets the integration
    /// time and average to their minima, writes the baseline job fields and resets the start
    /// parameters. The line length is the pixel count, doubled in dual mode, so 1024 pixels become
    /// 2048. Finally it forces the frame to resend the slot's parameters, and it returns true in
    /// every such case.
    /// </summary>
    public override bool SetDefaultPara()
    {
      if (!this.IsInitialized)
      {
        return false;
      }

      bool bRet = true;

      this._para4eoSetJobParameters.type = 2;

      this.IntegrationTimeMsWithRange.Value = this.IntegrationTimeMsWithRange.Min;
      this.AverageWithRange.Value = this.AverageWithRange.Min;
      this._para4eoSetJobParameters.pulse_width = 0;
      this._para4eoSetJobParameters.average_flag = 1;
      this._para4eoSetJobParameters.preparation = 1;
      this._para4eoSetJobParameters.period = 0;
      this._para4eoSetJobParameters.sequence_count = 1;
      this._para4eoSetJobParameters.trigger_mode = 1;
      this._para4eoSetJobParameters.trigger_count = 0;
      this._para4eoSetJobParameters.trigger_ignore = 0;
      this._para4eoSetJobParameters.transmit_order = 0;

      EthspecOem.ResetPara4Start(ref this._para4eoStartMeasurement, ref this._userPara4eoStartMeasurement);
      this._para4eoStartMeasurement.line_len = this._pixelNumber;
      if (this._isDualMouse)
      {
        this._para4eoStartMeasurement.line_len *= 2;
      }

      this._para4eoStartMeasurement.count = uint.MaxValue;
      // nCommonType is stored in network byte order (big-endian), as nAverage is in TransmitPara.
      this._userPara4eoStartMeasurement.nCommonType = IPAddress.HostToNetworkOrder((short)513);

      this.ForceParameterTransmission2Module(this.SlotIndex);
      return bRet;
    }

    /// <summary>
    /// While a stream runs, the counter survives a reset, so the cycle limit keeps counting.
    /// </summary>
    public override void ResetMeasurement(Guid callerIdMu, Guid callerIdParent)
    {
      base.ResetMeasurement(callerIdMu, callerIdParent);
      this.Frame.ResetTriggerMask(callerIdMu);

      if (!this._isStreamMode)
      {
        this._streamCount = 0;
      }
    }

    /// <summary>
    /// The trigger mask is registered before anything else. Only parameters whose names already
    /// exist in MeasurementParameter are copied, as cloned values, and all others are ignored.
    /// </summary>
    public override void PrepareMeasurement(Guid callerId, PropertyCollection param)
    {
      if (param == null)
      {
        throw new ArgumentNullException("param".Localize());
      }

      this.Frame.Register4Trigger(callerId, this._triggerMask);

      foreach (Property p in param)
      {
        if (this.MeasurementParameter.Contains(p.Name))
        {
          this.MeasurementParameter[p.Name].Value = param[p.Name].Clone().Value;
        }
      }

      // For example, Timed, Continuous and Hardware trigger give false, which means a stream.
      // Manual or Software trigger, or any read mode other than Timed, gives true.
      this.IsSingleMeasurement = // see if this is single meas
                          this.ReadMode != ReadMode.Timed ||
                          this.OperationBehavior != SpectralOperationBehavior.Continuous ||
                          this.TriggerMode == TriggerMode.Manual ||
                          this.TriggerMode == TriggerMode.Software;

      // This send does nothing while a stream is running, so parameters prepared during a stream
      // are not transmitted.
      this.TransmitPara();
    }
    public override void StartMeasurement(Guid callerId)
    {
      if (!this.IsInitialized)
      {
        throw new NotInitializedException(this.UniqueID, "StartMeasurement", this.Name);
      }


      // _pixelNumber is unsigned, so this test catches only zero.
      if (this._pixelNumber <= 0)
      {
        throw new DataServiceException(this.UniqueID, "Module has no pixel number information", this.Name);
      }

      // A running stream is not armed again. The state is marked running, and a single-measurement
      // request then throws.
      if (this._isStreamMode)
      {
        this._runtimeState = SpectralModuleRuntimeState.MeasurementRunning;

        if (this.IsSingleMeasurement)
        {
          throw new DataServiceException(this.UniqueID, "Please stop measurement before", this.Name);
        }
      }
      else
      {
        // The stream flag is set before arming, so TransmitPara stays blocked until
        // StopMeasurement clears it.
        this._isStreamMode = !this.IsSingleMeasurement;

        this.Frame.StartMeasurement(callerId, this.TriggerMode == TriggerMode.Hardware);

        // The deadline is the average times the integration time plus 5000 ms. For example, 10 ×
        // 20 ms gives 200 ms, so the deadline is now plus 5200 ms, converted to ticks.
        long timeoutMs = (long)(this.AverageWithRange.Value * this.IntegrationTimeMsWithRange.Value);

        this._timeoutTimeInTicks = CalrefenDateTime.UtcNow.Ticks + ((timeoutMs + 5000L /* <- wait time */) * TimeSpan.TicksPerMillisecond);
        this._runtimeState = SpectralModuleRuntimeState.MeasurementRunning;
      }
    }

    /// <summary>
    /// Stops the slot, forces the parameters to be sent again and clears stream mode, so the next
    /// start arms the frame and TransmitPara sends once more.
    /// </summary>
    public override void StopMeasurement(Guid callerId)
    {
      this.Frame.StopMeasurement(this.SlotIndex);

      this.ForceParameterTransmission2Module(this.SlotIndex);
      this._runtimeState = SpectralModuleRuntimeState.MeasurementDone;
      this._isStreamMode = false;
    }

    /// <summary>
    /// Throws when no measurement is running. It returns without reading while a finished result
    /// waits in ForceTrigger, or when the stream has reached its cycle limit.
    /// </summary>
    public override void CheckMeasuringAndCreateResult(Guid callerId)
    {
      if (this._runtimeState == SpectralModuleRuntimeState.NoMeasurement || this._runtimeState == SpectralModuleRuntimeState.MeasurementDone)
      {
        throw new DataServiceException(this.UniqueID, "No measurement running.", this.Name);
      }

      if (this._runtimeState == SpectralModuleRuntimeState.ForceTrigger)
      {
        return;
      }

      // A StreamCycleCount of 0 means no limit. With a limit of 5, reading stops once five results
      // are counted.
      if (!this.IsSingleMeasurement && (this.StreamCycleCount > 0 && this._streamCount >= this.StreamCycleCount))
      {
        return;
      }

      // GetResult fills _measSpec and _measTime by reference, and a true return means a spectrum
      // was read.
      if (this.Frame.GetResult(this.SlotIndex, this.ModuleIndex, this._isDualMouse, this._invertedWavelengthOrder, this._pixelNumber, this._timeoutTimeInTicks, ref this._measSpec, ref this._measTime))
      {
        // The timestamp is moved back by the total exposure. For example, 10 averages × 20 ms
        // place the spectrum 200 ms before the frame's time.
        this._result = new Spectrum(this._measSpec, this.WavelengthArray, this._measTime.AddMilliseconds(-(this.IntegrationTimeMsWithRange.Value * this.AverageWithRange.Value)));
        this._runtimeState = SpectralModuleRuntimeState.ForceTrigger;

        this._streamCount++;
        ++this.SpectraMeasured;
        // The deadline advances by one stream interval in ticks for each result.
        this._timeoutTimeInTicks += (this.StreamCycleIntervalMs * TimeSpan.TicksPerMillisecond);
        this.WriteRawSpectrum();
      }
    }

    /// <summary>
    /// Also clears the frame's stored result for this slot and module.
    /// </summary>
    public override void DropHwTriggerResult()
    {
      base.DropHwTriggerResult();
      this.Frame.ResetResult(this.SlotIndex, this.ModuleIndex, this._isDualMouse);
    }

    /// <summary>
    /// assembles parameters from different data objects
    /// </summary>
    private bool TransmitPara()
    {
      if (!this.IsInitialized)
      {
        return false;
      }

      // no parameter change in case of timed measurement
      if (this._isStreamMode)
      {
        return false;
      }

      // set burst_delay depending on IntegrationTimeMsWithRange.Value
      this._para4eoSetJobParameters.burst_delay = (uint)(this.IntegrationTimeMsWithRange.Value * 1000);
      // burst_delay is the integration time in microseconds, truncated, so 12.5 ms gives 12500.
      // Anything under 0.001 ms becomes 0 and is rejected.
      if (this._para4eoSetJobParameters.burst_delay == 0)
      {
        throw new DataServiceException(
          this.UniqueID,
          "invalid integration time of 0 ms",
          this.Name);
      }

      this._para4eoSetJobParameters.burst_count = this.AverageWithRange.Value;
      if (this._para4eoSetJobParameters.burst_count == 0)
      {
        throw new DataServiceException(
          this.UniqueID,
          "invalid average of 0",
          this.Name);
      }

      this._userPara4eoStartMeasurement.nAverage = IPAddress.HostToNetworkOrder((short)this._para4eoSetJobParameters.burst_count);

      uint measurementSequenceCount = 0;
      // A hardware trigger with no interval gives one sequence. Otherwise the count is
      // StreamCycleCount plus two, so a count of 5 gives 7, and a count of 0 gives 0.
      if (this.TriggerMode == TriggerMode.Hardware && this.StreamCycleIntervalMs == 0)
      {
        measurementSequenceCount = 1;
      }
      else
      {
        measurementSequenceCount = this.StreamCycleCount > 0 ? this.StreamCycleCount + 2 : 0;
      }

      // The period is the stream interval in microseconds, so 100 ms gives 100000. A single
      // measurement uses period 0 and one sequence.
      this._para4eoSetJobParameters.period = this.IsSingleMeasurement ? 0 : this.StreamCycleIntervalMs * 1000;
      this._para4eoSetJobParameters.sequence_count = this.IsSingleMeasurement ? 1 : measurementSequenceCount;

      // On firmware flagged as 2.19, a stream that is not hardware-triggered and whose cycle count
      // is not 1 is first sent as a one-sequence job, then started and stopped. Afterwards
      // sequence_count is restored before the final send.
      if (this._ismoduleFW2_19 && !this.IsSingleMeasurement && this.StreamCycleCount != 1 && this.TriggerMode != TriggerMode.Hardware)
      {
        this._para4eoSetJobParameters.sequence_count = 1;
        this.Frame.TransmitPara(this.SlotIndex, ref this._para4eoSetJobParameters, ref this._para4eoStartMeasurement, ref this._userPara4eoStartMeasurement);
        this.Frame.StartMeasurement(this._triggerMask, this.TriggerMode == TriggerMode.Hardware);

        this.Frame.StopMeasurement(this.SlotIndex);
        this._para4eoSetJobParameters.sequence_count = measurementSequenceCount;
      }

      return this.Frame.TransmitPara(this.SlotIndex, ref this._para4eoSetJobParameters, ref this._para4eoStartMeasurement, ref this._userPara4eoStartMeasurement);
    }

    private void ForceParameterTransmission2Module(uint slotIndex)
    {
      this.Frame.ForceParameterTransmission2Module(slotIndex);
    }

    public override bool SynchronizeTime()
    {
      return this.Frame.SynchronizeTime(this.UseLocalTime);
    }

    /// <summary>
    /// Only another module of this type on the same frame is compared. It counts as a duplicate
    /// when the slot and module index match and both parent devices are enabled.
    /// </summary>
    protected override void AdvertiseAndCheckInternal(IComposable composable)
    {
      var comp = composable as Mcs600SpectrometerModule;

      if (comp == null)
      {
        return;
      }

      if (this.Frame != comp.Frame)
      {
        return;
      }

      if (this.SlotIndex == comp.SlotIndex && this.ModuleIndex == comp.ModuleIndex && this.IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
      {
        throw new DuplicateObjectException(
          this.UniqueID,
          composable.UniqueID,
          "spectrometer module",
          this.Name,
          composable.Name);
      }
    }

    /// <summary>
    /// When the slot info reports no device present, nothing is written, not even the base entries.
    /// </summary>
    public override void WriteHardwareInfoToIni(IIniFileWrapper ini, string section)
    {
      if (this._info.ident_info.device_present == 0)
      {
        return;
      }

      base.WriteHardwareInfoToIni(ini, section);

      ini.WriteIniValue(section, "Board-serial", EthspecOem.GetSerialIBM(this._info));
      ini.WriteIniValue(section, "FW-version", EthspecOem.GetFirmwareVersion(ref this._info));
      ini.WriteIniValue(section, "Logic-version", EthspecOem.GetLogicVersion(ref this._info));
      // The slot is written one-based, and module index 0 or 1 is written as A or B. Gain and
      // offset use the invariant culture.
      ini.WriteIniValue(section, "Slot", (this.SlotIndex + 1).ToString());
      ini.WriteIniValue(section, "Module", this.ModuleIndex == 0 ? "A" : "B");

      ini.WriteIniValue(section, "Type", EthspecOem.GetModuleType(ref this._info, this.ModuleIndex));
      ini.WriteIniValue(section, "Descriptor", EthspecOem.GetModuleDescriptor(ref this._info, this.ModuleIndex));
      ini.WriteIniValue(section, "Gain", EthspecOem.GetGain(ref this._info, this.ModuleIndex).ToString(CultureInfo.InvariantCulture));
      ini.WriteIniValue(section, "Offset", EthspecOem.GetOffset(ref this._info, this.ModuleIndex).ToString(CultureInfo.InvariantCulture));
      // An unknown type is written as none, and any other type is written as the enum member's
      // name.
      ini.WriteIniValue(section, "CoronaPlusType", this._coronaPlusType != CoronaPlusType.teCoronaPlus_Unknown ? string.Format("{0}", this._coronaPlusType) : "none");
    }
  }
}
