/*
 * Code-behind for the result selector view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.ResultView;

public partial class ResultSelectorView : UserControl
{
    public ResultSelectorView()
    {
        InitializeComponent();
    }
}
