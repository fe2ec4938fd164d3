/*
 * Simulates a multiplexer that has no motion: switching to a channel records it as the current
 * position and marks it stable at once. The asynchronous drive only records the position without
 * marking it stable. Initialization can be made to fail through a test-context flag, which reports
 * the motor zero position as not found.
 */
#nullable disable
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Spectrometer.Simulation;

[ComposableType(ComposableKind.SpectrometerMultiplexer, "Simulation")]
public class SimSpectrometerMultiplexer : SpectralMultiplexerBase, IMultiplexerPosition
{
  /// <summary>
  /// Always reports simulated; assignments are ignored.
  /// </summary>
  public override bool IsSimulated { get { return true; } set { /* already simulated*/ } }

  #region Configuration

  [Property("slotindex", "Slot index", "Hardware Reference", "SlotIndex_Description", 3u, EditorType = CALREFEN.Common.Constants.EditorType.WhitelistEnumeration)]
  public uint SlotIndex { get; set; }

  [Property("MuxSerial", "Mux serial number", "Hardware Reference", "Mux serial number", "")]
  public string SerialNo { get; set; }

  protected override List<PropertyAttribute> UpdateComposableProperties(List<PropertyAttribute> properties)
  {
    properties = base.UpdateComposableProperties(properties);

    // Five slot choices shown as 1 to 5 and stored as 0 to 4; the default 3 appears as "4".
    properties.First(x => x.Name == "slotindex").AvailableValues = new object[]
    {
      new AnnotatedValue(0u, "1"),
      new AnnotatedValue(1u, "2"),
      new AnnotatedValue(2u, "3"),
      new AnnotatedValue(3u, "4"),
      new AnnotatedValue(4u, "5")
    };

    return properties;
  }

  #region Links

  [ComposableLink(ComposableKind.SpectrometerFrame, new[] { "Simulation" }, 0, 1, 1)]
  public IComposableCollection<SimSpectrometerFrame> Frames { get; set; }

  #endregion Links
  #region IComposable methods

  public override bool PostSubcomponentsInit()
  {
    if (!base.PostSubcomponentsInit())
      return false;
    // Runs only after base initialization succeeded, turning that success into a
    // NotInitializedException.
    if (CalrefenTestContext.Instance.FailFindZeroIncrement)
      throw new NotInitializedException(UniqueID, "Motor zero position not found.", Name, "CALREFEN-0001");
    return true;
  }
  #endregion
  #endregion

  /// <summary>
  /// Switching uses the synchronous drive, so the channel is marked stable before Switch returns.
  /// </summary>
  protected override void Switch(uint channel)
    {
      DriveToPositionSync(channel);
    }
    #region Position simulation

    private uint _lastPosition;
    
    public void DriveToPositionSync(uint position)
    {
      _lastPosition = position;
      MarkPositionAsStable(position);
    }
    
    /// <summary>
    /// Unlike the synchronous drive, the position is not marked stable.
    /// </summary>
    public void DriveToPositionAsync(uint position)
    {
      _lastPosition = position;
    }

    /// <summary>
    /// Returns the last requested position, or 0 before any drive.
    /// </summary>
    public uint GetCurrentPosition()
    {
      return _lastPosition;
    }

    #endregion Position simulation
}
