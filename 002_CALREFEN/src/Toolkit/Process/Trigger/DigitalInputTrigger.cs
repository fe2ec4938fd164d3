/*
 * Detects edges and levels on the masked bits of a digital input word. A reading is high only when
 * every masked bit is set, after the word is inverted if Invert is on. CheckFlank compares the
 * high state of two readings and reports Raising, Falling or no edge. IsTriggered and IsChanged
 * share _lastDigiValue and _isReset, so each consumes edges the other would see. The first
 * successful read after Reset only records a baseline and returns false. Reads retry three times,
 * and a failed read returns false without touching the stored state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;

namespace CALREFEN.Toolkit.Process.Trigger
{
    public class DigitalInputTrigger : IDigitalTrigger
    {
        /// <summary>
        /// List entry i set to true sets bit i, and a shorter list leaves the higher bits clear:
        /// [true, false, true] gives Bit0 | Bit2. More than eight entries throw. An all-false or
        /// empty list gives mask 0, which counts as high for every reading.
        /// </summary>
        public DigitalInputTrigger(IDigitalInputChannel digitalInputChannel, TriggerEdge mode, IList<bool> bitMask, bool invert)
        {
            PollingDelayMs = 10;
            DigitalInputChannel = digitalInputChannel;
            Invert = invert;
            TriggerEdge = mode;

            if (bitMask.Count > 8)
            {
                throw new ArgumentException("Bitmask can be 8 bit only.");
            }
            if (bitMask.Count > 0 && bitMask[0]) BitMask |= WordBitMask.Bit0;
            if (bitMask.Count > 1 && bitMask[1]) BitMask |= WordBitMask.Bit1;
            if (bitMask.Count > 2 && bitMask[2]) BitMask |= WordBitMask.Bit2;
            if (bitMask.Count > 3 && bitMask[3]) BitMask |= WordBitMask.Bit3;
            if (bitMask.Count > 4 && bitMask[4]) BitMask |= WordBitMask.Bit4;
            if (bitMask.Count > 5 && bitMask[5]) BitMask |= WordBitMask.Bit5;
            if (bitMask.Count > 6 && bitMask[6]) BitMask |= WordBitMask.Bit6;
            if (bitMask.Count > 7 && bitMask[7]) BitMask |= WordBitMask.Bit7;
            Reset();
        }

        /// <summary>
        /// This constructor leaves PollingDelayMs at 0, unlike the list constructor's 10.
        /// </summary>
        public DigitalInputTrigger(IDigitalInputChannel digitalInputChannel, TriggerEdge mode, WordBitMask bitMask, bool invert)
        {
            DigitalInputChannel = digitalInputChannel;
            BitMask = bitMask;
            Invert = invert;
            TriggerEdge = mode;
            Reset();
        }

        public IDigitalInputChannel DigitalInputChannel { get; }

        public WordBitMask BitMask { get; }

        public bool Invert { get; }

        /// <summary>
        /// Example: with mask 3, old value 1 and current value 3, the old reading is not high and
        /// the current one is, so the result is Raising.
        /// </summary>
        public static TriggerEdge? CheckFlank(uint oldValue, uint currentValue, WordBitMask mask, bool isInverted = false)
        {
            var currentState = IsHighInternal(currentValue, mask, isInverted);
            var oldState = IsHighInternal(oldValue, mask, isInverted);

            if (currentState && !oldState)
            {
                return TriggerEdge.Raising;
            }
            if (!currentState && oldState)
            {
                return TriggerEdge.Falling;
            }
            return null;
        }

        /// <summary>
        /// Inversion flips the whole word before masking, so with mask 1 a raw value of 0 counts as
        /// high.
        /// </summary>
        static bool IsHighInternal(uint currentValue, WordBitMask mask, bool isInverted)
        {
            if (isInverted)
            {
                currentValue = (~currentValue);
            }

            var andBits = (currentValue & (uint)mask);

            return andBits == (uint)mask;
        }

        /// <summary>
        /// Reads the channel afresh. A failed read returns false, so IsLow reports true in that
        /// case.
        /// </summary>
        public bool IsHigh()
        {
            var digiData = DigitalInputChannel.ReadWithRetries(3);
            if (digiData == null)
            {
                return false;
            }

            var digiValue = digiData.Data.ConvertValueToUInt();
            if (Invert)
            {
                digiValue = (~digiValue);
            }

            return ((digiValue & (uint)BitMask) == (uint)BitMask);
        }

        public bool IsLow()
        {
            return !IsHigh();
        }

        #region Implementation of ITrigger

        public uint PollingDelayMs { get; set; }

        public TriggerEdge TriggerEdge { get; private set; }

        public void Reset()
        {
            // All ones when inverted and zero otherwise both give a not-high baseline, though the
            // next successful read replaces it before any comparison.
            _lastDigiValue = (uint)(Invert ? -1 : 0);
            _isReset = true;
        }

        uint _lastDigiValue;
        bool _isReset;

        public bool IsTriggered()
        {
            var digiData = DigitalInputChannel.ReadWithRetries(3);
            if (digiData == null)
            {
                return false;
            }

            var digiValue = digiData.Data.ConvertValueToUInt();


            if (_isReset)
            {
                _lastDigiValue = digiValue;
                _isReset = false;
                return false;
            }

            var flankState = CheckFlank(_lastDigiValue, digiValue, BitMask, Invert);
            _lastDigiValue = digiValue;

            // Level modes are checked only on readings with no edge. High reuses this reading,
            // while Low calls IsHigh, which reads the channel a second time.
            if (flankState == null)
            {
                var x = IsHighInternal(digiValue, BitMask, Invert);
                if (TriggerEdge == TriggerEdge.High && x)
                {
                    return true;
                }
                if (TriggerEdge == TriggerEdge.Low && !IsHigh())
                {
                    return true;
                }
            }

            if (TriggerEdge == TriggerEdge.Both &&
                (flankState == TriggerEdge.Falling || flankState == TriggerEdge.Raising))
            {
                return true;
            }

            // Raising and Falling fire only on a matching edge. In High or Low mode a reading that
            // is itself an edge returns false, so the level fires from the following poll onward.
            return TriggerEdge == flankState;
        }

        public bool IsChanged()
        {
            var digiData = DigitalInputChannel.ReadWithRetries(3);
            if (digiData == null)
            {
                return false;
            }

            var digiValue = digiData.Data.ConvertValueToUInt();


            if (_isReset)
            {
                _lastDigiValue = digiValue;
                _isReset = false;
                return false;
            }

            var flankState = CheckFlank(_lastDigiValue, digiValue, BitMask, Invert);
            _lastDigiValue = digiValue;
            // True for an edge in either direction.
            return flankState != null;
        }

        /// <summary>
        /// Polls with no timeout and only returns once triggered, so the result is always true.
        /// </summary>
        public bool WaitUntilTriggered()
        {
            while (!IsTriggered())
            {
                Thread.Sleep((int)PollingDelayMs);
            }
            return true;
        }
        #endregion
    }
}
