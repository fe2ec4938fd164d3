/*
 * Holds a fixed 32-byte PROFIBUS telegram buffer and reads and writes numeric fields in it at byte
 * offsets, most significant byte first. Each PutValue copies the BitConverter bytes into place and
 * then reverses that span. Each GetValue reverses the span, converts it, and reverses it back, so
 * the buffer ends as it started. On a little-endian host this gives big-endian fields in the
 * buffer.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace CALREFEN.Driver.PositioningChannel.SECAC
{
  internal class PBTelegram
  {
    /// <summary>
    /// Allocated once per instance with Size() bytes; SetBytes and Clear change its contents but
    /// never replace the array.
    /// </summary>
    protected byte[] _byteArray = new byte[PBTelegram.Size()];
    static public int Size() { return 32; }
    public void Clear()
    {
      // Zeroes from index 1 to the end, so byte 0 keeps its value.
      Array.Clear(_byteArray, 1, _byteArray.Length - 1);
    }

    public byte[] GetBytes()
    {
      // Returns the backing array itself, not a copy, so a caller that changes it changes the
      // telegram.
      return _byteArray;
    }

    public void SetBytes(byte[] data)
    {
      // Copies at most 32 bytes; shorter input overwrites only its own length and leaves the rest
      // of the buffer as it was.
      Array.Copy(data, _byteArray, Math.Min(data.Length, _byteArray.Length));
    }

    public byte this[int index]
    {
      get
      {
        return _byteArray[index];
      }
      set
      {
        _byteArray[index] = value;
      }
    }

    public void PutValue(int offset, byte value)
    {
      // Only one byte is copied, which on a little-endian host is the low byte of the short, and
      // reversing a single byte leaves it unchanged.
      Array.Copy(BitConverter.GetBytes((short)value), 0, _byteArray, offset, Marshal.SizeOf<byte>(value));
      Array.Reverse(_byteArray, offset, Marshal.SizeOf<byte>(value));
    }

    public void GetValue(int offset, ref byte value)
    {
      value = _byteArray[offset];
    }

    public void PutValue(int offset, short value)
    {
      // Example: value 0x1234 at offset 18 gives bytes 34 12 from BitConverter on a little-endian
      // host, and the reverse stores 12 at 18 and 34 at 19.
      Array.Copy(BitConverter.GetBytes(value), 0, _byteArray, offset, Marshal.SizeOf<short>(value));
      Array.Reverse(_byteArray, offset, Marshal.SizeOf<short>(value));
    }

    public void GetValue(int offset, ref short value)
    {
      // The span is flipped in place for the conversion, so the buffer holds reversed bytes until
      // the second reverse restores it.
      Array.Reverse(_byteArray, offset, Marshal.SizeOf<short>(value));
      value = BitConverter.ToInt16(_byteArray, offset);
      Array.Reverse(_byteArray, offset, Marshal.SizeOf<short>(value));
    }

    public void PutValue(int offset, ushort value)
    {
      Array.Copy(BitConverter.GetBytes(value), 0, _byteArray, offset, Marshal.SizeOf<ushort>(value));
      Array.Reverse(_byteArray, offset, Marshal.SizeOf<ushort>(value));
    }

    public void GetValue(int offset, ref ushort value)
    {
      Array.Reverse(_byteArray, offset, Marshal.SizeOf<ushort>(value));
      value = BitConverter.ToUInt16(_byteArray, offset);
      Array.Reverse(_byteArray, offset, Marshal.SizeOf<ushort>(value));
    }

    public void PutValue(int offset, int value)
    {
      Array.Copy(BitConverter.GetBytes(value), 0, _byteArray, offset, Marshal.SizeOf<int>(value));
      Array.Reverse(_byteArray, offset, Marshal.SizeOf<int>(value));
    }

    public void GetValue(int offset, ref int value)
    {
      Array.Reverse(_byteArray, offset, Marshal.SizeOf<int>(value));
      value = BitConverter.ToInt32(_byteArray, offset);
      Array.Reverse(_byteArray, offset, Marshal.SizeOf<int>(value));
    }

    public void PutValue(int offset, uint value)
    {
      Array.Copy(BitConverter.GetBytes(value), 0, _byteArray, offset, Marshal.SizeOf<uint>(value));
      Array.Reverse(_byteArray, offset, Marshal.SizeOf<uint>(value));
    }

    public void GetValue(int offset, ref uint value)
    {
      Array.Reverse(_byteArray, offset, Marshal.SizeOf<uint>(value));
      value = BitConverter.ToUInt32(_byteArray, offset);
      Array.Reverse(_byteArray, offset, Marshal.SizeOf<uint>(value));
    }

    public void PutValue(int offset, float value)
    {
      Array.Copy(BitConverter.GetBytes(value), 0, _byteArray, offset, Marshal.SizeOf<float>(value));
      Array.Reverse(_byteArray, offset, Marshal.SizeOf<float>(value));
    }

    public void GetValue(int offset, ref float value)
    {
      Array.Reverse(_byteArray, offset, Marshal.SizeOf<float>(value));
      value = BitConverter.ToSingle(_byteArray, offset);
      Array.Reverse(_byteArray, offset, Marshal.SizeOf<float>(value));
    }
  }
}
