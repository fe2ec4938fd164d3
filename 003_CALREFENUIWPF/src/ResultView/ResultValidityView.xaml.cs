namespace CALREFEN.UI.WPF.ResultView;

using System.Windows.Controls;

/// <summary>
/// Interaction logic for ResultValidityView.xaml
/// </summary>
public partial class ResultValidityView : UserControl
{
  /// <summary>
  /// Loads the content declared in the XAML. Without it the control has no content.
  /// </summary>
  public ResultValidityView() {
    this.InitializeComponent();
  }
}
