/*
 * Code-behind for the messages view; it only loads its XAML.
 */
namespace Tool.CenServiceTool.Views;

public partial class MessagesView
{
    public MessagesView()
    {
        InitializeComponent();
    }
}
