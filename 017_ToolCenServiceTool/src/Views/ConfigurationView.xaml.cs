/*
 * Loads its XAML and declares a handler for property grid value changes whose body is empty.
 */
using System.Windows.Forms;
using Tool.CenServiceTool.ViewModels;

namespace Tool.CenServiceTool.Views;

public partial class ConfigurationView
{
    public ConfigurationView()
    {
        InitializeComponent();
    }

    private void PropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
    {
    }
}
