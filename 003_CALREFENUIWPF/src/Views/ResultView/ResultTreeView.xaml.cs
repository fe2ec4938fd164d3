/*
 * Code-behind for the result tree view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.ResultView;

public partial class ResultTreeView : UserControl
{
    public ResultTreeView()
    {
        InitializeComponent();
    }
}
