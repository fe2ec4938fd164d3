/*
 * Code-behind whose constructor only loads the popup's XAML markup.
 */
namespace CALREFEN.UI.WPF.Views.ResultView;

public partial class ResultViewItemTimeRangeSelectorProductFilterPopupView
{
    public ResultViewItemTimeRangeSelectorProductFilterPopupView()
    {
        this.InitializeComponent();
    }
}
