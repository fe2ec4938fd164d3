/*
 * Code-behind for a WPF user control whose constructor only builds the content declared in its
 * XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Interaktionslogik für AxisScaleModeScaleManualDetailsView.xaml
/// </summary>
public partial class AxisScaleModeScaleManualDetailsView : UserControl
{
  public AxisScaleModeScaleManualDetailsView ()
  {
    InitializeComponent ();
  }
}
