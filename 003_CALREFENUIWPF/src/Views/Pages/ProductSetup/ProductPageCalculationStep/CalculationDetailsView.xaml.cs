/*
 * User control with no behaviour of its own; construction only loads its XAML markup.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.ProductSetup.ProductPageCalculationStep;

public partial class CalculationDetailsView : UserControl
{
    public CalculationDetailsView()
    {
        InitializeComponent();
    }
}
