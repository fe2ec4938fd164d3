/*
 * Bit values for KEYBDINPUT.Flags; combine them with OR, for example KEYUP | SCANCODE = 0x000A.
 */
namespace CALREFEN.UI.WPF.Win32Interop.InputSimulator
{
    public enum KeyboardFlag : uint
    {
        EXTENDEDKEY = 0x0001,
        KEYUP = 0x0002,
        UNICODE = 0x0004,
        SCANCODE = 0x0008
    }
}
