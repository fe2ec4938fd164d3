using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Logik für BrushTypeSolidView.xaml
/// </summary>
public partial class BrushTypeSolidView : UserControl
{
  /// <summary>
  /// Builds the visual tree defined in the XAML markup.
  /// </summary>
  public BrushTypeSolidView ()
  {
    InitializeComponent ();
  }
}
