/*
 * Code-behind for the results step view; the constructor only calls InitializeComponent to build
 * the markup-defined content, and holds no other logic.
 */
namespace CALREFEN.UI.WPF.Views.ResultView.EditViewItem;

using System.Windows.Controls;

using CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem;

/// <summary>
/// Interaction logic for EditViewDialogResultsStepView.xaml
/// </summary>
public partial class EditViewDialogResultsStepView
{
    public EditViewDialogResultsStepView()
    {
        this.InitializeComponent();
    }
}
