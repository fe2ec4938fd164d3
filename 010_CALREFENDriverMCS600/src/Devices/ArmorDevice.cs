/*
 * Configures an ARMOR spectrometer device with one reflection measurement unit. The VIS sample
 * slot index is read and written through the base class's GetSlotIndex and SetSlotIndex. Creating
 * the child components sets the unit's thresholds, the default beam state and the lamp shutter
 * timing.
 */
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.MeasurementUnits;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Driver.MCS600.Devices
{
  [ComposableType(ComposableKind.Device, "Spectrometer.MCS600.ARMOR", "Spectrometer.MCS6xx Reflection.ARMOR")]
  public class ArmorDevice : Mcs600DeviceBase
  {
    

    public uint SlotIndexSampleA
    {
      get { return GetSlotIndex(SpectralRange.VIS, SpectralMeasurementChannelType.Sample); }
      set { SetSlotIndex(value, SpectralRange.VIS, SpectralMeasurementChannelType.Sample); }
    }
    

    public ArmorDevice()
    {
      // Sets the inherited flag before any child components are created, so the slot properties
      // such as SlotIndexSampleA are enabled for this device.
      _showSlotProperties = true;
    }
    public override void CreateChildComponents()
    {
      var refUnit = new ReflectionMeasurementUnit();
      // The unit is linked to the device before CreateChildren builds the modules from the ARMOR
      // descriptor for it. The unit thresholds are then set on that same unit.
      AddLink(refUnit);
      CreateChildren(this, refUnit, ModulesDescriptorType.ARMOR, true, true, false, false, false, true, false, true, true, false);
      refUnit.CriticalIntegrationTime = 160;
      refUnit.MaxRefreshTimeInSecondsForExternalReference = 0;
      refUnit.CriticalBlackLevelPercent = 0.1;

      DefaultMeasuringBeamState = MeasuringBeamState.LightIsMeasuring;
      LampShutterSwitchingTimeMs = 100;
      LampShutterSwitchingOffTimeMs = 100;
    }
  }
}
