/*
 * Loads its XAML and sends the property host's LostFocus and KeyUp events to one shared handler,
 * ObjectChanged, whose body is empty.
 */
using Tool.CenServiceTool.ViewModels;
using System.Windows;

namespace Tool.CenServiceTool.Views;

public partial class PropertyGridView
{
    public PropertyGridView()
    {
        InitializeComponent();
        propertyHost.LostFocus += ObjectChanged;
        propertyHost.KeyUp += ObjectChanged;
    }

    private void ObjectChanged(object sender, System.EventArgs e)
    {

    }
}
