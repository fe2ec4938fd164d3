/*
 * Code-behind for the debug view; it only loads its XAML.
 */
namespace Tool.CenServiceTool.Views;

public partial class DebugView
{
    public DebugView()
    {
        InitializeComponent();
    }
}
