/*
 * Logic-free user control; its constructor only builds the visual tree declared in the matching
 * XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.ProductSetup.ProductPageCalculationStep;

public partial class CalculationOutputListView : UserControl
{
    public CalculationOutputListView()
    {
        InitializeComponent();
    }
}
