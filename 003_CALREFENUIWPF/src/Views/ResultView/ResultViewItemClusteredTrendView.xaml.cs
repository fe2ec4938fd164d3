/*
 * Constructor only loads the XAML markup; the view holds no logic.
 */
namespace CALREFEN.UI.WPF.Views.ResultView;

public partial class ResultViewItemClusteredTrendView
{
    public ResultViewItemClusteredTrendView()
    {
        this.InitializeComponent();
    }
}
