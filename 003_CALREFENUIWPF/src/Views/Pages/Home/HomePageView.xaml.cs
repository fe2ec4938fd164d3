/*
 * Code-behind with no behaviour; construction only instantiates the control's XAML markup.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.Home;

public partial class HomePageView : UserControl
{
    public HomePageView()
    {
        InitializeComponent();
    }
}
