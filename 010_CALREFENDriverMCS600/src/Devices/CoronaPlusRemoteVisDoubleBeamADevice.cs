/*
 * Builds the remote VIS double-beam A device as a CORONA PLUS device with one reflection unit. Its
 * modules come from the CoronaPlusRemoteVISDoubleBeamA descriptor. Its thresholds match the 45
 * device for integration time and dark level, and it adds signal-level limits. Dark handling on an
 * external reference follows sample exchange, and the lamp type is set to the ARMOR lamp.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Driver.MCS600.Devices
{
  [ComposableType(ComposableKind.Device, "Spectrometer.CORONA PLUS.Remote VIS DB A", "Spectrometer.CORONA PLUS Reflection.Remote VIS DB A")]
  public class CoronaPlusRemoteVisDoubleBeamADevice : Mcs600DeviceBase
  {
    public override bool IsCoronaPlus { get { return true; } }

    public override void CreateChildComponents()
    {
      var refUnit = new ReflectionMeasurementUnit();
      AddLink(refUnit);
      CreateChildren(this, refUnit, ModulesDescriptorType.CoronaPlusRemoteVISDoubleBeamA, false, true, true, false, false, false, false, true, true, false);
      refUnit.CriticalIntegrationTime = 60;
      refUnit.CriticalDarkLevelPercent = 5;
      refUnit.WarningMinSignalLevelPercent = 75;
      refUnit.CriticalNettoSignalInInterpolRangeLevelPercent = 0.5;
      refUnit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.SampleExchange;
      DefaultMeasuringBeamState = MeasuringBeamState.LightIsMeasuring;
      // Switching the shutter on is allowed 2500 ms against 1000 ms for switching off, far longer
      // than the 100 to 150 ms used by the ARMOR and 45 devices.
      LampShutterSwitchingTimeMs = 2500;
      LampShutterSwitchingOffTimeMs = 1000;
      LampTypeContinous600 = SpectralContinuousLampBase.LampTypeContinous600.ArmorLamp;
    }
  }
}
