using System.Runtime.InteropServices;
using CALREFEN.UI.WPF.Win32Interop.InputSimulator;

namespace CALREFEN.UI.Win32Interop.InputSimulator
{
    /// <summary>
    /// Sends key strokes to the foreground window through SendInput.
    /// </summary>
    public static class InputSimulator
    {
        /// <summary>
        /// Presses the modifier, strokes the key and releases the modifier, e.g. Win+Left.
        /// </summary>
        public static void SimulateModifiedKeyStroke(VirtualKeyCode modifierKeyCode, VirtualKeyCode keyCode)
        {
            Send(Key(modifierKeyCode, 0), Key(keyCode, 0), Key(keyCode, KeyboardFlag.KEYUP), Key(modifierKeyCode, KeyboardFlag.KEYUP));
        }

        private static INPUT Key(VirtualKeyCode keyCode, KeyboardFlag flags)
        {
            return new INPUT
            {
                Type = (uint)InputType.KEYBOARD,
                Data = new MOUSEKEYBDHARDWAREINPUT { Keyboard = new KEYBDINPUT { Vk = (ushort)keyCode, Flags = (uint)flags } }
            };
        }

        private static void Send(params INPUT[] inputs)
        {
            SendInput((uint)inputs.Length, inputs, Marshal.SizeOf(typeof(INPUT)));
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint SendInput(uint numberOfInputs, INPUT[] inputs, int sizeOfInputStructure);
    }
}
