/*
 * Each modifier key has its own bit, so Control | Shift is 6.
 */
using System;

namespace CALREFEN.Common.UI
{
    [Flags]
    public enum ModifierKeys
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Windows = 8
    }
}
