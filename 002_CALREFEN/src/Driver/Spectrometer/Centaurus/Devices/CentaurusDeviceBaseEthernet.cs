namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Threading;


  using CALREFEN.Common.Constants;
  using CALREFEN.Common.Data;
  using CALREFEN.Composables;
  using CALREFEN.Driver.Core;
  using CALREFEN.Driver.MeasurementUnits;
  using CALREFEN.Driver.Spectrometer.Centaurus.Modules;
  using CALREFEN.Driver.Spectrometer.Centaurus.ReferenceProviders;
  using CALREFEN.Driver.Spectrometer.Centaurus.Service;
  using CALREFEN.Driver.Spectrometer.HardwareScan;

  using Math = System.Math;

  /// <summary>The centaurus device base ethernet.</summary>
  public abstract class CentaurusDeviceBaseEthernet : CentaurusDeviceBase
  {
    /// <summary>The create child components.</summary>
    public abstract override void CreateChildComponents();

    /// <summary>Gets or sets the device address.</summary>
    [Property("DeviceAddress", "IP address", "Hardware Settings", "DeviceNameEthernet_Description", IsPersisted = false, SortOrder = 3, EditorType = EditorType.ComboBoxInteractive, MayAffectOtherProperties = true)]
    public override string DeviceAddress
    {
      get
      {
        return base.DeviceAddress;
      }

      set
      {
        base.DeviceAddress = value;
      }
    }

    /// <summary>Gets the device info.</summary>
    [Property("DeviceInfo", "DeviceInfo", "General", "DeviceInfo_Description", IsPersisted = false, IsReadonly = true)]
    public override string DeviceInfo => this.DeviceAddress;

    /// <summary>Initializes a new instance of the <see cref="CentaurusDeviceBaseEthernet"/> class.</summary>
    protected CentaurusDeviceBaseEthernet()
      : base()
    {
      this._canChangeDeviceAddress = true;
      this._canScanForDeviceAddress = true;
      this.ConnectionType = DeviceConnectionType.Tcp;
    }

    /// <summary>The change device address.</summary>
    /// <param name="newIpAddress">The new ip address.</param>
    public override void ChangeDeviceAddress(string newIpAddress)
    {
      // The scan looks for interfaces matching the MCS600 UID pattern; only a device found at the
      // current address is changed.
      var list = HardwareAutoScan.ScanInterfaces(HardwareUidPatternMcs600, false);
      var device = this.GetDeviceToModify(list, this.DeviceAddress, newIpAddress);
      if (device != null)
      {
        // ip address change
        device.DeviceIPAddress = newIpAddress;
        HardwareAutoScan.ModifyIP(device);
        // The stored address is updated only after the hardware accepted the new IP, so a failed
        // call leaves the old address in place.
        this.DeviceAddress = newIpAddress;
      }
    }

    /// <summary>If there are modules temperature channels, activates them.</summary>
    protected void ActivateModuleTemperatureAsNumericalChannel()
    {
      CenSpectrometerModule module;
      var count = 0;
      // Walks module slots 0, 1, 2, ... of unit 0 and stops at the first slot that is empty or not
      // a CenSpectrometerModule, so modules after a gap are not reached.
      while ((module = this.GetModule(count++, 0) as CenSpectrometerModule) != null)
      {
        module.ProvideTemperatureAsResult = true;
      }
    }

    private static void Swap<T>(ref T lhs, ref T rhs)
    {
      var temp = lhs;
      lhs = rhs;
      rhs = temp;
    }

    /// <summary>The get minimum covering range.</summary>
    /// <param name="values">
    /// The values.
    /// </param>
    /// <param name="startLimit">
    /// The start limit.
    /// </param>
    /// <param name="endLimit">
    /// The end limit.
    /// </param>
    /// <param name="startIndex">
    /// The start index.
    /// </param>
    /// <param name="endIndex">
    /// The end index.
    /// </param>
    /// <returns>
    /// The <see cref="bool"/>.
    /// </returns>
    protected static bool GetMinimumCoveringRange(double[] values, double startLimit, double endLimit, out int startIndex, out int endIndex)
    {
      // Defaults cover the whole array; they are returned unchanged when a limit already lies
      // outside the data. Throws on an empty array, since values[0] is read.
      startIndex = 0;
      endIndex = values.Length - 1;

      var firstValue = values[0];
      var lastValue = values[values.Length - 1];

      // values are increasing?
      if (firstValue <= lastValue)
      {
        // Limits may come in either order; after the swap startLimit is the lower bound for rising
        // data.
        if (startLimit > endLimit)
        {
          Swap(ref startLimit, ref endLimit);
        }

        // No overlap between the data span and the limits yields false.
        if (firstValue > endLimit || lastValue < startLimit)
        {
          return false;
        }

        var index = 0;

        if (firstValue < startLimit)
        {
          // Index i-1 is the last sample at or below startLimit, so the range starts on or before
          // the limit. Example: values 400,402,404 and startLimit 401 give startIndex 0.
          for (; index < values.Length; index++)
          {
            if (values[index] > startLimit)
            {
              startIndex = Math.Max(0, index - 1);
              break;
            }
          }
        }

        if (lastValue > endLimit)
        {
          // The search resumes from the start index position, since the end cannot precede it; the
          // first sample at or above endLimit closes the range.
          for (; index < values.Length; index++)
          {
            if (values[index] >= endLimit)
            {
              endIndex = index;
              break;
            }
          }
        }
      }
      else
      {
        // For falling data the order is reversed, so startLimit becomes the higher bound.
        if (startLimit < endLimit)
        {
          Swap(ref startLimit, ref endLimit);
        }

        if (firstValue < endLimit || lastValue > startLimit)
        {
          return false;
        }

        var index = 0;

        if (firstValue > startLimit)
        {
          for (; index < values.Length; index++)
          {
            if (values[index] < startLimit)
            {
              startIndex = Math.Max(0, index - 1);
              break;
            }
          }
        }

        if (lastValue < endLimit)
        {
          for (; index < values.Length; index++)
          {
            if (values[index] <= endLimit)
            {
              endIndex = index;
              break;
            }
          }
        }
      }

      return true;
    }

    #region Methods

    /// <summary>The measure module.
    /// </summary>
    /// <param name="dcb">
    /// The dcb.
    /// </param>
    /// <param name="indexModule">
    /// The index module.
    /// </param>
    /// <returns>The measurement.
    /// </returns>
    public static double[][] MeasureModule(IDeviceControl dcb, uint indexModule)
    {
      // Starts an acquisition and polls every 20 ms until a result matrix arrives; there is no
      // timeout, so this blocks for as long as the device returns null.
      dcb.StartMeasurement(indexModule);
      double[][] rawSignal;

      do
      {
        Thread.Sleep(20);
        rawSignal = dcb.GetMeasurementResultMatrix(indexModule);
      }
      while (rawSignal == null);

      return rawSignal;
    }

    /// <summary>Performs auto current for lamp of type <see cref="CenSpectrometerContinuousLampA10"/>. </summary>
    /// <param name="dcb">
    /// The dcb.
    /// </param>
    /// <param name="indexModule">
    /// The index module.
    /// </param>
    /// <param name="lamp">
    /// The lamp.
    /// </param>
    /// <param name="deviceIdLed">
    /// The device id led.
    /// </param>
    /// <param name="startIndex">
    /// The start index.
    /// </param>
    /// <param name="endIndex">
    /// The end index.
    /// </param>
    /// <param name="checkMaxAsExtreme">
    /// True to check maximum as extreme, false to check minimum.
    /// </param>
    /// <param name="minSupportedCurrentMa">
    /// The minimum supported current ma.
    /// </param>
    /// <param name="maxSupportedCurrentMa">
    /// The maximum supported current ma.
    /// </param>
    /// <param name="minPercent">
    /// The minimum percent.
    /// </param>
    /// <param name="maxPercent">
    /// The maximum percent.
    /// </param>
    /// <param name="waitInMsAfterCurrentChange">The wait In Ms After Current Change.
    /// 
    /// </param>
    /// <param name="currentMa">
    /// The current ma.
    /// </param>
    /// <param name="lastExtreme">
    /// The last extreme.
    /// </param>
    /// <param name="maxFullRangePercent">
    /// The max Full Range Percent.
    /// </param>
    /// <param name="additionalSaturationCheckInFullRange">
    /// The additional Saturation Check In Full Range.
    /// </param>
    protected static int AutoCurrent(
      DeviceCtrlBase dcb,
      uint indexModule,
      CenSpectrometerContinuousLampA10 lamp,
      uint deviceIdLed,
      int startIndex,
      int endIndex,
      bool checkMaxAsExtreme,
      ushort minSupportedCurrentMa,
      ushort maxSupportedCurrentMa,
      double minPercent,
      double maxPercent,
      int waitInMsAfterCurrentChange,
      ref ushort currentMa,
      out double lastExtreme,
      double maxFullRangePercent,
      bool additionalSaturationCheckInFullRange = true)
    {
      // Single-LED variant that wraps the id in a list and delegates.
      return AutoCurrent(
        dcb,
        indexModule,
        lamp,
        new List<uint> { deviceIdLed },
        startIndex,
        endIndex,
        checkMaxAsExtreme,
        minSupportedCurrentMa,
        maxSupportedCurrentMa,
        minPercent,
        maxPercent,
        waitInMsAfterCurrentChange,
        ref currentMa,
        out lastExtreme,
        maxFullRangePercent,
        additionalSaturationCheckInFullRange);
    }

    /// <summary>The auto current.</summary>
    /// <param name="dcb">
    /// The dcb.
    /// </param>
    /// <param name="indexModule">
    /// The index module.
    /// </param>
    /// <param name="lamp">
    /// The lamp.
    /// </param>
    /// <param name="deviceIdLeds">
    /// The device id led.
    /// </param>
    /// <param name="startIndex">
    /// The start index.
    /// </param>
    /// <param name="endIndex">
    /// The end index.
    /// </param>
    /// <param name="checkMaxAsExtreme">
    /// The check max as extreme.
    /// </param>
    /// <param name="minSupportedCurrentMa">
    /// The min supported current ma.
    /// </param>
    /// <param name="maxSupportedCurrentMa">
    /// The max supported current ma.
    /// </param>
    /// <param name="minPercent">
    /// The min percent.
    /// </param>
    /// <param name="maxPercent">
    /// The max percent.
    /// </param>
    /// <param name="waitInMsAfterCurrentChange">
    /// The wait In Ms After Current Change.
    /// 
    /// </param>
    /// <param name="currentMa">
    /// The current ma.
    /// </param>
    /// <param name="lastExtreme">
    /// The last extreme.
    /// </param>
    /// <param name="maxFullRangePercent">
    /// The max Full Range Percent.
    /// </param>
    /// <param name="additionalSaturationCheckInFullRange">
    /// The additional Saturation Check In Full Range.
    /// </param>
    /// <exception cref="ArgumentException">
    /// The start index is greater than the end index.
    /// </exception>
    /// <returns>
    /// The <see cref="int"/>.
    /// </returns>
    protected static int AutoCurrent(
      DeviceCtrlBase dcb,
      uint indexModule,
      CenSpectrometerContinuousLampA10 lamp,
      List<uint> deviceIdLeds,
      int startIndex,
      int endIndex,
      bool checkMaxAsExtreme,
      ushort minSupportedCurrentMa,
      ushort maxSupportedCurrentMa,
      double minPercent,
      double maxPercent,
      int waitInMsAfterCurrentChange,
      ref ushort currentMa,
      out double lastExtreme,
      double maxFullRangePercent,
      bool additionalSaturationCheckInFullRange = true)
    {
      var spectralModule = dcb.GetModule(indexModule);
      // The full-range saturation threshold in ADC counts. Example: AdcMin 0, AdcMax 65535 and 0.9
      // give 58981.5.
      var yMaximumPercentInFullRange = spectralModule.AdcMin + (maxFullRangePercent * (spectralModule.AdcMax - spectralModule.AdcMin));

      var tempValue = (double)currentMa;
      var autoIntegHelper = new AutoIntegHelper();
      // The target is the middle of the percent window and the tolerance is half its width.
      // Example: 0.6 and 0.8 give a target of 0.7 ± 0.1.
      autoIntegHelper.Init(
        ref tempValue,
        minSupportedCurrentMa,
        maxSupportedCurrentMa,
        spectralModule.AdcMin,
        spectralModule.AdcMax,
        1,
        (minPercent + maxPercent) / 2,
        (maxPercent - minPercent) / 2,
        maxSupportedCurrentMa);

      int retVal;
      do
      {
        foreach (var deviceIdLed in deviceIdLeds)
        {
          // Every LED gets the same current; Convert.ToUInt16 rounds and throws if the value lies
          // outside 0..65535.
          lamp.SetLedCurrent(deviceIdLed, Convert.ToUInt16(tempValue));
        }

        // Lets the lamp settle before measuring, so the reading reflects the new current.
        Thread.Sleep(waitInMsAfterCurrentChange);
        var measurement = MeasureModule(dcb, indexModule);
        var xValueCount = measurement?.GetLength(0) ?? 0;
        var yValueCount = measurement?[0]?.Length ?? 0;

        // -1 means no limit; the indexes are clamped to the measured length on every pass.
        startIndex = startIndex == -1 ? 0 : Math.Max(startIndex, 0);
        endIndex = endIndex == -1 ? yValueCount - 1 : Math.Min(endIndex, yValueCount - 1);

        if (startIndex > endIndex)
        {
          throw new ArgumentException("endIndex");
        }

        if (checkMaxAsExtreme)
        {
          lastExtreme = GetMaximum(measurement, 0, xValueCount - 1, startIndex, endIndex, out _, out _);
          retVal = autoIntegHelper.CheckValues(lastExtreme, ref tempValue);
        }
        else
        {
          lastExtreme = GetMinimum(measurement, 0, xValueCount - 1, startIndex, endIndex, out _, out _);
          retVal = autoIntegHelper.CheckValuesMin(lastExtreme, ref tempValue);
        }

        // The helper reports 1 as converged; before accepting, the whole spectrum is checked for
        // saturation outside the evaluated range.
        if (retVal == 1 && additionalSaturationCheckInFullRange)
        {
          // check for saturation by measuring the whole spectrum
          tempValue = Math.Min(maxSupportedCurrentMa, Math.Max(tempValue, minSupportedCurrentMa));
          var maxInFullRange = GetMaximum(measurement, 0, xValueCount - 1, 0, yValueCount - 1, out _, out _);
          if (maxInFullRange > yMaximumPercentInFullRange)
          {
            // search in smaller range
            autoIntegHelper.Init(
              ref tempValue,
              minSupportedCurrentMa,
              maxSupportedCurrentMa,
              spectralModule.AdcMin,
              spectralModule.AdcMax,
              1,
              maxFullRangePercent - 0.02,
              0.02,
              maxSupportedCurrentMa);

            do
            {
              foreach (var deviceIdLed in deviceIdLeds)
              {
                lamp.SetLedCurrent(deviceIdLed, Convert.ToUInt16(tempValue));
              }

              Thread.Sleep(waitInMsAfterCurrentChange);
              measurement = MeasureModule(dcb, indexModule);
              maxInFullRange = GetMaximum(measurement, 0, xValueCount - 1, 0, yValueCount - 1, out _, out _);
              retVal = autoIntegHelper.CheckValues(maxInFullRange, ref tempValue);
              tempValue = Math.Min(maxSupportedCurrentMa, Math.Max(tempValue, minSupportedCurrentMa));
            }
            while (retVal == 0);

            // The extreme is recomputed on the final measurement so lastExtreme matches the
            // returned current.
            lastExtreme = checkMaxAsExtreme
                            ? GetMaximum(measurement, 0, xValueCount - 1, startIndex, endIndex, out _, out _)
                            : GetMinimum(measurement, 0, xValueCount - 1, startIndex, endIndex, out _, out _);
          }
        }
      }
      while (retVal == 0);

      // Clamped once more, because the helper may leave the value outside the supported range.
      currentMa = Convert.ToUInt16(tempValue);
      if (currentMa < minSupportedCurrentMa)
      {
        currentMa = minSupportedCurrentMa;
      }
      else if (currentMa > maxSupportedCurrentMa)
      {
        currentMa = maxSupportedCurrentMa;
      }

      return retVal;
    }

    /// <summary>Performs auto integration time adjusting.</summary>
    /// <param name="dc">
    /// The dc.
    /// </param>
    /// <param name="indexModule">
    /// The index module.
    /// </param>
    /// <param name="maxIntegMs">
    /// The max integ.
    /// </param>
    /// <param name="minPercent">
    /// The min percent.
    /// </param>
    /// <param name="maxPercent">
    /// The max percent.
    /// </param>
    /// <param name="integTimeMs">
    /// The integ time ms.
    /// </param>
    /// <param name="lastMax">
    /// The last Max.
    /// </param>
    public static int AutoInteg(IDeviceControl dc, uint indexModule, double maxIntegMs, double minPercent, double maxPercent, ref double integTimeMs, out double lastMax)
    {
      var spectralModule = dc.GetModule(indexModule);
      var integMsTemp = integTimeMs;

      var autoHelper = new AutoIntegHelper();
      // Integration time steps and limits come from the module, so the helper only proposes times
      // the module supports.
      autoHelper.Init(
        ref integMsTemp,
        spectralModule.IntegrationTimeMsWithRange.Min,
        spectralModule.IntegrationTimeMsWithRange.Max,
        spectralModule.AdcMin,
        spectralModule.AdcMax,
        spectralModule.IntegrationTimeMsWithRange.StepWidth,
        (minPercent + maxPercent) / 2,
        (maxPercent - minPercent) / 2,
        maxIntegMs);

      int retVal;
      do
      {
        dc.SetIntegrationTimeMs(indexModule, integMsTemp);

        var rawSignal = MeasureModule(dc, indexModule);
        // The maximum is taken over the whole result matrix.
        lastMax = GetMaximum(rawSignal, 0, (rawSignal?.Length ?? 0) - 1, 0, (rawSignal?[0].Length ?? 0) - 1, out _, out _);
        retVal = autoHelper.CheckValues(lastMax, ref integMsTemp);
      }
      while (retVal == 0);

      integTimeMs = integMsTemp;

      return retVal;
    }

    /// <summary>The determine increment index for min max.
    /// </summary>
    public static int DetermineIncrementIndexForMinMax(
      double[] sectX,
      double[] sectY,
      int range,
      bool searchMin = true,
      double minX = double.NaN,
      double maxX = double.NaN)
    {
      // NaN bounds default to the first and last x values of the section.
      if (double.IsNaN(minX))
      {
        minX = sectX[0];
      }

      if (double.IsNaN(maxX))
      {
        maxX = sectX[sectX.Length - 1];
      }

      if (minX > maxX)
      {
        Swap(ref minX, ref maxX);
      }

      // Finds the index whose moving average over ±range neighbours is smallest (or largest); the
      // window is cut at the array edges. Example: with range 1 at i = 0, only 2 points are
      // averaged. Returns -1 if no x lies inside the bounds.
      var minMaxValueAveraged = searchMin ? double.MaxValue : double.MinValue;
      var minMaxTempIndex = -1;
      for (var i = 0; i < sectY.Length; i++)
      {
        if (sectX[i] < minX || sectX[i] > maxX)
        {
          continue;
        }

        double sumAvg = 0;
        var denom = 0;
        for (var j = -range + i; j <= range + i; j++)
        {
          if (j < 0 || j >= sectY.Length)
          {
            continue;
          }

          sumAvg += sectY[j];
          denom++;
        }

        sumAvg /= denom;

        if (searchMin)
        {
          if (sumAvg < minMaxValueAveraged)
          {
            minMaxValueAveraged = sumAvg;
            minMaxTempIndex = i;
          }
        }
        else
        {
          if (sumAvg > minMaxValueAveraged)
          {
            minMaxValueAveraged = sumAvg;
            minMaxTempIndex = i;
          }
        }
      }

      return minMaxTempIndex;
    }

    /// <summary>Writes the provided section as aspect file and returns the file name.
    /// </summary>
    /// <param name="extendedNote">
    /// The extended note.
    /// </param>
    /// <param name="pixel4Max">The pixels half of the width of the section.
    /// 
    /// </param>
    /// <param name="date">
    /// The date.
    /// </param>
    /// <param name="isA8">
    /// Is the reference sensor an A8?
    /// </param>
    /// <param name="isA10c">
    /// Is the reference sensor an A10c?
    /// </param>
    /// <returns>
    /// The <see cref="string"/>.
    /// </returns>
    public static string WriteSectionAsAspectFile(
      double[] sectX,
      double[] sectY,
      uint average,
      double integTimeMs,
      string deviceSerial,
      string moduleSerial,
      string lampName,
      string extendedNote,
      int pixel4Max,
      DateTime date,
      bool isA8,
      bool isA10c)
    {
      try
      {
        // The name is built from the serial, the sensor type, the lamp name with spaces replaced,
        // and the timestamp. Example: serial 123, A10c and "CLH 711" give
        // SN123(A10c)_CLH_711_<stamp>.dat in the temp folder.
        var scanFileName = Path.Combine(
          Path.GetTempPath(),
          $"SN{deviceSerial}(A{(isA8 ? "8" : "10")}{(isA10c ? "c" : "")})_{lampName.Replace(" ", "_")}_{date:yyyyMMdd-HHmmss}.dat");

        var section = new CALREFEN.Common.Data.Spectrum(sectY, sectX);

        var aspectFilePersistence = new CALREFEN.IO.Aspect.AspectFilePersistence { Filename = scanFileName };

        var sectionMetaData = new AspectMetaData
        {
          TimeStamp = date,
          SampleAverage = average,
          SampleIntTime = integTimeMs,
          InfoShort = string.Format("{0}, section for pixel {1}", lampName, pixel4Max),
          InfoLong = extendedNote,
          ModuleNumber = moduleSerial,
          SerialNumber = deviceSerial,
          UserID = Environment.UserName,
          MachineID = Environment.MachineName
        };

        var msd = new CALREFEN.IO.MetaDataSpectrum(section, sectionMetaData, null, false);
        aspectFilePersistence.Write(msd, true);
        aspectFilePersistence.Dispose();

        return scanFileName;
      }
      catch (Exception)
      {
        return string.Empty;
      }
    }

    #endregion

    #region Calc Tools

    /// <summary>The get vis module.</summary>
    /// <param name="dc">
    /// The dc.
    /// </param>
    /// <returns>
    /// The <see cref="uint"/>.
    /// </returns>
    public static uint GetVisModule(IDeviceControl dc)
    {
      // Falls back to index 0 when no VIS module exists. The last VIS module wins unless a
      // cable-checking one is found first.
      var idxModule = uint.MinValue;
      var dcBase = dc as DeviceCtrlBase;

      for (uint idx = 0; idx < dc.GetModuleNumb(); idx++)
      {
        var module = dcBase.GetModule(idx);
        if (module.SpectralRange != SpectralRange.VIS)
        {
          continue;
        }

        idxModule = idx;

        if (module.SpectralType == SpectralMeasurementChannelType.TransmissionCabelChecking)
        {
          break;
        }
      }

      // Called only for its effect on the module; the return value is dropped.
      dcBase.GetWavelength(idxModule);
      return idxModule;
    }

    #endregion
  }
}
