/*
 * Constructor only loads the XAML markup; the popup holds no logic.
 */
namespace CALREFEN.UI.WPF.Views.ResultView;

public partial class ResultViewItemTimeRangeSelectorSearchPopupView
{
    public ResultViewItemTimeRangeSelectorSearchPopupView()
    {
        this.InitializeComponent();
    }
}
