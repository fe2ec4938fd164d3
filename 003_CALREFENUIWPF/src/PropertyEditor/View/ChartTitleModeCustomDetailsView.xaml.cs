/*
 * Code-behind for a WPF user control whose constructor only builds the content declared in its
 * XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Interaktionslogik für ChartTitleModeCustomDetailsView.xaml
/// </summary>
public partial class ChartTitleModeCustomDetailsView : UserControl
{
  public ChartTitleModeCustomDetailsView ()
  {
    InitializeComponent ();
  }
}
