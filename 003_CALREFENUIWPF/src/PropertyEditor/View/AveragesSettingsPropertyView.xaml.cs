/*
 * Code-behind for a WPF user control; all layout and bindings live in the paired XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Logik für AveragesSettingsPropertyView.xaml
/// </summary>
public partial class AveragesSettingsPropertyView : UserControl
{
  public AveragesSettingsPropertyView ()
  {
    InitializeComponent ();
  }
}
