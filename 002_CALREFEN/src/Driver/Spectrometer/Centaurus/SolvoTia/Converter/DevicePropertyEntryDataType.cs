/*
 * Device property data types as byte codes: string and integer types 1 to 7, Single 0x10, Double
 * 0x11, byte arrays 0x21 and zipped byte arrays 0x22.
 */
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter
{
    /// <summary>
    /// Data values allowed for type DevicePropertyEntry.
    /// </summary>
    public enum DevicePropertyEntryDataType : byte
    {
        String = 1,
        SByte = 2,
        Byte = 3,
        Int16 = 4,
        UInt16 = 5,
        Int32 = 6,
        UInt32 = 7,
        Single = 0x10,
        Double = 0x11,

        ByteArr = 0x21,
        ZippedByteArr = 0x22
    }
}
