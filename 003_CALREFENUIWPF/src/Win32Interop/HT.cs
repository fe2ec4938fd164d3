namespace CALREFEN.UI.WPF.Win32Interop
{
    /// <summary>
    /// WM_NCHITTEST results: the part of the window a screen point lies on.
    /// </summary>
    public enum HT
    {
        CLIENT = 1,
        CAPTION = 2,
        LEFT = 10,
        RIGHT = 11,
        TOP = 12,
        TOPLEFT = 13,
        TOPRIGHT = 14,
        BOTTOM = 15,
        BOTTOMLEFT = 16,
        BOTTOMRIGHT = 17
    }
}
