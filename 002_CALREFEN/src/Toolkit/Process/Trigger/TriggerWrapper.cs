/*
 * Forwards each ITrigger call and the PollingDelayMs property to the trigger it wraps, so all
 * trigger state lives in that inner instance.
 */
using CALREFEN.Common.Data;

namespace CALREFEN.Toolkit.Process.Trigger
{
    public class TriggerWrapper : ITrigger
    {
        readonly ITrigger _trigger;

        public TriggerWrapper(ITrigger trigger)
        {
            // The wrapped trigger is not checked; a null one fails at the first forwarded call.
            _trigger = trigger;
        }

        public uint PollingDelayMs { get => _trigger.PollingDelayMs; set => _trigger.PollingDelayMs = value; }

        public void Reset()
        {
            _trigger.Reset();
        }

        public bool IsTriggered()
        {
            return _trigger.IsTriggered();
        }

        public bool IsChanged()
        {
            return _trigger.IsChanged();
        }

        public bool WaitUntilTriggered()
        {
            return _trigger.WaitUntilTriggered();
        }
    }
}
