using CALREFEN.Driver;
using System;
using System.Collections.Generic;
using System.Threading;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;

namespace CALREFEN.Toolkit.Process.Trigger
{
    /// <summary>
    /// Trigger implementation based on digital input lines.
    /// </summary>
    /// <remarks>
    /// If you create an instance of this class, you have to call Reset before IsTriggered will return the
    /// correct result.
    /// </remarks>
    public class DigitalInputTrigger : IDigitalTrigger
    {
        private uint _lastDigiValue;
        private bool _isReset;

        /// <summary>
        /// Digital input channel the trigger is based on
        /// </summary>
        public IDigitalInputChannel DigitalInputChannel { get; }

        /// <summary>
        /// Bits to monitor on the digital channel
        /// </summary>
        public WordBitMask BitMask { get; }

        /// <summary>
        /// Invert trigger logic
        /// (Define the default value. For example, if InvertChannels returns 0xFF the measurement is triggered if
        /// the bit changes from 0 to 1.)
        /// </summary>
        public bool Invert { get; }

        /// <summary>
        /// Use the given DigitalInputDriver as digital trigger source.
        /// </summary>
        /// <param name="digitalInputChannel">digital input channel to poll for the trigger</param>
        /// <param name="mode">trigger edge</param>
        /// <param name="bitMask">bit mask of trigger bits (8 bits)</param>
        /// <param name="invert">Invert the signal or not. (-1 or 0)</param>
        public DigitalInputTrigger(IDigitalInputChannel digitalInputChannel, TriggerEdge mode, IList<bool> bitMask, bool invert)
        {
            PollingDelayMs = 10;
            DigitalInputChannel = digitalInputChannel;
            Invert = invert;
            TriggerEdge = mode;

            // Only 8 trigger bits are supported. A longer list throws, while a shorter list leaves
            // the missing bits unset.
            if (bitMask.Count > 8)
            {
                throw new ArgumentException("Bitmask can be 8 bit only.");
            }

            // Entry i of the list maps to bit i of the mask. False entries leave that bit clear.
            if (bitMask.Count > 0 && bitMask[0])
            {
                BitMask |= WordBitMask.Set0;
            }

            if (bitMask.Count > 1 && bitMask[1])
            {
                BitMask |= WordBitMask.Set1;
            }

            if (bitMask.Count > 2 && bitMask[2])
            {
                BitMask |= WordBitMask.Set2;
            }

            if (bitMask.Count > 3 && bitMask[3])
            {
                BitMask |= WordBitMask.Set3;
            }

            if (bitMask.Count > 4 && bitMask[4])
            {
                BitMask |= WordBitMask.Set4;
            }

            if (bitMask.Count > 5 && bitMask[5])
            {
                BitMask |= WordBitMask.Set5;
            }

            if (bitMask.Count > 6 && bitMask[6])
            {
                BitMask |= WordBitMask.Set6;
            }

            if (bitMask.Count > 7 && bitMask[7])
            {
                BitMask |= WordBitMask.Set7;
            }

            Reset();
        }

        /// <summary>
        /// Use the given DigitalInputDriver as digital trigger source.
        /// </summary>
        /// <param name="digitalInputChannel">digital input channel to poll for the trigger</param>
        /// <param name="mode">trigger edge</param>
        /// <param name="bitMask">bit mask of trigger bits (8 bits)</param>
        /// <param name="invert">Invert the signal or not. (-1 or 0)</param>
        public DigitalInputTrigger(IDigitalInputChannel digitalInputChannel, TriggerEdge mode, WordBitMask bitMask, bool invert)
        {
            PollingDelayMs = 10;
            DigitalInputChannel = digitalInputChannel;
            BitMask = bitMask;
            Invert = invert;
            TriggerEdge = mode;

            Reset();
        }

        /// <summary>
        /// Use this static method if you store the last digital value and the new value and want to check for a trigger edge.
        /// </summary>
        /// <param name="oldValue">old digital value</param>
        /// <param name="currentValue">current digital value</param>
        /// <param name="mask">trigger bit mask</param>
        /// <param name="isInverted">Invert the signal or not. (-1 or 0)</param>
        /// <returns>trigger edge if the signal changed, otherwise null</returns>
        public static TriggerEdge? CheckFlank(uint oldValue, uint currentValue, WordBitMask mask, bool isInverted = false)
        {
            // Both values are tested the same way. "isLow" actually holds the old value's high
            // state.
            bool isHigh = IsHighInternal(currentValue, mask, isInverted);
            bool isLow = IsHighInternal(oldValue, mask, isInverted);

            // High means all masked bits are set after inversion; a partial change is no edge. An
            // empty mask is always high, so it never produces an edge.
            if (isHigh && !isLow)
            {
                return TriggerEdge.Rising;
            }
            else if (!isHigh && isLow)
            {
                return TriggerEdge.Falling;
            }

            return null;
        }

