/*
 * Holds the setup shared by the pure-spectrometer subclasses. Each subclass only passes the start,
 * end and step of its wavelength grid. The setup builds a reflection measurement unit for a VIS
 * single-beam module set with the lamp always on. It then sets lamp and shutter timing, reference
 * refresh rules and the wavelength grid. Finally it configures the first lamp and module and adds
 * numerical channels for their frames.
 */
namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
  using CALREFEN.Common.Constants;
  using CALREFEN.Composables;
  using CALREFEN.Driver.Core;
  using CALREFEN.Driver.MeasurementUnits;
  using CALREFEN.Driver.Spectrometer.Centaurus.Modules;
  using CALREFEN.Driver.Spectrometer.Centaurus.ReferenceProviders;
  using CALREFEN.Driver.Spectrometer.Centaurus.Service;

  /// <summary>CORONA 7 pure spectrometer.</summary>
  public abstract class Corona7BaseType : CentaurusDeviceBaseEthernet
  {
    #region Protected Methods

    /// <summary>Create the needed child algorithm components.</summary>
    /// <param name="interpolatedStartWave">
    /// The interpolated start wave.
    /// </param>
    /// <param name="interpolatedEndWave">
    /// The interpolated end wave.
    /// </param>
    /// <param name="interpolatedStepWidth">
    /// The interpolated step width.
    /// </param>
    protected void PopulateMeasurementUnit(double interpolatedStartWave, double interpolatedEndWave, double interpolatedStepWidth)
    {
      // The unit is linked to the device before population, so the later settings apply to the
      // unit that is actually attached.
      var measurementUnit = new ReflectionMeasurementUnit();
      this.AddLink(measurementUnit, false);

      // ConnectionType is copied from the device, so the device must have its connection type
      // before this runs. The factory sets it first for this reason.
      var flags = new CentaurusCreationFlags
      {
        InternalMaximumReferenceSupport = false,
        IsTransmission = false,
        SupportsExternLamp = false,
        ConnectionType = this.ConnectionType,
        TiltMirror = false,
        IsGarmerioSS = false,
        HasOssMotor = false,
        IsLampAlwaysOn = true,
        ForcedDioLength = 8,
        Mcs732 = false,
        HasA10 = false,
        IsCombinedMuxLamp = false,
        UseLedOfCombinedMuxLamp = false,
        SeparateDioBoard = false,
      };

      // This calls the inherited static overload that takes the device and flags; it is a
      // different method from this one, not a recursive call.
      PopulateMeasurementUnit(this, ModulesDescriptorType.VisSingleBeam, flags);

      this.LampShutterSwitchingTimeMs = 1000;
      this.LampShutterSwitchingOffTimeMs = 1000;
      this.StreamIsAcceleratedByHw = true;

      // 7200 seconds is two hours; the temperature delta here is 5.0, compared with 2.0 in the NIR
      // double-beam device.
      measurementUnit.MaxRefreshTimeInSecondsForInternalReference = 7200;
      measurementUnit.DeltaTemperatureInGrad = 5.0;

      // default settings
      measurementUnit.DetermineIntegrationTimeOnExternalReference = true;
      measurementUnit.AutomaticInternalReferenceMeasurement = false;
      measurementUnit.InterpolatedWaveAutoDetect = false;
      measurementUnit.InterpolatedStartWave = interpolatedStartWave;
      measurementUnit.InterpolatedEndWave = interpolatedEndWave;
      measurementUnit.InterpolatedStepWidth = interpolatedStepWidth;

      this.DefaultMeasuringBeamState = MeasuringBeamState.OpenWithSwitching;
      
      // This relies on the population step having created a lamp of this type at index 0, 0,
      // because the result is used without a null check.
      var lamp = this.GetContinousLamp(0, 0) as CenSpectrometerContinuousNot711LampBase;
      lamp.Type = SpectralContinuousLampBase.LampTypeContinousCen.CLH;
      lamp.InitOpensMeasuringbeam = true;

      // Module 0, 0 must exist as a CenSpectrometerModule; its temperature is then offered as a
      // result.
      var module = this.GetModule(0, 0) as CenSpectrometerModule;
      module.ProvideTemperatureAsResult = true;

      AddNumericalChannels(measurementUnit, module.Frame, lamp.Frame, true, true, true, true);
    }

    #endregion
  }
}
