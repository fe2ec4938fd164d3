using System.Runtime.InteropServices;

namespace CALREFEN.UI.WPF.Win32Interop.InputSimulator
{
    // FROM WINUSER.H:
    // typedef struct tagINPUT
    // {
    //     DWORD   type;
    //     union
    //     {
    //         MOUSEINPUT      mi;
    //         KEYBDINPUT      ki;
    //         HARDWAREINPUT   hi;
    //     };
    // } INPUT, *PINPUT, *LPINPUT;
    [StructLayout(LayoutKind.Sequential)]
    internal struct MOUSEKEYBDHARDWAREINPUT
    {
        /// <summary>
        /// Holds the keyboard member of the native union, so INPUT is built for keyboard input
        /// through this field.
        /// </summary>
        internal KEYBDINPUT Keyboard;
    }
}
