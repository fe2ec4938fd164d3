/*
 * WPF user control code-behind; the constructor only loads the markup from the paired XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Logik für BrushTypeRadialGradientView.xaml
/// </summary>
public partial class BrushTypeRadialGradientView : UserControl
{
  public BrushTypeRadialGradientView ()
  {
    InitializeComponent ();
  }
}
