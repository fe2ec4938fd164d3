/*
 * User control with no code-behind logic beyond loading its XAML layout.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.ProductSetup.Common;

public partial class DeviceTreeView : UserControl
{
    public DeviceTreeView()
    {
        InitializeComponent();
    }
}
