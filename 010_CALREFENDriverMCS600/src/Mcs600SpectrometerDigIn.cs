using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using System.Linq;

namespace CALREFEN.Driver.MCS600
{
  /// <summary>
  /// Object representing Spectrometer hardware with output DIO lines.
  /// </summary>
  [ComposableType(ComposableKind.DigitalInputChannel, Mcs600ComposableHelper.SpectrometerMcs600DigInType)]
  public class Mcs600SpectrometerDigIn : DigitalInputChannelBase
  {
    /// <summary>
    /// Allocated after a successful base initialisation with BitArrayLength entries, between 1 and
    /// 5. ReadDigitalIn fills it in place on each read.
    /// </summary>
    private bool[] _bitState;
    private EthspecOem.slot_information_t _info;

    /// <summary>
    /// Gets or sets a collection of specified frames.
    /// </summary>
    [ComposableLink(ComposableKind.SpectrometerFrame, new[] { Mcs600ComposableHelper.SpectrometerMcs600FrameType }, 0, 1, 1)]
    public IComposableCollection<Mcs600SpectrometerFrame> Frames { get; set; }

    /// <summary>
    /// Gets or sets the bit array length.
    /// </summary>
    /// <value>
    /// The bit array length.
    /// </value>
    [Property("bitarraylength", "No. Of Bits", PropertyCategoryType.HardwareReference,
      "Number of bits exposed", 4u, 1u, 5u,
      IsVisible = true)]
    public uint BitArrayLength { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [invert bits] dependent of FW type.
    /// </summary>
    /// <value>
    ///   <c>true</c> if [invert bits]; otherwise, <c>false</c>.
    /// </value>
    [Property("InvertBits", "Invert input bits", PropertyCategoryType.HardwareReference,
    "Adapt switching behaviour", false, IsVisible = false)]
    public bool InvertBits { get; set; }

    /// <summary>
    /// Gets the Mcs600SpectrometerFrame object assigned to this instance
    /// </summary>
    internal Mcs600SpectrometerFrame Frame { get { return Frames.FirstOrDefault(); } }

    /// <summary>
    /// Gets the length of the bit array.
    /// </summary>
    public override int Length { get { return (int)BitArrayLength; } }

    public override bool InvertForSwivel
    {
      get
      {
        // When no frame is linked, the Corona Plus default applies. InvertBits then flips the
        // result, so true with a Corona Plus frame gives false.
        bool result = Frame?.IsCoronaPlus ?? false; // without communication or in composable check use Corona Plus as default
        return (InvertBits) ? !result : result;
      }
    }

    /// <summary>
    /// Validates the controllers state during the composable initialisation phase after sub-composables are initialised.
    /// </summary>
    /// <returns>True if the composable is valid for initialisation, false otherwise.</returns>
    public override bool PostSubcomponentsInit()
    {
      _info = new EthspecOem.slot_information_t();
      // The slot information is read from a fixed internal input slot, not from a configured slot
      // index.
      Frame.GetSlotInfoGeneral(CentaurusDefinitions.INTERN_INPUT_SLOT_70PLC, ref _info);

      if (!base.PostSubcomponentsInit()) return false;
      // The array is reused for every reading, so each DigitalArgument gets the same array
      // instance.
      _bitState = new bool[BitArrayLength];
      return true;
    }

    /// <summary>
    /// Creates a dio reading data item.
    /// </summary>
    /// <returns>Reading data.</returns>
    protected override DigitalChannelData OnReading()
    {
      // A failed read throws instead of returning stale bits.
      if (!Frame.ReadDigitalIn(_bitState))
        throw new DataServiceException(UniqueID, "error reading digital input", Name);
      return new DigitalChannelData(UniqueID, Name, CalrefenDateTime.Now, new DigitalArgument(_bitState));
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
      ini.WriteIniValue(section, "Type", EthspecOem.GetSlotType(ref _info));
      ini.WriteIniValue(section, "Board-serial", EthspecOem.GetSerialIBM(_info));
    }

    /// <summary>
    /// Hook to enable custom validation after the composable has been advertised in a specific scope.
    /// </summary>
    /// <param name="composable">The other Change composable instance.</param>
    protected override void AdvertiseAndCheckInternal(IComposable composable)
    {
      var dioc = composable as Mcs600SpectrometerDigIn;
      if (dioc != null)
      {
        // The duplicate check runs only between inputs on the same frame.
        if (Frame != dioc.Frame) return;                 // ignore because it is on different frames
        base.AdvertiseAndCheckInternalDio(composable);
      }
    }

    /// <summary>
    /// Refreshes the configuration properties based upon state.
    /// </summary>
    /// <returns>True if successful, false otherwise.</returns>
    public override bool RefreshConfigurationProperties()
    {
      base.RefreshConfigurationProperties();
      // InvertBits is hidden by default and shown only in service mode.
      ShowConfigurationProperty(ComposableProperties, "InvertBits", ServiceMode);
      return true;
    }
  }
}
