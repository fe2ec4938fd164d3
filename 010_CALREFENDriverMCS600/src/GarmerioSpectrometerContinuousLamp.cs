/*
 * Models a continuous lamp in a slot of a GARMERIO frame, and the first linked frame carries every
 * hardware call. Before the subcomponents initialize, the slot index is checked. After they
 * initialize, the lamp enters Standby and makes its first switch. Each later lamp switch goes to
 * the frame's SwitchLamp together with this lamp's slot index. Two lamps on the same frame and
 * slot are rejected while advertising if both parent devices are enabled. Auto range detection
 * turns the configured lamp type into a wavelength range, except for the off type.
 */
namespace CALREFEN.Driver.MCS600
{
  using System.Linq;
  using CALREFEN.Babel;
  using CALREFEN.Common;
  using CALREFEN.Common.Constants;
  using CALREFEN.Common.Data;
  using CALREFEN.Composables;
  using CALREFEN.Driver.Actions;
  using CALREFEN.Driver.Core;
  using CALREFEN.Driver.Exceptions;
  using AutoWaveRangeDetection = CALREFEN.Driver.Core.AutoWaveRangeDetection;

  [ComposableType(ComposableKind.SpectrometerContinuousLamp, "GARMERIO Lamp", CompatibleNames = new[] { "GARMERIO Lamp", "PelbeVel Lamp" })]
  public class GarmerioSpectrometerContinuousLamp : SpectralContinuousLampBase
  {
    internal GarmerioSpectrometerFrame Frame
    {
      get { return this.Frames.FirstOrDefault(); }
    }
    public override CALREFEN.Driver.Core.AutoWaveRangeDetection.LampType LampType
    {
      // The cast works on the numeric value, so each LampTypeContinousGarmerio member maps to the
      // range-detection lamp type with the same number.
      get { return (AutoWaveRangeDetection.LampType)Type; }
    }
    [Property("slotindex", "Slot index", "Hardware Reference", "SlotIndex_Description", 4U, 4U, 4U, IsVisible = false, EditorType = EditorType.IntegerRange, AdjustedNumberOffset = 1)]
    public uint SlotIndex { get; set; }

    [ComposableLink(ComposableKind.SpectrometerFrame, new[] { "GARMERIO Frame" }, 0, 1, 1)]
    public IComposableCollection<GarmerioSpectrometerFrame> Frames { get; set; }

    [Property("LampHwType", "Lamp Type", "Hardware Reference", "LampType_Description", LampTypeContinousGarmerio.LampType_Continous_Off, IsVisible = true)]
    public LampTypeContinousGarmerio Type { get; set; }

    [Property("hasshutter", "Shutter available", "Hardware Reference", "Does lamp have a shutter", false, IsVisible = false)]
    public override bool LampHasShutter { get; set; }

    public override void PreSubcomponentsInit()
    {
      // Slot indices 0 to 4 pass this check, and a larger value stops initialization before the
      // base class runs.
      if (this.SlotIndex > 4)
      {
        throw new MissingObjectException(
          this.UniqueID,
          "Invalid slot index for continuous lamp",
          this.Name);
      }

      base.PreSubcomponentsInit();
    }

    public override bool PostSubcomponentsInit()
    {
      this.RuntimeState = SpectralContinuousLampRuntimeState.Standby;
      // The runtime state is set to Standby before FirstSwitch, which receives
      // InitOpensMeasuringbeam as its opening choice.
      this.FirstSwitch(this.InitOpensMeasuringbeam);
      return true;
    }

    protected override void SwitchLamp(bool openMeasuringBeam, bool switchLamp, bool switchShutter)
    {
      // Only the lamp flag causes an action here, and switchShutter is not read. The frame
      // receives openMeasuringBeam as the value for this slot.
      if (switchLamp)
      {
        this.Frame.SwitchLamp(this.SlotIndex, openMeasuringBeam);
      }
    }

    protected override void AdvertiseAndCheckInternal(IComposable composable)
    {
      var lamp = composable as GarmerioSpectrometerContinuousLamp;
      if (lamp != null)
      {
        // Lamps on different frames cannot share a slot, so the comparison ends here.
        if (this.Frame != lamp.Frame)
        {
          return;
        }

        if (this.SlotIndex == lamp.SlotIndex)
        {
          // A shared slot raises the exception only when both parent devices are enabled, and
          // otherwise it is tolerated.
          if (this.IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
          {
            throw new DuplicateObjectException(
              this.UniqueID,
              composable.UniqueID,
              "continuous lamp",
              this.Name,
              composable.Name);
          }
        }
      }
    }

    public override bool AutoRangeDetect(int rangeIndex, out double minWave, out double maxWave, bool cooledNir)
    {
      // The off type has no range, so both bounds are set to 0 and false reports that nothing was
      // detected.
      if (this.Type == LampTypeContinousGarmerio.LampType_Continous_Off)
      {
        minWave = 0;
        maxWave = 0;
        return false;
      }

      AutoWaveRangeDetection.GetLampRange(rangeIndex, (int)this.Type, out minWave, out maxWave, cooledNir);

      return true;
    }
  }
}
