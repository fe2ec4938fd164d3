/*
 * Forwards file selection to the platform-specific IWin32UiExtensions class returned by the
 * registry at construction, returning defaults when no forwarding target is held.
 */
using System;
using CALREFEN.Common.Logging;

namespace CALREFEN.UI
{
    public class Win32UiExtensions : IWin32UiExtensions
    {
        #region Constructors

        public Win32UiExtensions()
        {
            // Unlike PlatformSpecificImplementationProxyBase, there is no catch here: if no class
            // matches, the PlatformNotSupportedException from Get escapes the constructor.
            _proxy = PlatformSpecificImplementationRegistry.Get<IWin32UiExtensions>();
        }

        #endregion

        #region Methods

        public string SelectFile(string title, string filter, string startDir, string defExt, bool open,
            object parent = null)
        {
            // Returns an empty string, not null, when _proxy is null or the implementation returns
            // null.
            return _proxy?.SelectFile(title, filter, startDir, defExt, open, parent) ?? string.Empty;
        }

        public string SelectFile(string title, string filter, string startDir, string defExt, bool open,
            IntPtr parent)
        {
            return _proxy?.SelectFile(title, filter, startDir, defExt, open, parent) ?? string.Empty;
        }

        public IntPtr GetForegroundWindow()
        {
            return _proxy?.GetForegroundWindow() ?? IntPtr.Zero;
        }

        #endregion

        #region Private fields

        private IWin32UiExtensions _proxy;

        #endregion
    }
}
