namespace CALREFEN.UI.WPF.Win32Interop.InputSimulator
{
    /// <summary>
    /// Virtual key codes of the keys the window state restore sends.
    /// </summary>
    public enum VirtualKeyCode : ushort
    {
        LEFT = 0x25,
        RIGHT = 0x27,
        LWIN = 0x5B
    }
}
