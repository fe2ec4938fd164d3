using CALREFEN.Driver;
using System;
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Common.Extensions;

namespace CALREFEN.Toolkit.Process.Trigger
{
    /// <summary>
    /// Trigger based on digital input lines.
    /// </summary>
    /// <remarks>
    /// If you create an instance of this class, you have to call Reset before IsTriggered will return the
    /// correct result.
    /// </remarks>
    public class DigitalInputLevelTrigger : ITrigger
    {
        private readonly WordBitMask _bitMask;
        private readonly WordBitMask _pattern;
        private readonly BitOperator _bitMode;
        private DateTime _timeoutTime;
        private uint _lastDigiValue;

        /// <summary>
        /// Get the digital input channel, that is used as source.
        /// </summary>
        public IDigitalInputChannel DigitalInputChannel { get; private set; }

        /// <summary>
        /// Get the bit mask, that identifies the set of interesting signals.
        /// </summary>
        public ByteBitMask BitMask { get; private set; }

        /// <summary>
        /// Get the pattern, that has to be matched.
        /// </summary>
        public ByteBitMask Pattern { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public DigitalInputLevelTrigger(IDigitalInputChannel digitalInputChannel,
            WordBitMask bitMask, WordBitMask pattern, BitOperator bitMode, int timeout)
        {
            PollingDelayMs = 10;
            DigitalInputChannel = digitalInputChannel;
            _bitMask = bitMask;
            _pattern = pattern;
            _bitMode = bitMode;
            Reset();
            if (timeout >= 0)
            {
                // UTC, as WaitUntilTriggered compares against UtcNow.
                _timeoutTime = CalrefenDateTime.UtcNow + new TimeSpan(0, 0, 0, 0, timeout);
            }
            else
            {
                _timeoutTime = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Delay time in milliseconds between polling measurements (default: 10ms)
        /// </summary>
        public uint PollingDelayMs { get; set; }

        /// <summary>
        /// Returns the trigger edge
        /// </summary>
        public TriggerEdge TriggerEdge { get; private set; }

        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
            _lastDigiValue = 0;
            // After Reset, WaitUntilTriggered has no deadline.
            _timeoutTime = DateTime.MaxValue;
        }

        /// <summary>
        /// Checks (once) if trigger conditions are fulfilled.
        /// </summary>
        /// <returns>true when conditions are fullfilled, otherwise false</returns>
        public bool IsTriggered()
        {
            // A failed read after 3 retries counts as not triggered, not as an error.
            var digitalData = DigitalInputChannel.ReadWithRetries(3);
            if (digitalData == null)
            {
                return false;
            }

            var currDigiValue = digitalData.Data.ConvertValueToUInt();
            return IsTriggerConditionFulfilled(currDigiValue);
        }

        /// <summary>
        /// Checks (once) if trigger conditions are fulfilled.
        /// </summary>
        /// <param name="currDigiValue">the digital input signal of the trigger channel</param>
        /// <returns>true when conditions are fullfilled, otherwise false</returns>
        public bool IsTriggered(out uint currDigiValue)
        {
            var digitalData = DigitalInputChannel.ReadWithRetries(3);
            if (digitalData == null)
            {
                currDigiValue = 0;
                return false;
            }

            currDigiValue = digitalData.Data.ConvertValueToUInt();
            return IsTriggerConditionFulfilled(currDigiValue);
        }

        /// <summary>
        /// Checks if the triggered flank has changed since the last call
        /// </summary>
        /// <returns>true when the flank has changed</returns>
        public bool IsChanged()
        {
            var digitalData = DigitalInputChannel.ReadWithRetries(3);
            if (digitalData == null)
            {
                return false;
            }
            var digiValue = digitalData.Data.ConvertValueToUInt();
            var ret = digiValue != _lastDigiValue;
            _lastDigiValue = digiValue;
            return ret;
        }

        /// <summary>
        /// Waits until IsTriggered returns true
        /// </summary>
        /// <returns>true when triggered, false when the timeout elapsed first</returns>
        public bool WaitUntilTriggered()
        {
            uint currDigiValue;

            // Keeps polling until the deadline or a match.
            while (CalrefenDateTime.UtcNow < _timeoutTime)
            {
                if (IsTriggered(out currDigiValue))
                {
                    return true;
                }
                Thread.Sleep((int)PollingDelayMs);
            }

            return false;
        }

        private bool IsTriggerConditionFulfilled(uint currentDigiValue)
        {
            // IsChanged compares against this value, so every IsTriggered read also moves the
            // change reference forward.
            _lastDigiValue = currentDigiValue;

            // XNOR with the pattern, then the mask: a bit is 1 where the input equals the pattern
            // bit. For example, pattern 0b10, input 0b11 and mask 0b11 give 0b10.
            uint maskedSignal = ~((uint)_pattern ^ currentDigiValue) & (uint)_bitMask;

            // An empty mask never triggers, whatever the bit mode.
            if (_bitMask == 0)
            {
                return false;
            }

            // if all interesting signals match the pattern, the result is true
            if (_bitMode == BitOperator.And)
            {
                if (maskedSignal == (uint)_bitMask)
                {
                    return true;
                }
            }
            // if any of the interesting signals matches the pattern, the result is true
            else
            {
                // Any single masked bit matching the pattern is enough.
                if (maskedSignal != 0)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
