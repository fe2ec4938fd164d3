using System.Windows;
using System.Windows.Controls;
using CALREFEN.FrameworkTypes;
using CALREFEN.UI.WPF.Extensions;

namespace CALREFEN.UI.WPF.Views.ResultView;

public partial class ResultListView
{
    /// <summary>
    /// Loads the XAML-defined layout.
    /// </summary>
    public ResultListView()
    {
        InitializeComponent();
    }
}
