/*
 * Code-behind for the connection view; it only loads its XAML.
 */
namespace Tool.CenServiceTool.Views;

public partial class ConnectionView
{
    public ConnectionView()
    {
        InitializeComponent();
    }
}
