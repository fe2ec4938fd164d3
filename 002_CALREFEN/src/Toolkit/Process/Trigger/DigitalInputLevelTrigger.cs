/*
 * Fires when the masked bits of a digital input word match a pattern. Every read retries up to
 * three times, and a failed read counts as not triggered. In And mode every masked bit must match;
 * any other mode needs just one. IsTriggered and IsChanged share the last read value.
 * WaitUntilTriggered polls until the word matches or a deadline passes. The deadline is fixed at
 * construction from the timeout in milliseconds; a later Reset clears it, so the wait then has no
 * limit.
 */
using System;
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;

namespace CALREFEN.Toolkit.Process.Trigger
{
    public class DigitalInputLevelTrigger : ITrigger
    {
        #region Constructors

        public DigitalInputLevelTrigger(IDigitalInputChannel digitalInputChannel, WordBitMask bitMask, WordBitMask pattern, BitOperator bitMode, int timeout)
        {
            PollingDelayMs = 10;
            DigitalInputChannel = digitalInputChannel;
            _bitMask = bitMask;
            _pattern = pattern;
            _bitMode = bitMode;
            // Reset sets the deadline to MaxValue, so it has to run before the timeout is applied
            // or the timeout would be lost.
            Reset();

            // A negative timeout means no deadline; 500 gives a deadline half a second after
            // construction, not after the wait starts.
            if (timeout >= 0)
            {
                _timeoutTime = DateTime.UtcNow + new TimeSpan(0, 0, 0, 0, timeout);
            }
            else
            {
                _timeoutTime = DateTime.MaxValue;
            }
        }

        #endregion Constructors

        #region Properties

        public IDigitalInputChannel DigitalInputChannel { get; }

        readonly WordBitMask _bitMask;
        readonly WordBitMask _pattern;
        readonly BitOperator _bitMode;
        DateTime _timeoutTime;
        uint _lastDigiValue;

        public ByteBitMask BitMask { get; }

        public ByteBitMask Pattern { get; }

        #endregion Properties

        #region ITrigger Implementation

        public uint PollingDelayMs { get; set; }

        public TriggerEdge TriggerEdge { get; }

        public void Reset()
        {
            _lastDigiValue = 0;
            _timeoutTime = DateTime.MaxValue;
        }

        public bool IsTriggered()
        {
            var digiData = DigitalInputChannel.ReadWithRetries(3);
            if (digiData == null)
            {
                return false;
            }

            var currDigiValue = digiData.Data.ConvertValueToUInt();
            return IsTriggerConditionFulfilled(currDigiValue);
        }

        /// <summary>
        /// Same as IsTriggered, but also hands out the value read, or 0 when the read fails.
        /// </summary>
        public bool IsTriggered(out uint currDigiValue)
        {
            var digiData = DigitalInputChannel.ReadWithRetries(3);
            if (digiData == null)
            {
                currDigiValue = 0;
                return false;
            }

            currDigiValue = digiData.Data.ConvertValueToUInt();
            return IsTriggerConditionFulfilled(currDigiValue);
        }

        /// <summary>
        /// Reports a change against the value seen by the last successful read of either this
        /// method or IsTriggered, since both store it. The first call after Reset compares with 0.
        /// </summary>
        public bool IsChanged()
        {
            var digiData = DigitalInputChannel.ReadWithRetries(3);
            if (digiData == null)
            {
                return false;
            }

            var currDigiValue = digiData.Data.ConvertValueToUInt();
            var isChanged = (currDigiValue != _lastDigiValue);
            _lastDigiValue = currDigiValue;
            return isChanged;
        }

        public bool WaitUntilTriggered()
        {
            while (DateTime.UtcNow < _timeoutTime)
            {
                if (IsTriggered(out _))
                {
                    return true;
                }
                // The sleep runs after a failed check, so the wait can end up to one polling delay
                // past the deadline.
                Thread.Sleep((int)PollingDelayMs);
            }
            return false;
        }

        #endregion ITrigger Implementation

        #region Private Methods

        bool IsTriggerConditionFulfilled(uint currentDigiValue)
        {
            _lastDigiValue = currentDigiValue;

            // ~current ^ pattern sets a bit wherever the input equals the pattern. With mask 0011,
            // pattern 0001 and input 0101, the result masked is 0011. That equals the mask, so And
            // mode fires.
            var andBits = (~currentDigiValue ^ (uint)_pattern) & (uint)_bitMask;

            // A zero mask never fires. The value has already been stored above, so IsChanged still
            // sees the read.
            if ((int)_bitMask == 0)
            {
                return false;
            }

            if (_bitMode == BitOperator.And)
            {
                if (andBits == (uint)_bitMask)
                {
                    return true;
                }
            }

            else if (andBits != 0)
            {
                return true;
            }
            return false;
        }

        #endregion Private Methods
    }
}
