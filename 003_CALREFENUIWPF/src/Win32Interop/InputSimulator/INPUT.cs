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
    internal struct INPUT
    {
        /// <summary>
        /// Selects which union member is valid; the values come from InputType.
        /// </summary>
        public uint Type;
        public MOUSEKEYBDHARDWAREINPUT Data;
    }
}
