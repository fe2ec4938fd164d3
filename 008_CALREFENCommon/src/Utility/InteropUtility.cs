/*
 * Converts between managed values and raw bytes for native interop. It packs two shorts into four
 * bytes, reverses the byte order of numbers, and copies structures through unmanaged memory that
 * each call allocates and frees. Layouts follow BitConverter, so they use the machine's
 * endianness.
 */
using System;
using System.Runtime.InteropServices;

namespace CALREFEN.Common.Utility
{
    /// <summary>
    /// Interop stuff.
    /// </summary>
    public static class InteropUtility
    {
        /// <summary>
        /// Pack/Unpack two int16 values to a byte array.
        /// </summary>
        public static byte[] Pack(short low, short high)
        {
            // Each short takes two bytes, so the result is four bytes, with low at offset 0 and
            // high at offset 2.
            var retVal = new byte[Marshal.SizeOf(low) + Marshal.SizeOf(high)];
            Array.Copy(BitConverter.GetBytes(low), 0, retVal, 0, Marshal.SizeOf(low));
            Array.Copy(BitConverter.GetBytes(high), 0, retVal, 2, Marshal.SizeOf(high));

            return retVal;
        }
        public static void Unpack(byte[] binaryData, out short low, out short high)
        {
            // Reads the layout Pack writes; the array needs at least four bytes, or BitConverter
            // throws.
            low = BitConverter.ToInt16(binaryData, 0);
            high = BitConverter.ToInt16(binaryData, 2);
        }

        public static float ManagedSwap(float inval)
        {
            var temp = BitConverter.GetBytes(inval);
            Array.Reverse(temp);
            return BitConverter.ToSingle(temp, 0);
        }

        public static double ManagedSwap(double inval)
        {
            var temp = BitConverter.GetBytes(inval);
            Array.Reverse(temp);
            return BitConverter.ToDouble(temp, 0);
        }

        public static int ManagedSwap(int inval)
        {
            // Reversing the bytes swaps between little- and big-endian: the int 1, stored as 01 00
            // 00 00 on a little-endian machine, becomes 16777216.
            var temp = BitConverter.GetBytes(inval);
            Array.Reverse(temp);
            return BitConverter.ToInt32(temp, 0);
        }

        public static ushort ManagedSwap(ushort inval)
        {
            var temp = BitConverter.GetBytes(inval);
            Array.Reverse(temp);
            return BitConverter.ToUInt16(temp, 0);
        }

        public static short ManagedSwap(short inval)
        {
            var temp = BitConverter.GetBytes(inval);
            Array.Reverse(temp);
            return BitConverter.ToInt16(temp, 0);
        }

        public static uint ManagedSwap(uint inval)
        {
            var temp = BitConverter.GetBytes(inval);
            Array.Reverse(temp);
            return BitConverter.ToUInt32(temp, 0);
        }

        /// <summary>
        /// Maps managed structure to unmanaged byte array.
        /// </summary>
        public static byte[] StructureToByteArray(object obj)
        {
            // Marshal.SizeOf gives the unmanaged size, which can differ from the managed one, so
            // both buffers are sized by it.
            var len = Marshal.SizeOf(obj);
            var arr = new byte[len];
            var ptr = Marshal.AllocHGlobal(len);
            // Passes false because the freshly allocated block holds no earlier structure whose
            // fields would need freeing.
            Marshal.StructureToPtr(obj, ptr, false);

            Marshal.Copy(ptr, arr, 0, len);

            Marshal.FreeHGlobal(ptr);

            return arr;
        }

        /// <summary>
        /// Maps unmanaged byte array to managed structure type.
        /// </summary>
        public static T ByteArrayToStructure<T>(byte[] bytearray) where T : class
        {
            if (bytearray == null) throw new ArgumentNullException("bytearray");

            // Exactly objsize bytes are copied, so the array must be at least that long, and any
            // trailing bytes are ignored.
            var objsize = Marshal.SizeOf(typeof(T));
            var structureptr = Marshal.AllocHGlobal(objsize);
            Marshal.Copy(bytearray, 0, structureptr, objsize);
            var ret = Marshal.PtrToStructure(structureptr, typeof(T));
            Marshal.FreeHGlobal(structureptr);
            return ret as T;
        }

    }
}
