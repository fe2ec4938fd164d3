/*
 * Transmission variant of the remote VIS double-beam A device. It links a
 * TransmissionMeasurementUnit and passes true as the fourth CreateChildren flag, where the
 * reflection variant passes false. It raises the critical integration time to 90 and refreshes the
 * dark on an external reference in the reference update cycle instead of at sample exchange.
 * Shutter timing, signal thresholds and the ARMOR lamp type are otherwise the same as the
 * reflection variant's.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Driver.MCS600.Devices
{
  [ComposableType(ComposableKind.Device, "Spectrometer.CORONA PLUS.Remote VIS DB A T","Spectrometer.CORONA PLUS Transmission.Remote VIS DB A")]
  public class CoronaPlusRemoteVisDoubleBeamADevice_T : Mcs600DeviceBase
  {
    public override bool IsCoronaPlus { get { return true; } }

    public override void CreateChildComponents()
    {
      var transmissionUnit = new TransmissionMeasurementUnit();
      AddLink(transmissionUnit);
      CreateChildren(this, transmissionUnit, ModulesDescriptorType.CoronaPlusRemoteVISDoubleBeamA, false, true, true, true, false, false, false, true, true, false);
      transmissionUnit.CriticalIntegrationTime = 90;
      transmissionUnit.CriticalDarkLevelPercent = 5;
      transmissionUnit.WarningMinSignalLevelPercent = 75;
      transmissionUnit.CriticalNettoSignalInInterpolRangeLevelPercent = 0.5;
      transmissionUnit.DarkOnExternalReferenceBehavior = DarkOnExternalReferenceBehavior.RefUpdateCycle;
      DefaultMeasuringBeamState = MeasuringBeamState.LightIsMeasuring;
      LampShutterSwitchingTimeMs = 2500;
      LampShutterSwitchingOffTimeMs = 1000;
      LampTypeContinous600 = SpectralContinuousLampBase.LampTypeContinous600.ArmorLamp;
    }
  }
}
