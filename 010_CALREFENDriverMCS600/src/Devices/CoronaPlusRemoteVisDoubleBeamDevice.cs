/*
 * Remote VIS double-beam device whose whole setup lives in a static helper that accepts any
 * spectral measurement unit. The instance override hands it a new reflection unit. The helper
 * links the unit and builds the modules from the CoronaPlusRemoteVISDoubleBeamA descriptor. It
 * then applies the same thresholds, beam state, shutter times and ARMOR lamp as the A device,
 * except that the second CreateChildren flag here is false.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Driver.MCS600.Devices
{
  [ComposableType(ComposableKind.Device, "Spectrometer.CORONA PLUS.Remote VIS DB", "Spectrometer.CORONA PLUS Reflection.Remote VIS DB")]
  public class CoronaPlusRemoteVisDoubleBeamDevice : Mcs600DeviceBase
  {
    public override bool IsCoronaPlus { get { return true; } }

    public override void CreateChildComponents()
    {
      CreateChildComponents(this, new ReflectionMeasurementUnit());
    }

    /// <summary>
    /// Works on the device and unit passed in rather than on this instance, so any
    /// SpectrometerDeviceBase can reuse it. The unit should not already be linked, because the
    /// helper adds the link itself.
    /// </summary>
    public static void CreateChildComponents(SpectrometerDeviceBase device, ISpectralMeasurementUnit unit)
    {
      device.AddLink(unit);
      // The fourth flag is derived from the unit type: it is true for a
      // TransmissionMeasurementUnit and false for the reflection unit that the override passes.
      CreateChildren(device, unit, ModulesDescriptorType.CoronaPlusRemoteVISDoubleBeamA, false, false, true, unit is TransmissionMeasurementUnit, false, false, false, true, true, false);
      unit.CriticalIntegrationTime = 60;
      unit.CriticalDarkLevelPercent = 5;
      unit.WarningMinSignalLevelPercent = 75;
      unit.CriticalNettoSignalInInterpolRangeLevelPercent = 0.5;
      unit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.SampleExchange;
      device.DefaultMeasuringBeamState = MeasuringBeamState.LightIsMeasuring;
      device.LampShutterSwitchingTimeMs = 2500;
      device.LampShutterSwitchingOffTimeMs = 1000;
      device.LampTypeContinous600 = SpectralContinuousLampBase.LampTypeContinous600.ArmorLamp;
    }
  }

}
