/*
 * Sequential layout that mirrors the Win32 KEYBDINPUT struct: virtual key, scan code, flag bits,
 * timestamp and extra-info pointer. Field order must match for marshaling.
 */
using System;
using System.Runtime.InteropServices;

namespace CALREFEN.UI.WPF.Win32Interop.InputSimulator
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct KEYBDINPUT
    {
        public ushort Vk;
        public ushort Scan;
        public uint Flags;
        public uint Time;
        public IntPtr ExtraInfo;
    }
}
