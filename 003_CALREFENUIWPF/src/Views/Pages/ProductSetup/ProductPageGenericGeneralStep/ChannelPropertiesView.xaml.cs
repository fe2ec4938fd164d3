/*
 * Code-behind adding no logic; the constructor just builds the layout declared in XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.ProductSetup.ProductPageGenericGeneralStep;

public partial class ChannelPropertiesView : UserControl
{
    public ChannelPropertiesView()
    {
        InitializeComponent();
    }
}
