/*
 * WPF user control code-behind that also exposes a color mode shared by every instance.
 */
using Telerik.Windows.Controls.ColorEditor;

using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Logik für ColorPropertyView.xaml
/// </summary>
public partial class ColorPropertyView : UserControl
{
  /// <summary>
  /// Static, so one assignment changes the mode for all instances; defaults to CMYK.
  /// </summary>
  public static ColorMode ColorMode { get; set; } = ColorMode.CMYK;

  public ColorPropertyView ()
  {
    InitializeComponent ();
  }
}
