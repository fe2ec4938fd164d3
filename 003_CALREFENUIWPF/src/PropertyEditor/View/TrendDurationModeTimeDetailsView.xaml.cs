/*
 * Code-behind for a trend duration time details control that only loads its XAML-defined layout.
 */
using CALREFEN.UI.WPF.Views;
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Interaction logic for TrendDurationModeTimeDetailsView.xaml
/// </summary>
public partial class TrendDurationModeTimeDetailsView : UserControl
{
    public TrendDurationModeTimeDetailsView()
    {
        InitializeComponent();
    }
}
