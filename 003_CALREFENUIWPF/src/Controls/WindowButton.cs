using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Controls
{
    /// <summary>
    /// Button placed in the title bar of a CustomWindow.
    /// </summary>
    public class WindowButton : Button
    {
    }
}
