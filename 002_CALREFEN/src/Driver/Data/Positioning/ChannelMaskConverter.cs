/*
 * Turns a ChannelMask flag value into text that lists the set channels as one-based numbers. Only
 * as many low bits as ChannelMask has enum names are reported.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using CALREFEN.Common.Logging;

namespace CALREFEN.Driver.Data.Positioning
{
    public class ChannelMaskConverter
    {
        private ChannelMask _mask;
        int _count;
        public ChannelMaskConverter(ChannelMask mask)
        {
            _mask = mask;

            //can not use FlagPositionGetter because starts with zero
            _count = Enum.GetNames(mask.GetType()).Length;
        }

        public ChannelMaskConverter(ulong nMask) : this((ChannelMask)nMask){}

        public ulong nMask { get { return (ulong)Mask; } }

        public ChannelMask Mask
        {
            get { return _mask; }
            set { _mask = value; }
        }

        public override string ToString()
        {
            return ToString((ulong)Mask, (ushort)_count);
        }

        public static string ToString(ulong mask, ushort significantBits)
        {
            // Zero and the all-ones mask get fixed names before any bit is scanned.
            if (mask == 0)
                return "None";
            if (mask == UInt64.MaxValue)
                return "All";
            BitArray bits = new BitArray(BitConverter.GetBytes(mask));
            StringBuilder sb = new StringBuilder(64);

            // Walks from the highest bit down and keeps only bits below significantBits. Example:
            // mask 5 with 4 significant bits appends "3. 1. ", and the trim below drops the
            // trailing space to give "3. 1.". If no set bit lies in range, the result is an empty
            // string.
            for (int i = bits.Length - 1; i >= 0; i--)
                if (i <= significantBits - 1 && bits[i])
                    sb.Append((i + 1).ToString() + ". ");
            if (sb.Length > 1)
                return sb.ToString(0, sb.Length - 1);
            return sb.ToString();
        }
    }
}
