using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using System;

namespace CALREFEN.Toolkit.Process.Trigger
{
    /// <summary>
    /// Background task, that triggers on flank respectively pattern.
    /// </summary>
    public sealed class DigitalInputBackgroundFlankTrigger : ITrigger, IDisposable
    {
        private readonly IntervalActionHelper _timer;
        private bool _triggered;
        private bool _wasFalse;
        private int _trueCount;

        /// <summary>
        /// .ctor
        /// </summary>
        public DigitalInputBackgroundFlankTrigger(IDigitalInputChannel digitalInputChannel,
            WordBitMask bitMask, WordBitMask pattern,
            BitOperator bitMode, int pollingIntervalMs, int requiredStablePollsCount)
        {
            // A timeout of -1 gives the level trigger no deadline. Only its single-read
            // IsTriggered is used, from the timer callback.
            BaseTrigger = new DigitalInputLevelTrigger(digitalInputChannel, bitMask, pattern, bitMode, -1);
            PollingIntervalMs = pollingIntervalMs;
            RequiredStablePollsCount = requiredStablePollsCount;

            // Polling starts at construction, so stable-poll counting runs before the first Reset.
            _timer = new IntervalActionHelper(TimeSpan.FromMilliseconds(pollingIntervalMs), OnTimerElapsed, true);
        }

        /// <summary>
        /// <see cref="IDisposable"/>
        /// </summary>
        public void Dispose()
        {
            _timer.Finish(false);
        }

        /// <summary>
        /// Get the underlying trigger whose IsTriggered state indicates a flank/pattern match.
        /// </summary>
        public DigitalInputLevelTrigger BaseTrigger { get; }

        /// <summary>
        /// Get the polling interval for level detection.
        /// </summary>
        public int PollingIntervalMs { get; }

        /// <summary>
        /// Get the required count of polling cycles, that indicate a flank/pattern match
        /// until an actual trigger is flagged.
        /// </summary>
        /// <remarks>
        /// The background task may reset if the flank/pattern level is gone meanwhile.
        /// </remarks>
        public int RequiredStablePollsCount { get; }

        /// <summary>
        /// <see cref="ITrigger.PollingDelayMs"/>
        /// </summary>
        public uint PollingDelayMs
        {
            get { return (uint)PollingIntervalMs; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// <see cref="ITrigger.Reset"/>
        /// </summary>
        public void Reset()
        {
            // The timer is stopped before the counters are cleared, so a callback cannot see a
            // half-reset state. It is then restarted.
            _timer.Finish(false);
            _triggered = false;
            _wasFalse = false;
            _trueCount = 0;
            _timer.IsEnabled = true;
        }

        /// <summary>
        /// <see cref="ITrigger.IsTriggered"/>
        /// </summary>
        public bool IsTriggered()
        {
            return _triggered;
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public bool IsChanged()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public bool WaitUntilTriggered()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Counting only starts after the level has been seen false at least once. A level that is
        /// already true when polling begins never triggers, so only a real false-to-true edge
        /// counts.
        /// </summary>
        private void OnTimerElapsed()
        {
            // Once triggered, the result stays latched until Reset.
            if (_triggered)
            {
                return;
            }

            if (BaseTrigger.IsTriggered())
            {
                if (_wasFalse)
                {
                    _trueCount++;
                }
            }
            else
            {
                // Any false poll restarts the stability count. With RequiredStablePollsCount 3,
                // the sequence false,true,true,true triggers on the third true.
                _wasFalse = true;
                _trueCount = 0;
            }

            // If RequiredStablePollsCount is 0 or less, this becomes true on the first poll, even
            // before any false has been seen.
            _triggered = _trueCount >= RequiredStablePollsCount;
        }
    }
}
