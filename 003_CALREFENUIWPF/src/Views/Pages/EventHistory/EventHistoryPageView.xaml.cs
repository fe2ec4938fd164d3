/*
 * Logic-free code-behind; constructing the control only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.EventHistory;

public partial class EventHistoryPageView : UserControl
{
    public EventHistoryPageView()
    {
        InitializeComponent();
    }
}
