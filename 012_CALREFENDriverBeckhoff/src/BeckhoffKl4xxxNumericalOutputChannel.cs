/*
 * Writes an engineering value to port Port of the first linked KL4xxx clamp. OnWriting maps the
 * value linearly from AnalogY1..AnalogY2 onto the clamp's AnalogX1..AnalogX2 range, limits it to
 * that range and passes it to the clamp. Both ranges are cached in PostSubcomponentsInit, so that
 * must run before any write. Reading returns the last requested value rather than a hardware
 * readback. In this class IsCalibrated is read only to show or hide the range properties.
 */
using CALREFEN.Driver.Constants;
using System;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Common.Validation;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using static System.Math;

namespace CALREFEN.Driver.Beckhoff
{
  /// <summary>
  /// analog output channel with Beckhoff KL clamps
  /// </summary>
  [ComposableType(ComposableKind.NumericalOutput, "BeckhoffKl4022AnalogOutPort")]
  public class BeckhoffKl4xxxNumericalOutputChannel : NumericalOutputChannelBase
  {

    double _clampMaximumValue;
    double _clampMinimumValue;
    double _clampDiffValue;

    double _clampMaximumCurrent;
    double _clampMinimumCurrent;
    double _clampDiffCurrent;

    /// <summary>
    /// Holds the value as requested, before mapping and limiting, for OnReading to return.
    /// </summary>
    double _valueCurrent;

    /// <inheritdoc />
    public override string GenericRootName => "KL4xxx";

    /// <summary>
    /// Holds AnalogOut clamps connected to the device list.
    /// </summary>
    [ComposableLink(ComposableKind.Ioc,
      new[]
      {
              "BeckhoffKl4xx1AnalogOut", "BeckhoffKl4022AnalogOut", "BeckhoffKl4xx4AnalogOut"
      }, minChildren: 1)]
    public IComposableCollection<BeckhoffKl4xxxClamp> Clamps { get; set; }


    /// <summary>
    /// Port of clamp
    /// </summary>
    [Property("Port", "Beckhoff_Port", "Hardware Reference", "Beckhoff_Port_Description", 1u, 1u, 4u, SortOrder = 100U)]
    public uint Port { get; set; }


    /// <summary>
    /// Get or set If current clamp is calibrated or not
    /// </summary>
    [Property("Beckhoff_Calibrated", "Beckhoff_Calibrated", "Hardware Reference", "Beckhoff_Calibrated_Description", true,
      SortOrder = 101U, MayAffectOtherProperties = true)]
    public bool IsCalibrated { get; set; }

    /// <summary>
    /// Gets/Sets Analog Y1
    /// </summary>
    /// <value>
    /// Y(A)
    /// </value>
    [Property("MinValue", "Beckhoff_MinValue_Output", "Hardware Reference", "Beckhoff_MinValue_Output_Description",
      4.0, SortOrder = 102U)]
    public double AnalogY1 { get; set; }

    /// <summary>
    /// Gets/Sets Analog Y2
    /// </summary>
    /// <value>
    /// Y(A)
    /// </value>
    [Property("MaxValue", "Beckhoff_MaxValue_Output", "Hardware Reference", "Beckhoff_MaxValue_Output_Description",
      20.0, SortOrder = 103U)]
    public double AnalogY2 { get; set; }


    /// <summary>
    /// First linked clamp, or null when the collection is empty.
    /// </summary>
    internal BeckhoffKl4xxxClamp Clamp => Clamps.FirstOrDefault();

    protected override NumericalChannelData OnReading()
    {
      return new NumericalChannelData(UniqueID, Name, MeasurementType, CalrefenDateTime.Now, _valueCurrent);
    }

    protected override void OnWriting(double data)
    {
      _valueCurrent = data;
      // Inverse of the input mapping. Example: Y 4..20, X 0..32767, a request of 12 gives 32767 *
      // 8 / 16 = 16383.5.
      var toClamp = _clampDiffValue * (_valueCurrent - _clampMinimumCurrent) / _clampDiffCurrent +
                       _clampMinimumValue;

      // Out-of-range requests are limited to the clamp range; a request of 25 maps to about
      // 43006.7 and is written as 32767.
      if (toClamp < _clampMinimumValue)
        toClamp = _clampMinimumValue;

      if (toClamp > _clampMaximumValue)
        toClamp = _clampMaximumValue;

      Clamp.Write(Port, toClamp);
    }

    /// <summary>
    /// The measurement type is always None, and the setter discards any value.
    /// </summary>
    public override NumericalMeasurementType MeasurementType
    {
      get => NumericalMeasurementType.None;
      set{}
    }

    public override bool PostSubcomponentsInit()
    {
      var result = base.PostSubcomponentsInit();

      if (result)
      {
        _clampMaximumValue = Clamp.AnalogX2;
        _clampMinimumValue = Clamp.AnalogX1;
        _clampDiffValue = _clampMaximumValue - _clampMinimumValue;

        // Unlike the input channel, both spans are checked on every successful init, because every
        // write divides by the engineering span and scales by the raw span.
        if (Abs(_clampDiffValue) < 0.00001)
        {
          throw new ArgumentException("Difference between maximum and minimum value of clamp is too low.");
        }

        _clampMaximumCurrent = AnalogY2;
        _clampMinimumCurrent = AnalogY1;
        _clampDiffCurrent = _clampMaximumCurrent - _clampMinimumCurrent;

        if (Abs(_clampDiffCurrent) < 0.00001)
        {
          throw new ArgumentException("Difference between maximum and minimum current of clamp is too low.");
        }
      }
      return result;
    }

    /// <summary>
    /// MinValue and MaxValue are shown only when IsCalibrated is set, but OnWriting uses them in
    /// either case.
    /// </summary>
    public override bool RefreshConfigurationProperties()
    {
      var p = this.ComposableProperties;
      ShowConfigurationProperty(p, "MinValue", IsCalibrated);
      ShowConfigurationProperty(p, "MaxValue", IsCalibrated);
      return true;
    }
  }
}
