/*
 * User control with no code-behind logic; construction only loads the elements declared in its
 * XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.ProductSetup.ProductPageCalculationStep;

public partial class EditOutputDialogContentView : UserControl
{
    public EditOutputDialogContentView()
    {
        InitializeComponent();
    }
}
