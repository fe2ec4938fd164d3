using CALREFEN.Common.Data;

namespace CALREFEN.Toolkit.Process.Trigger
{
    /// <summary>
    /// A trigger on a digital signal, which also reports the signal level.
    /// </summary>
    public interface IDigitalTrigger : ITrigger
    {
        /// <summary>
        /// The edge the trigger fires on.
        /// </summary>
        TriggerEdge TriggerEdge { get; }

        bool IsHigh();

        bool IsLow();
    }
}
