/*
 * Code-behind that only loads the XAML legend layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.ResultView;

public partial class ChartLegendView : UserControl
{
    public ChartLegendView()
    {
        InitializeComponent();
    }
}
