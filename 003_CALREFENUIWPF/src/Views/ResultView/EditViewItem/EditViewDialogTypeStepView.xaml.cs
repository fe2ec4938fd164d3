/*
 * Code-behind for the type step view; the constructor only calls InitializeComponent to build the
 * markup-defined content, and adds no other logic.
 */
namespace CALREFEN.UI.WPF.Views.ResultView.EditViewItem;

using System.Windows.Controls;

using CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem;

/// <summary>
/// Interaction logic for EditViewDialogTypeStepView.xaml
/// </summary>
public partial class EditViewDialogTypeStepView
{
    public EditViewDialogTypeStepView()
    {
        this.InitializeComponent();
    }
}
