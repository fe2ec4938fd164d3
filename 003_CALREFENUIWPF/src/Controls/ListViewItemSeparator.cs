using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Controls
{
    /// <summary>
    /// Defines a simple <see cref="ListViewItem"/> separator
    /// </summary>
    public class ListViewItemSeparator : Control
    {
    }
}
