/*
 * Derives from MessageDialogView instead of UserControl; its constructor only loads its own XAML.
 */
namespace CALREFEN.UI.WPF.Views.Pages.ProductSetup.ProductPageCalculationStep;

public partial class SelectOutputResultDialogView : MessageDialogView
{
    public SelectOutputResultDialogView()
    {
        InitializeComponent();
    }
}
