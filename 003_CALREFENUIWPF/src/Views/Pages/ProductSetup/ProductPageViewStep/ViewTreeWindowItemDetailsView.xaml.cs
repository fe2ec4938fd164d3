/*
 * Logic-free user control; creating it just builds the visual tree that its XAML file declares.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.ProductSetup.ProductPageViewStep;

public partial class ViewTreeWindowItemDetailsView : UserControl
{
    public ViewTreeWindowItemDetailsView()
    {
        InitializeComponent();
    }
}
