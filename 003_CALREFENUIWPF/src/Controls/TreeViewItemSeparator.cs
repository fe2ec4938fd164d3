/*
 * A member-less Control subclass; its appearance comes wholly from applied styles.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Controls;

public class TreeViewItemSeparator : Control
{
}
