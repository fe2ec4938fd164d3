using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Logik für DetailPropertyView.xaml
/// </summary>
public partial class DetailPropertyView : UserControl
{
  /// <summary>
  /// Builds the visual tree defined in the XAML markup.
  /// </summary>
  public DetailPropertyView ()
  {
    InitializeComponent ();
  }
}
