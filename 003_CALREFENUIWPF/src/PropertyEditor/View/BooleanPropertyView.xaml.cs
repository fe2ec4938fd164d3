using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Logik für BooleanPropertyView.xaml
/// </summary>
public partial class BooleanPropertyView : UserControl
{
  /// <summary>
  /// Builds the visual tree defined in the XAML markup.
  /// </summary>
  public BooleanPropertyView ()
  {
    InitializeComponent ();
  }
}
