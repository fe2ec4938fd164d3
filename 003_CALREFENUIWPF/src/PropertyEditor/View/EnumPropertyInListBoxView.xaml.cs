/*
 * Code-behind for a WPF user control; its XAML holds the whole visual content.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Logik für EnumPropertyInListBoxView.xaml
/// </summary>
public partial class EnumPropertyInListBoxView : UserControl
{
  public EnumPropertyInListBoxView ()
  {
    InitializeComponent ();
  }
}
