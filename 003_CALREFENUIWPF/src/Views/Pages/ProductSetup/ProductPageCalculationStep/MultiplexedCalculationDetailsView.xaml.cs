/*
 * Logic-free code-behind; creating the control only instantiates its XAML-declared layout and
 * nothing else.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.ProductSetup.ProductPageCalculationStep;

public partial class MultiplexedCalculationDetailsView : UserControl
{
    public MultiplexedCalculationDetailsView()
    {
        InitializeComponent();
    }
}
