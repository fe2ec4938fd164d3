/*
 * Sequential layout that mirrors the Win32 MOUSEINPUT struct: coordinates, wheel or extra-button
 * data, flags, timestamp and extra-info pointer. Field order must stay as declared.
 */
using System.Runtime.InteropServices;

namespace CALREFEN.UI.WPF.Win32Interop.InputSimulator
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct MOUSEINPUT
    {
        public int X;
        public int Y;
        public uint MouseData;
        public uint Flags;
        public uint Time;
        public System.IntPtr ExtraInfo;
    }
}
