using CALREFEN.Babel;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    /// <summary>
    /// Trigger edge options.
    /// </summary>
    [Serializable]
    public enum TriggerEdge : int
    {
        /// <summary>
        /// Raising edge,
        /// </summary>
        [LocalizedDescription("TriggerEdge.Raising")]
        Raising = 0,

        /// <summary>
        /// Falling edge.
        /// </summary>
        [LocalizedDescription("TriggerEdge.Falling")]
        Falling = 1
    }
}
