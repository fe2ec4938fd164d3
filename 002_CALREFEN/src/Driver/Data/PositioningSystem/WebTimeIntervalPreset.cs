/*
 * Time-interval web preset holding conveyor speed, acquisition mode, an interval in milliseconds
 * and separate save settings for spectra and scalar values; start side is 0.
 */
using System;
using CALREFEN.Math;

namespace CALREFEN.Driver.Data.PositioningSystem {

  [Serializable]
  public class WebTimeIntervalPreset : Preset {

    public Velocity ConveyorSpeed { get; set; }
    public WebTimeIntervalPresetAcquisitionMode AcquisitionMode { get; set; }
    public double IntervalMs { get; set; }
    public WebValueSaveConfiguration SpectrumSaveConfiguration { get; set; }
    public WebValueSaveConfiguration ScalarSaveConfiguration { get; set; }

    public override Velocity GetConveyorSpeed() => ConveyorSpeed;

    public override int GetStartSide() => 0;

    /// <summary>
    /// Both save configurations begin as fresh defaults, so neither is null after construction.
    /// </summary>
    public WebTimeIntervalPreset() {
      SpectrumSaveConfiguration = new WebValueSaveConfiguration();
      ScalarSaveConfiguration = new WebValueSaveConfiguration();
    }

  }
}
