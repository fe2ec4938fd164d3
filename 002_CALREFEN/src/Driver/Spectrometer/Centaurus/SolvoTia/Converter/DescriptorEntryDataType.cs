/*
 * Byte data types allowed in descriptor entry pairs. Each member except Void takes its number from
 * the matching DevicePropertyEntryDataType member, so a cast maps one to the other; Void is 0, and
 * the byte-array types are left out.
 */
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter
{
    /// <summary>
    /// Data values that are allowed as pairs of descriptor entries.
    /// </summary>
    public enum DescriptorEntryDataType : byte
    {
        Void = 0,
        String = (byte)DevicePropertyEntryDataType.String,
        SByte = (byte)DevicePropertyEntryDataType.SByte,
        Byte = (byte)DevicePropertyEntryDataType.Byte,
        Int16 = (byte)DevicePropertyEntryDataType.Int16,
        UInt16 = (byte)DevicePropertyEntryDataType.UInt16,
        Int32 = (byte)DevicePropertyEntryDataType.Int32,
        UInt32 = (byte)DevicePropertyEntryDataType.UInt32,
        Single = (byte)DevicePropertyEntryDataType.Single,
        Double = (byte)DevicePropertyEntryDataType.Double,
    }
}
