/*
 * Configures a NIR double-beam reflection device with Ethernet access. CreateChildComponents links
 * a reflection measurement unit and fills it through the shared population method. The creation
 * flags enable internal maximum reference support and a separate DIO board. It then fixes the
 * wavelength grid and the internal reference refresh rules. The streaming property only passes
 * through to the base, with its attribute hiding it from the property editor.
 */
namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
  using CALREFEN.Composables;
  using CALREFEN.Driver.MeasurementUnits;
  using CALREFEN.Driver.Spectrometer.Centaurus.Modules;
  using CALREFEN.Driver.Spectrometer.Centaurus.Service;

  /// <summary>MRS extreme.
  /// </summary>
  [ComposableType(ComposableKind.Device, "Spectrometer.Centaurus.Xtrem NIR DB Ethernet", "Spectrometer.Corona.Corona extreme Proto type")]
  public class CoronaExtremeDevice : CentaurusDeviceBaseEthernet
  {
    #region Public Properties

    /// <summary>Gets or sets the stream is accelerated by hw.</summary>
    [Property(
      "StreamIsAcceleratedByHw",
      "Streaming accelerated",
      "Hardware Settings",
      "StreamIsAcceleratedByHw_Description",
      false,
      SortOrder = 10006,
      IsVisible = false)]
    public override bool StreamIsAcceleratedByHw
    {
      // Both accessors only forward to the base; the override exists to attach this attribute,
      // with IsVisible false.
      get
      {
        return base.StreamIsAcceleratedByHw;
      }

      set
      {
        base.StreamIsAcceleratedByHw = value;
      }
    }

    /// <summary>Gets or sets a value indicating whether supports wave trace.</summary>
    public override bool SupportsWaveTrace { get; set; } = true;

    #endregion

    #region Public Methods and Operators

    /// <summary>Create the needed child algorithm components.</summary>
    public override void CreateChildComponents()
    {
      // The unit is linked before population, as in the Corona 7 setup, so later settings reach
      // the attached unit.
      var measurementUnit = new ReflectionMeasurementUnit();
      this.AddLink(measurementUnit, false);

      // Unlike the Corona 7 flags, ForcedDioLength is 0 and SeparateDioBoard and
      // InternalMaximumReferenceSupport are true. ConnectionType must already be set on the
      // device.
      var flags = new CentaurusCreationFlags
      {
        InternalMaximumReferenceSupport = true,
        IsTransmission = false,
        SupportsExternLamp = false,
        ConnectionType = this.ConnectionType,
        TiltMirror = false,
        IsGarmerioSS = false,
        HasOssMotor = false,
        IsLampAlwaysOn = true,
        ForcedDioLength = 0,
        Mcs732 = false,
        HasA10 = false,
        IsCombinedMuxLamp = false,
        UseLedOfCombinedMuxLamp = false,
        SeparateDioBoard = true,
      };

      // This builds a NIR double-beam module set instead of the VIS single-beam set used by the
      // Corona 7 types.
      PopulateMeasurementUnit(this, ModulesDescriptorType.NirDoubleBeam, flags);

      // From 950 to 1650 in steps of 2.0 gives 350 steps.
      measurementUnit.InterpolatedStartWave = 950.0;
      measurementUnit.InterpolatedEndWave = 1650.0;
      measurementUnit.InterpolatedStepWidth = 2.0;

      // Auto detection is turned off, so the grid depends on the three values just set.
      measurementUnit.InterpolatedWaveAutoDetect = false;

      measurementUnit.DeltaTemperatureInGrad = 2.0;

      // 1800 seconds is 30 minutes, a quarter of the 7200 seconds used by the Corona 7 setup.
      measurementUnit.MaxRefreshTimeInSecondsForInternalReference = 1800;
    }

    #endregion
  }
}
