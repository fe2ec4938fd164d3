/*
 * SetWindowPos flag bits. [Flags] allows combining them, for example NOMOVE | NOSIZE = 0x0003.
 */
using System;

namespace CALREFEN.UI.WPF.Win32Interop
{
    [Flags]
    public enum SWP
    {
        NOMOVE = 0x0002,
        NOSIZE = 0x0001,
        SHOWWINDOW = 0x0040,
        NOACTIVATE = 0x0010,
    }
}
