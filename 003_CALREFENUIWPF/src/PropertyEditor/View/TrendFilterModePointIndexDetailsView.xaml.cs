/*
 * Code-behind for a trend filter point index details control; all its constructor does is load its
 * XAML layout.
 */
using CALREFEN.UI.WPF.Views;
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Interaction logic for TrendFilterModePointIndexDetailsView.xaml
/// </summary>
public partial class TrendFilterModePointIndexDetailsView : UserControl
{
    public TrendFilterModePointIndexDetailsView()
    {
        InitializeComponent();
    }
}
