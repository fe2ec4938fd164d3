/*
 * Logic-free user control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.Login;

public partial class LoginPageView : UserControl
{
    public LoginPageView()
    {
        InitializeComponent();
    }
}
