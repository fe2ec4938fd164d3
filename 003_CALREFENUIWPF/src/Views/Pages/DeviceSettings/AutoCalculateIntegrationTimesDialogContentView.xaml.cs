/*
 * WPF user control code-behind that adds no logic; its constructor only builds the element tree
 * declared in the matching XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.DeviceSettings;

///     <summary>
///     Interaction logic for AutoCalculateIntegrationTimesDialogContentView.xaml.
/// </summary>
public partial class AutoCalculateIntegrationTimesDialogContentView : UserControl
{
    public AutoCalculateIntegrationTimesDialogContentView()
    {
        InitializeComponent();
    }
}
