/*
 * Sets up a CORONA PLUS 45 device with one reflection unit and reports IsCoronaPlus as true.
 * CreateChildren builds the modules from the ARMOR descriptor. The device then gets 150 ms lamp
 * shutter times. The unit gets a fixed interpolation grid, internal and external reference refresh
 * limits, and dark and integration thresholds.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Driver.MCS600.Devices
{
  [ComposableType(ComposableKind.Device, "Spectrometer.CORONA PLUS.45 DB", "Spectrometer.CORONA PLUS Reflection.45 NIR")]
  public class CoronaPlus45Device : Mcs600DeviceBase
  {
    public override bool IsCoronaPlus { get { return true; } }

    public override void CreateChildComponents()
    {
      var refUnit = new ReflectionMeasurementUnit();
      AddLink(refUnit);
      CreateChildren(this, refUnit, ModulesDescriptorType.ARMOR, true, true, true, false, false, false, false, true, true, true);
      DefaultMeasuringBeamState = MeasuringBeamState.LightIsMeasuring;
      LampShutterSwitchingTimeMs = 150;
      LampShutterSwitchingOffTimeMs = 150;

      refUnit.IgnoresMinimumReferenceForNormalization = true;
      // The fixed grid spans 1690 - 950 = 740 in steps of 2, which is 370 steps, with automatic
      // wave detection turned off.
      refUnit.InterpolatedStartWave = 950;
      refUnit.InterpolatedEndWave = 1690;
      refUnit.InterpolatedStepWidth = 2;
      refUnit.InterpolatedWaveAutoDetect = false;
      refUnit.MaxRefreshTimeInSecondsForInternalReference = 600;
      refUnit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.RefUpdateCycle;
      refUnit.MaxRefreshTimeInSecondsForExternalReference = 0;
      refUnit.CriticalIntegrationTime = 60;
      refUnit.CriticalDarkLevelPercent = 5;

    }
  }
}
