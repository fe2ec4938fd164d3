/*
 * Reads an analog value from port Port of the first linked KL3xxx clamp and reports it as a
 * numerical channel sample. With IsCalibrated set, the raw value is mapped linearly from the
 * clamp's AnalogX1..AnalogX2 range onto this channel's AnalogY1..AnalogY2 range. Both ranges are
 * cached in PostSubcomponentsInit, which therefore has to run before OnReading. Without
 * calibration the raw value is returned unchanged and the cached ranges are not used.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Driver.Constants;
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using static System.Math;

namespace CALREFEN.Driver.Beckhoff
{
  /// <summary>
  /// Analog input channel with Beckhoff KL3XXX clamps
  /// </summary>
  [ComposableType(ComposableKind.NumericalInput, "BeckhoffKl3xxxAnalogInPort")]
  public class BeckhoffKl3xxxNumericalInputChannel : NumericalInputChannelBase
  {
    /// <summary>
    /// Clamp raw range copied from the clamp at init; the difference is the divisor of the
    /// calibrated mapping.
    /// </summary>
    double _clampMaximumValue;
    double _clampMinimumValue;
    double _clampDiffValue;

    /// <summary>
    /// Engineering range copied from AnalogY1/AnalogY2 at init.
    /// </summary>
    double _clampMaximumCurrent;
    double _clampMinimumCurrent;
    double _clampDiffCurrent;

    /// <summary>
    /// Last value produced by OnReading.
    /// </summary>
    double _value;

    /// <inheritdoc />
    public override string GenericRootName => "KL3xxx";

    /// <summary>
    /// Holds AnalogIn clamps connected to the device list.
    /// </summary>
    [ComposableLink(ComposableKind.Ioc,
      new[]
      {
              "BeckhoffKl3xx1AnalogIn", "BeckhoffKl3xx2AnalogIn", "BeckhoffKl3xx4AnalogIn"
      }, minChildren: 1)]
    public virtual IComposableCollection<BeckhoffKl3xxxClamp> Clamps { get; set; }

    /// <summary>
    /// Gets/Sets the measurement type of channel
    /// </summary>
    [Property("NumericalMeasurementType", "NumericalMeasurementType", "General", "NumericalMeasurementType_Description",
       NumericalMeasurementType.None)]
    public NumericalMeasurementType CustomMeasurementType { get; set; }

    /// <summary>
    /// Port
    /// </summary>
    [Property("Port", "Beckhoff_Port", "Hardware Reference", "Beckhoff_Port_Description",
      1U,
      AvailableValues = new object[] { 1U, 2U, 3U, 4U }, EditorType = EditorType.ComboBox, SortOrder = 100U)]
    public virtual uint Port { get; set; }


    /// <summary>
    /// Get or set IsCalibrated property
    /// </summary>
    [Property("Beckhoff_Calibrated", "Beckhoff_Calibrated", "Hardware Reference",
      "Beckhoff_Calibrated_Description", false, SortOrder = 105U,
      MayAffectOtherProperties = true)]
    public virtual bool IsCalibrated { get; set; }

    /// <summary>
    /// Gets/Sets Analog Y1
    /// </summary>
    /// <value>
    /// Y(A)
    /// </value>
    [Property("MinValue", "Beckhoff_MinValue_Input", "Hardware Reference", "Beckhoff_MinValue_Input_Description",
       4.0, SortOrder = 120U)]
    public double AnalogY1 { get; set; }

    /// <summary>
    /// Gets/Sets Analog Y2
    /// </summary>
    /// <remarks>Default value is 20.0</remarks>
    /// <value>
    /// Y(A)
    /// </value>
    [Property("MaxValue", "Beckhoff_MaxValue_Input", "Hardware Reference", "Beckhoff_MaxValue_Input_Description",
       20.0, SortOrder = 140U)]
    public double AnalogY2 { get; set; }

    /// <summary>
    /// First linked clamp; the link requires at least one, and FirstOrDefault yields null when the
    /// collection is empty.
    /// </summary>
    internal virtual BeckhoffKl3xxxClamp Clamp => Clamps.FirstOrDefault();

    /// <summary>
    /// Get specific or custom measuring type.
    /// </summary>
    public override NumericalMeasurementType MeasurementType => CustomMeasurementType;

    /// <summary>
    /// Read method
    /// </summary>
    /// <returns></returns>
    protected override NumericalChannelData OnReading()
    {
      // The result is not limited to the configured range, so raw values outside X1..X2
      // extrapolate. Example: X 0..32767, Y 4..20, raw 40000 gives about 23.5.
      var value = Clamp.Read(Port);

      if (IsCalibrated)
      {
        // Linear map from raw to engineering. Example: X1=0, X2=32767, Y1=4, Y2=20, raw 16383
        // gives about 12.0.
        _value = (value - _clampMinimumValue) / _clampDiffValue * _clampDiffCurrent + _clampMinimumCurrent;
      }
      else
      {
        // Uncalibrated channels report raw clamp units.
        _value = value;
      }
      return new NumericalChannelData(UniqueID, Name, MeasurementType, CalrefenDateTime.Now, _value);
    }

    public override bool PostSubcomponentsInit()
    {
      // Ranges are cached only when base initialisation succeeded.
      var result = base.PostSubcomponentsInit();

      if (result)
      {
        _clampMaximumValue = Clamp.AnalogX2;
        _clampMinimumValue = Clamp.AnalogX1;
        _clampDiffValue = _clampMaximumValue - _clampMinimumValue;


        // A near-zero raw span would make the calibrated mapping divide by almost zero, so it is
        // rejected with a tolerance of 0.00001, but only when calibration is on.
        if (IsCalibrated && Abs(_clampDiffValue) < 0.00001)
        {
          throw new ArgumentException("Difference between maximum and minimum value of clamp is too low.");
        }

        _clampMaximumCurrent = AnalogY2;
        _clampMinimumCurrent = AnalogY1;
        _clampDiffCurrent = _clampMaximumCurrent - _clampMinimumCurrent;

        // A near-zero engineering span would map every raw value to AnalogY1, so calibrated
        // channels reject it as well.
        if (IsCalibrated && Abs(_clampDiffCurrent) < 0.00001)
        {
          throw new ArgumentException("Difference between maximum and minimum current of clamp is too low.");
        }
      }

      return result;
    }

    /// <summary>
    /// MinValue and MaxValue are shown only when calibration is on, since only the calibrated
    /// mapping reads them.
    /// </summary>
    public override bool RefreshConfigurationProperties()
    {
      var p = this.ComposableProperties;
      ShowConfigurationProperty(p, "MinValue", IsCalibrated);
      ShowConfigurationProperty(p, "MaxValue", IsCalibrated);
      return true;
    }

    public override void ApplyConfigurationFromComposable(IComposable composable,
      Dictionary<IComposable, IComposable> childReplacements = null)
    {
      // CustomMeasurementType is copied only from a source of this same type; the base call then
      // applies the rest of the configuration.
      if (composable is BeckhoffKl3xxxNumericalInputChannel)
      {
        var comp = (BeckhoffKl3xxxNumericalInputChannel)composable;
        CustomMeasurementType = comp.CustomMeasurementType;
      }
      base.ApplyConfigurationFromComposable(composable, childReplacements);
    }
  }
}
