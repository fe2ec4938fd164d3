using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Primitives;

/// <summary>
/// Interaction logic for DeviceDisconnectedIcon.xaml
/// </summary>
public partial class DeviceDisconnectedIcon : UserControl
{
    /// <summary>
    /// Purely visual control; all content and look come from its XAML.
    /// </summary>
    public DeviceDisconnectedIcon()
    {
        InitializeComponent();
    }
}
