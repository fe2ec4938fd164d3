using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Logik für BrushTypeNoneView.xaml
/// </summary>
public partial class BrushTypeNoneView : UserControl
{
  /// <summary>
  /// Builds the visual tree defined in the XAML markup.
  /// </summary>
  public BrushTypeNoneView ()
  {
    InitializeComponent ();
  }
}
