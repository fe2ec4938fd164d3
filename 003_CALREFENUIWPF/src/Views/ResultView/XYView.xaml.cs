/*
 * Code-behind whose constructor only calls InitializeComponent, nothing else.
 */
namespace CALREFEN.UI.WPF.Views.ResultView;

public partial class XYView
{
    public XYView()
    {
        this.InitializeComponent();
    }
}
