/*
 * Contract for a file-selection dialog, taking the parent window either as an object or as a
 * native window handle.
 */
using System;

namespace CALREFEN.UI
{
    public interface IWin32UiExtensions
    {
        string SelectFile(string title, string filter, string startDir, string defExt, bool open, object parent = null);
        string SelectFile(string title, string filter, string startDir, string defExt, bool open, IntPtr parent);
    }
}
