using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Logik für BrushTypeImageView.xaml
/// </summary>
public partial class BrushTypeImageView : UserControl
{
  /// <summary>
  /// Builds the visual tree defined in the XAML markup.
  /// </summary>
  public BrushTypeImageView ()
  {
    InitializeComponent ();
  }
}
