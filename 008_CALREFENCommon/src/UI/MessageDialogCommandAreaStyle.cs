using System;

namespace CALREFEN.Common.UI
{
    /// <summary>
    /// Look of a message dialog's command area; the bits lie above those of
    /// <see cref="MessageDialogStyle"/>, so a caller can pass them cast to it.
    /// </summary>
    [Flags]
    public enum MessageDialogCommandAreaStyle
    {
        Default = 0,
        BlueCommandArea = 0x100,
        Stack = 0x200
    }
}
