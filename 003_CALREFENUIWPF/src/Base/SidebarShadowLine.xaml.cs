using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Base;

/// <summary>
/// Interaction logic for SidebarShadowLine.xaml
/// </summary>
public partial class SidebarShadowLine : UserControl
{
    /// <summary>
    /// Thin shadow line along a sidebar edge.
    /// </summary>
    public SidebarShadowLine()
    {
        InitializeComponent();
    }
}
