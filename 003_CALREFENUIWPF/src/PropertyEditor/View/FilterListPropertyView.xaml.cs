/*
 * Code-behind for a WPF user control; its XAML holds the whole visual content.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Logik für FilterListPropertyView.xaml
/// </summary>
public partial class FilterListPropertyView : UserControl
{
  public FilterListPropertyView ()
  {
    InitializeComponent ();
  }
}
