/*
 * A trigger that counts as fired on every poll. IsTriggered returns false only before the time
 * last passed to SuppressUntil, while IsChanged and WaitUntilTriggered always return true at once.
 * Reset leaves a suppression in place.
 */
using System;
using CALREFEN.Common.Data;

namespace CALREFEN.Toolkit.Process.Trigger
{
    public class ContinousTrigger : ITrigger
    {
        DateTime? _suppressUntil;

        public ContinousTrigger()
        {
            PollingDelayMs = 10;
        }

        #region Properties

        public uint PollingDelayMs { get; set; }

        public TriggerEdge TriggerEdge => TriggerEdge.Both;

        #endregion

        #region ITrigger Members

        public void Reset()
        {
        }

        public bool IsTriggered()
        {
            // The limit is compared with DateTime.UtcNow, so times passed to SuppressUntil should
            // be UTC.
            if (_suppressUntil != null && DateTime.UtcNow < _suppressUntil.Value)
            {
                return false;
            }
            return true;
        }

        public bool IsChanged()
        {
            return true;
        }

        public bool WaitUntilTriggered()
        {
            return true;
        }

        public void SuppressUntil(DateTime resultTimeout)
        {
            _suppressUntil = resultTimeout;
        }

        #endregion
    }
}
