/*
 * Logic-free user control; the constructor just loads the layout declared in XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.EventHistory;

public partial class SystemEventListView : UserControl
{
    public SystemEventListView()
    {
        InitializeComponent();
    }
}
