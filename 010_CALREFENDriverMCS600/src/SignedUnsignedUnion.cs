/*
 * Overlays fields at shared offsets so one 32-bit value reads as int, uint or float, or its bytes
 * as two 16-bit halves.
 */
namespace CALREFEN.Driver.MCS600
{
  using System;
  using System.Runtime.InteropServices;

  [StructLayout(LayoutKind.Explicit, Pack = 1)]
  internal struct SignedUnsignedUnion
  {
    [FieldOffset(0)]
    public int signedValue;

    [FieldOffset(0)]
    public uint unsignedValue;

    [FieldOffset(0)]
    public float singleValue;

    [FieldOffset(0)]
    public UInt16 lowWord;

    [FieldOffset(0)]
    public Int16 lowWordSigned;

    [FieldOffset(2)]
    public UInt16 highWord;
  }
}
