/*
 * Lists the watchdog modes (off, mirror bit, heartbeat), each tagged with the key of its localized
 * description.
 */
using CALREFEN.Babel;
using System.Xml.Serialization;

namespace CALREFEN.Common.Data
{
    public enum WatchDogSupport
    {
        [LocalizedDescription("WatchDogSupport_Off")]
        Off = 0,
        [LocalizedDescription("WatchDogSupport_MirrorBit")]
        MirrorBit = 1,
        [LocalizedDescription("WatchDogSupport_HeartbeatBit")]
        Heartbeat = 2,
    }
}
