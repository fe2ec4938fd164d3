using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Logik für DoublePropertyView.xaml
/// </summary>
public partial class DoublePropertyView : UserControl
{
  /// <summary>
  /// Builds the visual tree defined in the XAML markup.
  /// </summary>
  public DoublePropertyView ()
  {
    InitializeComponent ();
  }
}
