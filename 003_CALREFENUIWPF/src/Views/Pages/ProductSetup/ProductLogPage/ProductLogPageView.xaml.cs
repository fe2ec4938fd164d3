/*
 * Logic-free code-behind; the constructor only builds the elements declared in XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.ProductSetup.ProductLogPage;

public partial class ProductLogPageView : UserControl
{
    public ProductLogPageView()
    {
        InitializeComponent();
    }
}
