using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter
{
    /// <summary>
    /// Reverses byte order between host order and the device's wire order.
    /// </summary>
    public class ByteConverter
    {
        public static short Swap(short input)
        {
            // Reinterprets the bits unchecked so negative values swap without overflow. For
            // example, 0x1234 becomes 0x3412.
            ushort us = Swap((unchecked((ushort)input)));
            return unchecked((short)us);
        }
        public static ushort Swap(ushort input)
        {
            return unchecked((ushort)(((0xFF00 & input) >> 8) | ((0xFF & input) << 8)));
        }
        public static int Swap(int input)
        {
            return unchecked((int)(Swap((unchecked((uint)input)))));
        }
        public static uint Swap(uint input)
        {
            // For example, 0x11223344 becomes 0x44332211.
            return (((0xFF000000 & input) >> 24) | ((0x00FF0000 & input) >> 8) | ((0x0000FF00 & input) << 8) | ((0x000000FF & input) << 24));
        }

        public static float Swap(float input)
        {
            // Floating values are swapped as raw bytes, so the result may be a different number or
            // NaN in host order.
            byte[] inputBytesWrong = BitConverter.GetBytes(input);
            byte[] changed = new byte[4] { inputBytesWrong[3], inputBytesWrong[2], inputBytesWrong[1], inputBytesWrong[0] };
            return BitConverter.ToSingle(changed, 0);
        }

        public static double Swap(double input)
        {
            byte[] inputBytesWrong = BitConverter.GetBytes(input);
            byte[] changed = new byte[8] { inputBytesWrong[7], inputBytesWrong[6], inputBytesWrong[5], inputBytesWrong[4], inputBytesWrong[3], inputBytesWrong[2], inputBytesWrong[1], inputBytesWrong[0] };
            return BitConverter.ToDouble(changed, 0);
        }

        /// <summary>
        /// Reverses the order of the bytes inside the handed over byte array
        /// inside the parameter offset: 0 => whole array will be reversed, if you set e.g. one is the first element stays as it is and the rest will be reversed, if you set 3, 3 will stay as it is and the rest will be reversed
        /// </summary>
        /// <param name="input"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static byte[] GetSwappedBytes(byte[] input, int offset)
        {
            // Returns only the bytes from offset onward, reversed. For example, [1,2,3,4] with
            // offset 1 gives [4,3,2]. An offset above the length throws.
            byte[] res = new byte[input.Length - offset];
            int i = input.Length;
            int resInd = res.Length - 1;
            for (int index = offset; index < i; index++)
            {
                res[resInd--] = input[index];
            }
            return res;
        }
    }
}
