/*
 * Code-behind for the info view; it only loads its XAML.
 */
namespace Tool.CenServiceTool.Views;

public partial class InfoView
{
    public InfoView()
    {
        InitializeComponent();
    }
}
