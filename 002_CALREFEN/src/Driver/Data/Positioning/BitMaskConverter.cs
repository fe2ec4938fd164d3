/*
 * Splits a 32-bit word into two 16-bit BitArrays, with the low half as the value bits and the high
 * half as the mask bits. NumberValue rebuilds the word from them. The uint constructor builds new
 * 16-bit arrays, while the BitArray constructor keeps the arrays it is given.
 */
using System;
using System.Collections;

namespace CALREFEN.Driver.Data.Positioning
{
    public class BitMaskConverter
    {
        private BitArray _mask;
        private BitArray _value;
        private const int MASKOFFSET = 16;

        public BitMaskConverter(uint value)
        {
            // BitConverter uses machine byte order, so on little-endian hosts bit i of the array
            // is bit i of the uint.
            BitArray b = new BitArray(BitConverter.GetBytes(value));
            _mask = new BitArray(MASKOFFSET);
            _value = new BitArray(MASKOFFSET);
            for (int i = 0; i < MASKOFFSET; i++)
            {
                _value[i] = b[i];
                _mask[i] = b[MASKOFFSET + i];
            }
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="mask"></param>
        public BitMaskConverter(BitArray mask, BitArray value)
        {
            if (mask == null)
                throw new ArgumentNullException("mask");
            if (value == null)
                throw new ArgumentNullException("value");
            _mask = mask;
            _value = value;
        }

        public BitArray Mask { get { return _mask; } }
        public BitArray Value { get { return _value; } }
        
        public uint NumberValue
        {
            get
            {
                uint value = 0;
                // Reads exactly 16 bits from each array, so arrays passed to the second
                // constructor need at least 16 entries or the indexer throws. Example: 0x00030005
                // has value bits 0 and 2 and mask bits 0 and 1, which sum to 1+4+65536+131072 =
                // 196613.
                for (int i = 0; i < MASKOFFSET; i++)
                {
                    if (_value[i])
                        value += (uint)System.Math.Pow(2, i);
                    if (_mask[i])
                        value += (uint)System.Math.Pow(2, (i + MASKOFFSET));
                }
                return value;
            }
        }
    }
}
