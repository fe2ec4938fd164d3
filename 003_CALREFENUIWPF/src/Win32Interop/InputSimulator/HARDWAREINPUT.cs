/*
 * Sequential layout that mirrors the Win32 HARDWAREINPUT struct: a message, then its low and high
 * parameter words.
 */
using System.Runtime.InteropServices;

namespace CALREFEN.UI.WPF.Win32Interop.InputSimulator
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct HARDWAREINPUT
    {
        public uint Msg;
        public ushort ParamL;
        public ushort ParamH;
    }
}