        private static bool IsHighInternal(uint currentValue, WordBitMask mask, bool isInverted)
        {
            if (isInverted)
            {
                // Inverting all 32 bits makes a 0 on the line count as high.
                currentValue ^= 0xFFFFFFFF;
            }

            return (currentValue & (uint)mask) == (uint)mask;
        }

        /// <summary>
        /// See <see cref="IDigitalTrigger.IsHigh"/>
        /// </summary>
        public bool IsHigh()
        {
            var digitalData = DigitalInputChannel.ReadWithRetries(3);
            if (digitalData == null)
            {
                return false;
            }
            uint digValue = digitalData.Data.ConvertValueToUInt();
            if (Invert)
            {
                digValue ^= 0xFFFFFFFF;
            }

            return (digValue & (uint)BitMask) == (uint)BitMask;
        }

        /// <summary>
        /// See <see cref="IDigitalTrigger.IsLow"/>
        /// </summary>
        public bool IsLow()
        {
            return !IsHigh();
        }

        /// <summary>
        /// Delay time in milliseconds between polling measurements (default: 10ms)
        /// </summary>
        public uint PollingDelayMs { get; set; }

        /// <summary>
        /// Returns the trigger edge
        /// </summary>
        public TriggerEdge TriggerEdge { get; }

        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
            // With Invert set this is 0xFFFFFFFF. The first read after Reset overwrites it anyway.
            _lastDigiValue = (uint)(Invert ? -1 : 0);
            _isReset = true;
        }

        /// <summary>
        /// Checks (once) if trigger conditions are fulfilled.
        /// </summary>
        /// <returns>true when conditions are fullfilled, otherwise false</returns>
        public bool IsTriggered()
        {
            var digitalData = DigitalInputChannel.ReadWithRetries(3);
            if (digitalData == null)
            {
                return false;
            }
            uint digValue = digitalData.Data.ConvertValueToUInt();
            // The first read after Reset only sets the reference value. This stops an input that
            // is already high from counting as an edge.
            if (_isReset)
            {
                _lastDigiValue = digValue;
                _isReset = false;
                return false;
            }

            // The reference value is updated on every successful read, so each edge is reported at
            // most once.
            TriggerEdge? result = CheckFlank(_lastDigiValue, digValue, BitMask, Invert);
            _lastDigiValue = digValue;

            if (result == null)
            {
                bool isHigh = IsHighInternal(digValue, BitMask, Invert);
                // Level modes fire on every poll while the level holds, but only when no edge was
                // seen on this read.
                if (TriggerEdge == TriggerEdge.HighLevel && isHigh)
                {
                    return true;
                }
                else if (TriggerEdge == TriggerEdge.LowLevel && IsHigh() == false)
                {
                    return true;
                }
            }

            // HighAndFalling accepts either edge.
            if ((TriggerEdge == TriggerEdge.HighAndFalling && result == TriggerEdge.Falling)
                    || (TriggerEdge == TriggerEdge.HighAndFalling && result == TriggerEdge.Rising))
            {
                return true;
            }

            // Edge modes match the exact detected edge. Level modes end up false here when an edge
            // was seen on this read.
            return TriggerEdge == result;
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
            uint digValue = digitalData.Data.ConvertValueToUInt();
            if (_isReset)
            {
                _lastDigiValue = digValue;
                _isReset = false;
                return false;
            }

            TriggerEdge? result = CheckFlank(_lastDigiValue, digValue, BitMask, Invert);
            _lastDigiValue = digValue;

            return result != null;
        }

        /// <summary>
        /// Waits until IsTriggered returns true
        /// </summary>
        /// <returns>always true</returns>
        public bool WaitUntilTriggered()
        {
            // No timeout: if the channel never meets the condition, this blocks forever.
            while (IsTriggered() == false)
            {
                Thread.Sleep((int)PollingDelayMs);
            }

            return true;
        }
    }
}
