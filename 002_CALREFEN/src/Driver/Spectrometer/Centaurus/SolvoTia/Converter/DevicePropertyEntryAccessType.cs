/*
 * Access bit flags. Readonly and Writeonly equal Read and Write, and ReadWrite is 0x03.
 */
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter
{
    [Flags]
    public enum DevicePropertyEntryAccessType : byte
    {
        Read = 0x01,
        Write = 0x02,
        Visible = 0x04,
        Readonly = 0x01,
        Writeonly = 0x02,
        ReadWrite = Read | Write,
    }
}
