/*
 * Code-behind for a WPF user control whose constructor only loads the layout from its paired XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Interaktionslogik für AutoUpdateBehaviorModeOnDetailsView.xaml
/// </summary>
public partial class AutoUpdateBehaviorModeOnDetailsView : UserControl
{
  public AutoUpdateBehaviorModeOnDetailsView ()
  {
    InitializeComponent ();
  }
}
