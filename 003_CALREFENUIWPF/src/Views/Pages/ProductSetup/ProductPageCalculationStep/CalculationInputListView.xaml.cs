/*
 * Code-behind adding no logic; creating the control just instantiates the layout declared in XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.ProductSetup.ProductPageCalculationStep;

public partial class CalculationInputListView : UserControl
{
    public CalculationInputListView()
    {
        InitializeComponent();
    }
}
