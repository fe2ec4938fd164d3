using CALREFEN.Common.Data;
using System.Threading;

namespace CALREFEN.Toolkit.Process.Trigger
{
    /// <summary>
    /// Base class, which contains a manual reset event object.
    /// </summary>
    public abstract class EventTopicStartTriggerBase : ITrigger
    {
        /// <summary>
        /// Gets the process controller name.
        /// </summary>
        public string ProcessControllerName { get; protected set; }

        /// <summary>
        /// Gets the manual reset event as a variable to this class.
        /// </summary>
        protected ManualResetEvent TriggerEvent = new ManualResetEvent(false);

        /// <summary>
        /// Gets or sets the last triggered status of this instance.
        /// <remarks>
        /// Be sure to set the start state of LastIsTriggered at creation time or you will be waiting for an edge transition
        /// when you first call the IsChanged() method.
        /// </remarks>
        /// </summary>
        protected bool LastIsTriggered = false;

        /// <summary>
        /// Get/Set the polling delay of this trigger.
        /// </summary>
        public uint PollingDelayMs
        {
            get;
            set;
        }

        /// <summary>
        /// Get the triggering edge.
        /// </summary>
        public TriggerEdge TriggerEdge
        {
            get { return TriggerEdge.Rising; }
        }

        /// <summary>
        /// Reset this trigger.
        /// </summary>
        public void Reset()
        {
            TriggerEvent.Reset();
        }

        /// <summary>
        /// Returns true if the trigger signal is present and false when not.
        /// </summary>
        /// <returns>true when the underlying event-topic start trigger is set, otherwise false</returns>
        public bool IsTriggered()
        {
            // WaitOne(0) only tests the event without blocking.
            return TriggerEvent.WaitOne(0);
        }

        /// <summary>
        /// Returns true when the signal has changed since the last call. Works for both trigger edges 
        /// rising and falling.
        /// </summary>
        /// <returns>true when the state of the underlying event-topic start trigger has changed from the last time IsTriggered() was called</returns>
        public bool IsChanged()
        {
            try
            {
                // The result is computed before the finally block stores the new state. The event
                // is read twice, so a Set between the two reads can be missed.
                return LastIsTriggered != TriggerEvent.WaitOne(0);
            }
            finally
            {
                LastIsTriggered = TriggerEvent.WaitOne(0);
            }
        }

        /// <summary>
        /// Waits until the trigger signal is present.
        /// </summary>
        /// <returns>always true</returns>
        public bool WaitUntilTriggered()
        {
            // Blocks with no timeout until the event is set.
            return TriggerEvent.WaitOne();
        }
    }
}
