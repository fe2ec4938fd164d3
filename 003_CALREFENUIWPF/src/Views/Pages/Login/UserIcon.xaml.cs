/*
 * Code-behind with no logic; constructing it loads the XAML-declared visual tree.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.Login;

public partial class UserIcon : UserControl
{
    public UserIcon()
    {
        InitializeComponent();
    }
}
