using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using System.Linq;

namespace CALREFEN.Driver.MCS600
{
  /// <summary>
  /// Object representing a single lamp commanded by a CORONA PLUS system
  /// </summary>
  [ComposableType(ComposableKind.SpectrometerContinuousLamp, Mcs600ComposableHelper.SpectrometerMcs600LampType)]
  public class Mcs600SpectrometerContinuousLamp : SpectralContinuousLampBase
  {
    /// <summary>
    /// Filled in PostSubcomponentsInit. Until then device_present is 0, so WriteHardwareInfoToIni
    /// writes nothing.
    /// </summary>
    private EthspecOem.slot_information_t _info;

    // lights reserved for external lamp system
    private const int _reservedBit4Lamp = 7;

    /// <summary>
    /// Gets the Mcs600SpectrometerFrame object assigned to this instance
    /// </summary>
    internal Mcs600SpectrometerFrame Frame
    {
      get
      {
        // The link allows at most one frame. The value is null when no frame is linked, and the
        // members that use it will throw.
        return Frames.FirstOrDefault();
      }
    }


    /// <summary>
    /// Gets identifier of Lamp type of this slot: Cyclops lamp or continous
    /// </summary>
    public override AutoWaveRangeDetection.LampType LampType
    {
      get
      {
        // This cast relies on the LampTypeContinous600 values matching the
        // AutoWaveRangeDetection.LampType values.
        return (AutoWaveRangeDetection.LampType) Type;
      }
    }

    /// <summary>
    ///  slot index
    /// </summary>
    [Property("slotindex", "Slot index", PropertyCategoryType.HardwareReference, "SlotIndex_Description",
      4u, 4u, 4u, IsVisible = false, EditorType = EditorType.SlotIndexEnum, AdjustedNumberOffset = 1)]
    public uint SlotIndex { get; set; }

    /// <summary>
    /// Gets or sets a collection of specified frames.
    /// </summary>
    [ComposableLink( ComposableKind.SpectrometerFrame, new[] { Mcs600ComposableHelper.SpectrometerMcs600FrameType }, 0, 1, 1)]
    public IComposableCollection<Mcs600SpectrometerFrame> Frames { get; set; }

    [Property("LampHwType", "Lamp Type", PropertyCategoryType.HardwareReference, "LampType_Description",
      LampTypeContinous600.NoBlx, IsVisible = true)]
    public LampTypeContinous600 Type { get; set; }


    /// <summary>
    /// Validates the controllers state during the composable initialisation phase before sub-composables are initialised.
    /// </summary>
    public override void PreSubcomponentsInit()
    {
      // Slot indices above 4 are rejected before sub-composables are initialised.
      if (SlotIndex > 4)
        throw new MissingObjectException(this.UniqueID, "Invalid slot index for continuous lamp", Name);
      base.PreSubcomponentsInit();
    }

    public override bool PostSubcomponentsInit()
    {
      // check if slot contain a lamp BLX or NoBLX
      _info = new EthspecOem.slot_information_t();
      Frame.GetSlotInfo(SlotIndex, ref _info);
      // The slot is rejected only when a device is present and its firmware string contains BLX;
      // an empty slot passes.
      if (_info.ident_info.device_present != 0 &&
      EthspecOem.GetFirmwareVersion(ref _info).ToUpper().Contains("BLX")
      )
        throw new MissingObjectException(UniqueID, "Slot does not contain continous lamp", Name);

      // The state is set to Off before FirstSwitch so the first switch starts from a known state.
      RuntimeState = SpectralContinuousLampRuntimeState.Off;
      FirstSwitch(InitOpensMeasuringbeam);

      return true;
    }

    protected override void SwitchLamp(bool openMeasuringBeam, bool switchLamp, bool switchShutter)
    {
      if (switchLamp)
        Frame.SwitchLamp(SlotIndex, openMeasuringBeam || LampHasShutter);

      if (switchShutter)
      {
        Frame.SwitchShutter(SlotIndex, 0, openMeasuringBeam);
      }
      // additionaly toggle reserved light, if configured for external lamp system
      Frame.SwitchExternLamp(_reservedBit4Lamp, openMeasuringBeam);
    }

    /// <summary>
    /// Writes the info from the thessy hardware info to the specified out ini.
    /// </summary>
    /// <param name="ini">The ini.</param>
    /// <param name="section">The section.</param>
    public override void WriteHardwareInfoToIni(IIniFileWrapper ini, string section)
    {
      if (_info.ident_info.device_present == 0) // not available
        return;
      ini.WriteIniValue(section, "Board-serial", EthspecOem.GetSerialIBM(_info));
      ini.WriteIniValue(section, "FW-version", EthspecOem.GetFirmwareVersion(ref _info));
      ini.WriteIniValue(section, "Logic-version", EthspecOem.GetLogicVersion(ref _info));
      ini.WriteIniValue(section, "Slot", SlotIndex.ToString());
      ini.WriteIniValue(section, "Descriptor", EthspecOem.GetLampDescriptor(ref _info));
    }

    /// <summary>
    /// Hook to enable custom validation after the composable has been advertised in a specific scope.
    /// </summary>
    /// <param name="composable">The other Change composable instance.</param>
    protected override void AdvertiseAndCheckInternal(IComposable composable)
    {
      var lampCandidate = composable as Mcs600SpectrometerContinuousLamp;
      if (lampCandidate != null)
      {
        // Lamps on different frames never conflict, so the check stops there.
        if (Frame != lampCandidate.Frame) return;
        // Two lamps clash only when they share a frame and a slot and both parent devices are
        // enabled.
        if (SlotIndex == lampCandidate.SlotIndex && IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
          throw new DuplicateObjectException(UniqueID, composable.UniqueID, "continuous lamp", Name, composable.Name);
      }

      var lampFlashCandidate = composable as Mcs600SpectrometerFlashLamp;
      if (lampFlashCandidate != null)
      {
        // A flash lamp on the same slot counts as a duplicate as well.
        if (Frame != lampFlashCandidate.Frame) return;
        if (SlotIndex == lampFlashCandidate.SlotIndex && IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
          throw new DuplicateObjectException(UniqueID, composable.UniqueID, "continuous lamp", Name, composable.Name);
      }
    }

    public override bool AutoRangeDetect(int rangeIndex, out double minWave, out double maxWave, bool cooledNir)
    {
      // NoBlx lamps have no known range. Both outputs are set to 0 and the method returns false.
      if (Type == LampTypeContinous600.NoBlx)
      {
        minWave = 0;
        maxWave = 0;
        return false;
      }

      CALREFEN.Driver.Core.AutoWaveRangeDetection.GetLampRange(rangeIndex, (int)Type, out minWave, out maxWave, cooledNir);

      return true;
    }
  }
}
