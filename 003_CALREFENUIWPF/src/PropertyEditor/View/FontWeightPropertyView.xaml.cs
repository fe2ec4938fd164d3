/*
 * Code-behind for a WPF user control; its XAML holds the whole visual content.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Logik für FontWeightPropertyView.xaml
/// </summary>
public partial class FontWeightPropertyView : UserControl
{
  public FontWeightPropertyView ()
  {
    InitializeComponent ();
  }
}
