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
        }
    }
}
