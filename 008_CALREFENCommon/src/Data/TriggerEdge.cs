using CALREFEN.Babel;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Trigger edges
    /// </summary>
    [ReflectionKnownType(ReflectionScope.Setting)]
    public enum TriggerEdge
    {
        /// <summary>
        /// Raising edge
        /// </summary>
        [LocalizedDescription("TriggerEdge.Raising")]
        Raising = (0x00),

        /// <summary>
        /// Falling edge
        /// </summary>
        [LocalizedDescription("TriggerEdge.Falling")]
        Falling = (0x1),

        /// <summary>
        /// Both Edges
        /// </summary>
        [LocalizedDescription("TriggerEdge.Both")]
        Both = (0x2),

        /// <summary>
        /// Style trigger only
        /// </summary>
        High = (0x3),

        /// <summary>
        /// Low style trigger
        /// </summary>
        Low = (0x4),

        // Names some triggers use for the members above.
        [LocalizedDescription("TriggerEdge.Raising")]
        Rising = Raising,
        HighLevel = High,
        LowLevel = Low,
        // No edge selected.
        None = 5,
        [LocalizedDescription("TriggerEdge.Both")]
        Any = Both,
        // Triggers on a high level and on the falling edge.
        HighAndFalling = 6,
    }
}
