using System;
using System.Runtime.InteropServices;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter
{
	/// <summary>
	/// Helpers for converting between structures and bytes and for copying arrays through pinned
	/// memory.
	/// </summary>
	public class MarshalHelper4Cmd
	{
		/// <summary>
		/// Converts a structure to an array of bytes
		/// </summary>
		/// <param name="obj">the object to convert </param>
		/// <returns></returns>
		public static byte[] StructureToByteArray(Object obj)
		{
			Int32 length = Marshal.SizeOf(obj);
			Byte[] arrReturn = new Byte[length];
			IntPtr buf = Marshal.AllocHGlobal(length);

			try
			{
				// The buffer is freshly allocated, so it holds no old structure for
				// fDeleteOld to free. AllocHGlobal returns uninitialised memory.
				Marshal.StructureToPtr(obj, buf, false);
				Marshal.Copy(buf, arrReturn, 0, length);
			}
			finally
			{
				Marshal.FreeHGlobal(buf);
			}
			return arrReturn;
		}

		/// <summary>
		/// Convert an object 2 structure object. Pins the object in memory and 
		/// converts it directly to a specified object type.
		/// </summary>
		/// <param name="inObj">the object to convert</param>
		/// <param name="outType">the type required as a return object</param>
		/// <returns>return object</returns>
		public static object ObjectToStructureObject(object inObj, Type outType)
		{
			object returnObject;
			// Pinning keeps the GC from moving inObj while its address is read. inObj must be
			// blittable, or Alloc throws.
			GCHandle hbutton = GCHandle.Alloc(  inObj, GCHandleType.Pinned);
			
			try
			{
				// outType must fit within the bytes of inObj, because the read is not bounded by
				// the source size.
				returnObject = Marshal.PtrToStructure(hbutton.AddrOfPinnedObject(), outType);
			}
			finally
			{
				hbutton.Free();
			}
			return returnObject;
		}

        [DllImport("msvcrt.dll", EntryPoint = "_swab", CharSet = CharSet.Auto)]
        public static extern void Swab([MarshalAs(UnmanagedType.LPArray)] byte[] p1st, [MarshalAs(UnmanagedType.LPArray)] byte[] p2nd, Int32 nNumb);

		/// <summary>
        /// Copies an array to a double array.
		/// </summary>
		/// <param name="source">source array</param>
		/// <param name="target">array of doubles</param>
		/// <param name="sourceOffset">offset of source index</param>
		/// <param name="targetOffset">offset of target index</param>
		/// <param name="doubleNum">number of doubles that want to obtain</param>
		public static void FillDoubleArray(object source, Int32 sourceOffset, double[] target, Int32 targetOffset, Int32 doubleNum)
		{
			if (source.GetType().IsArray)
			{
				var arrBytes = (Array)source;
				// The size is checked in bytes, not elements, because the source can be any
				// primitive array. The long multiplication stops doubleNum * 8 from overflowing
				// Int32.
				CheckSourceRange(arrBytes, sourceOffset, (long)doubleNum * sizeof(double), "sourceOffset");
				var h = GCHandle.Alloc(arrBytes, GCHandleType.Pinned);
				
				try
				{
					// sourceOffset counts elements of the source array, not bytes.
					Marshal.Copy(Marshal.UnsafeAddrOfPinnedArrayElement(arrBytes, sourceOffset), target, targetOffset, doubleNum);
				}
				finally
				{
					h.Free();
				}
			}
		}

		/// <summary>
		/// Copies a byte array to another array.
		/// </summary>
		/// <param name="input">array of bytes</param>
		/// <param name="nStartInBytes">offset of source index</param>
		/// <param name="nCopy">number of bytes of copy</param>
		public static void FillByteArray(object input, byte[] arrInOut, Int32 nStartInBytes, Int32 nStartOutBytes, Int32 nCopy)
		{
			if (input.GetType().IsArray)
			{
				var arrBytes = (Array)input;
				// nStartInBytes is an element index, so it equals a byte offset only for byte
				// arrays.
				CheckSourceRange(arrBytes, nStartInBytes, nCopy, "nStartInBytes");
				var h = GCHandle.Alloc(arrBytes, GCHandleType.Pinned);
				
				try
				{
					Marshal.Copy(Marshal.UnsafeAddrOfPinnedArrayElement(arrBytes, nStartInBytes), arrInOut, nStartOutBytes, nCopy);
				}
				finally
				{
					h.Free();
				}
			}
		}

		/// <summary>
		/// Throws if byteCount bytes starting at element sourceOffset are more than the array
		/// holds. For example, an int[3] at offset 1 has 8 bytes available.
		/// </summary>
		private static void CheckSourceRange(Array source, Int32 sourceOffset, long byteCount, string offsetName)
		{
			if (sourceOffset < 0 || sourceOffset > source.Length)
				throw new ArgumentOutOfRangeException(offsetName);

			if (byteCount < 0)
				throw new ArgumentOutOfRangeException("byteCount");

			if (byteCount == 0)
				return;

			if (source.Length == 0)
				throw new ArgumentException("Source array is too small for the requested copy.");

			var elementType = source.GetType().GetElementType();
			// For primitive arrays, the element size comes from the actual byte length. For
			// example, Buffer.ByteLength of an int[3] is 12, and 12 / 3 gives 4.
			long elementSize = elementType.IsPrimitive ? Buffer.ByteLength(source) / source.Length : Marshal.SizeOf(elementType);

			if (byteCount > (long)(source.Length - sourceOffset) * elementSize)
				throw new ArgumentException("Source array is too small for the requested copy.");
		}
	}
}
