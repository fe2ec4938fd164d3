/*
 * Code-behind for a view that only loads its XAML content.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;


namespace CALREFEN.UI.WPF.Views.Pages.DeviceSettings;

[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
public partial class DevicePropertiesView
{
    public DevicePropertiesView()
    {
        InitializeComponent();
    }
}
