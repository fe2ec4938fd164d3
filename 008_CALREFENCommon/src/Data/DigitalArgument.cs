using System.Runtime.Serialization;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// The bits of a digital channel: Value holds the states, Mask marks the bits a write changes.
    /// Bit i of a number is element i of the arrays.
    /// </summary>
    [DataContract]
    public class DigitalArgument
    {
        /// <summary>
        /// No bits.
        /// </summary>
        public DigitalArgument()
            : this(0)
        {
        }

        /// <summary>
        /// All bits off and unmasked.
        /// </summary>
        public DigitalArgument(int length)
            : this(new bool[length], new bool[length])
        {
        }

        /// <summary>
        /// The given states, every bit masked.
        /// </summary>
        public DigitalArgument(bool[] value)
            : this(value, AllSet(value.Length))
        {
        }

        public DigitalArgument(bool[] value, bool[] mask)
        {
            Value = value;
            Mask = mask;
        }

        [DataMember]
        public bool[] Value { get; set; }

        [DataMember]
        public bool[] Mask { get; set; }

        /// <summary>
        /// The states as a number (element 0 is the lowest bit).
        /// </summary>
        public uint ConvertValueToUInt() => ConvertBoolArrayToUInt(Value);

        public static uint ConvertBoolArrayToUInt(bool[] bits)
        {
            uint result = 0;
            for (var i = 0; i < bits.Length && i < 32; i++)
            {
                if (bits[i])
                    result |= 1u << i;
            }
            return result;
        }

        public static bool[] ConvertUIntToBoolArray(uint value, int length)
        {
            var bits = new bool[length];
            for (var i = 0; i < length && i < 32; i++)
                bits[i] = (value & (1u << i)) != 0;
            return bits;
        }

        private static bool[] AllSet(int length)
        {
            var bits = new bool[length];
            for (var i = 0; i < length; i++)
                bits[i] = true;
            return bits;
        }
    }
}
