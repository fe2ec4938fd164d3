/*
 * Flags for the Win32 SetThreadExecutionState call, combined with bitwise OR and typed uint so
 * ES_CONTINUOUS, the high bit, fits.
 */
using System;

namespace CALREFEN.Common.Utility
{
    /* https://msdn.microsoft.com/en-us/library/windows/desktop/aa373208(v=vs.85).aspx */

    [Flags]
    public enum ThreadExecutionState : uint
    {
        ES_AWAYMODE_REQUIRED = 0x00000040,
        ES_CONTINUOUS = 0x80000000,
        ES_DISPLAY_REQUIRED = 0x00000002,
        ES_SYSTEM_REQUIRED = 0x00000001,
        ES_USER_PRESENT = 0x00000004
    }
}
