/*
 * Code-behind with no behaviour of its own; construction only loads the control's XAML markup.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.ProductSetup.ProductPageViewStep;

public partial class ViewTreeViewItemDetailsView : UserControl
{
    public ViewTreeViewItemDetailsView()
    {
        InitializeComponent();
    }
}
