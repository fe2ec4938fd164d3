/*
 * Code-behind with no behaviour; the constructor calls InitializeComponent through this, which
 * loads the XAML layout.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.ProductSetup.ProductPageCalculationStep;

public partial class CalculationSelectorView : UserControl
{
    public CalculationSelectorView()
    {
        this.InitializeComponent();
    }
}
