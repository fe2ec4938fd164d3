using CALREFEN.Babel;

namespace CALREFEN.Common.Data
{
  /// <summary>
  /// Describes the different modes a watch dog can be run/supported.
  /// </summary>
  public enum WatchDogSupport
  {
    /// <summary>
    /// The device does not use a watch dog.
    /// </summary>
    [LocalizedDescription("WatchDogSupport_Off")]
    Off,
    /// <summary>
    /// The device sends a watch dog bit back if the corresponding command bit has been set. This bit changes its state as soon as the software triggers the next measurement.
    /// </summary>
    [LocalizedDescription("WatchDogSupport_MirrorBit")]
    MirrorBit,
    /// <summary>
    /// The device switches a supplemental bit back and forth with pre-defined frequency.
    /// </summary>
    [LocalizedDescription("WatchDogSupport_HeartbeatBit")]
    Heartbeat
  }
}
