/*
 * Base for triggers driven by a ManualResetEvent that derived classes set. IsTriggered checks the
 * event without blocking, WaitUntilTriggered blocks with no timeout until it is set, and Reset
 * clears it. The event stays signalled until Reset, so IsTriggered keeps returning true.
 */
using System.Threading;
using CALREFEN.Common.Data;

namespace CALREFEN.Toolkit.Process.Trigger
{
    public abstract class EventTopicStartTriggerBase : ITrigger
    {
        public string ProcessControllerName { get; protected set; }

        #region ITrigger Members

        public uint PollingDelayMs { get; set; }

        public TriggerEdge TriggerEdge => TriggerEdge.Raising;

        public void Reset()
        {
            TriggerEvent.Reset();
        }

        public bool IsTriggered()
        {
            return TriggerEvent.WaitOne(0);
        }

        protected bool LastIsTriggered;
        public bool IsChanged()
        {
            try
            {
                // The event is read again in finally, so a set that happens between the two reads
                // is stored without being reported.
                return LastIsTriggered != TriggerEvent.WaitOne(0);
            }
            finally
            {
                LastIsTriggered = TriggerEvent.WaitOne(0);
            }
        }

        public bool WaitUntilTriggered()
        {
            return TriggerEvent.WaitOne();
        }

        protected ManualResetEvent TriggerEvent = new ManualResetEvent(false);

        #endregion
    }
}
