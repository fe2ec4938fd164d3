/*
 * Declares Windows UI helpers: two SelectFile overloads, differing only in taking the parent as an
 * optional object or as a window handle, and a call returning the foreground window handle.
 */
using System;

namespace CALREFEN.UI
{
    public interface IWin32UiExtensions
    {
        string SelectFile(string title, string filter, string startDir, string defExt, bool open, object parent = null);
        string SelectFile(string title, string filter, string startDir, string defExt, bool open, IntPtr parent);
        IntPtr GetForegroundWindow();
    }
}
