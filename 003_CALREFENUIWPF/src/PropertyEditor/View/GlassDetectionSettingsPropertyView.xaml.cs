/*
 * Code-behind for a WPF user control whose content is defined entirely in its XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Logik für GlassDetectionSettingsPropertyView.xaml
/// </summary>
public partial class GlassDetectionSettingsPropertyView : UserControl
{
  public GlassDetectionSettingsPropertyView ()
  {
    InitializeComponent ();
  }
}
