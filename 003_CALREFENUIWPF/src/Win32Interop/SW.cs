namespace CALREFEN.UI.WPF.Win32Interop
{
    /// <summary>
    /// ShowWindow commands.
    /// </summary>
    public enum SW
    {
        MAXIMIZE = 3,
        SHOWMINNOACTIVE = 7,
        RESTORE = 9
    }
}
