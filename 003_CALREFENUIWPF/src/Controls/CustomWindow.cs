using System.ComponentModel;
using System.Windows;
using CALREFEN.UI.WPF.Behaviors;

namespace CALREFEN.UI.WPF.Controls
{
    /// <summary>
    /// Window drawn by CustomWindowBehavior (title bar, resize grip, window buttons) instead of the
    /// system frame.
    /// </summary>
    public class CustomWindow : Window
    {
        public CustomWindow()
        {
            CustomWindowBehavior.SetIsEnabled(this, true);
            SourceInitialized += (_, _) => RestoreWindowState();
            Loaded += (_, _) => EnableWin8TouchKeyboardSupport();
        }

        /// <summary>
        /// Tool tip of the close button in the title bar.
        /// </summary>
        public CALREFEN.Babel.LazyLocalizationString CloseButtonToolTipText { get; set; }

        /// <summary>
        /// Places the window before it is shown; a window with a saved placement overrides this.
        /// </summary>
        protected virtual void RestoreWindowState()
        {
        }

        /// <summary>
        /// Stores the window's placement when it closes; nothing is stored by default.
        /// </summary>
        protected virtual void SaveWindowState()
        {
        }

        /// <summary>
        /// Opens the touch keyboard when a text field is touched; a program without touch input
        /// overrides this with nothing.
        /// </summary>
        protected virtual void EnableWin8TouchKeyboardSupport()
        {
            WinTouchKeyboardSupport.Enable();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!e.Cancel) SaveWindowState();
        }
    }
}
