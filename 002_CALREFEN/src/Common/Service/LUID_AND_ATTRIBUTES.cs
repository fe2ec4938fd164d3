/*
 * Sequential interop struct: a 64-bit Luid followed by 32-bit Attributes.
 */
using System;
using System.Runtime.InteropServices;

namespace CALREFEN.Common.Service
{
    [StructLayout(LayoutKind.Sequential)]
    struct LUID_AND_ATTRIBUTES
    {
        public Int64 Luid;
        public int Attributes;
    }
}
