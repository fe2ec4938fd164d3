/*
 * Code-behind for the commands view; it only loads its XAML.
 */
namespace Tool.CenServiceTool.Views;
public partial class CommandsView
{
    public CommandsView()
    {
        InitializeComponent();
    }
}
