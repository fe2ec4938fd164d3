/*
 * Code-behind for the download view; it only loads its XAML.
 */
namespace Tool.CenServiceTool.Views;

public partial class DownloadView
{
    public DownloadView()
    {
        InitializeComponent();
    }
}
