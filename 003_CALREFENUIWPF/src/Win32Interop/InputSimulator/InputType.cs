/*
 * Values for INPUT.Type, matching the Win32 mouse, keyboard and hardware input codes.
 */
namespace CALREFEN.UI.WPF.Win32Interop.InputSimulator
{
    public enum InputType : uint
    {
        MOUSE = 0,
        KEYBOARD = 1,
        HARDWARE = 2
    }
}
