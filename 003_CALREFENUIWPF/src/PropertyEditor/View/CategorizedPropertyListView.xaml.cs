/*
 * Code-behind for a WPF user control whose content is defined entirely in its XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Logik für CategorizedPropertyListView.xaml
/// </summary>
public partial class CategorizedPropertyListView : UserControl
{
  public CategorizedPropertyListView ()
  {
    InitializeComponent ();
  }
}
