/*
 * Code-behind for this step view of the edit dialog; its constructor only calls
 * InitializeComponent to load the markup-defined content, with no other logic.
 */
namespace CALREFEN.UI.WPF.Views.ResultView.EditViewItem;

using System.Windows.Controls;
using System.Windows;

using CALREFEN.Extensions;

using CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem;

/// <summary>
/// Interaction logic for EditViewDialogOptionsStepView.xaml
/// </summary>
public partial class EditViewDialogOptionsStepView
{
    public EditViewDialogOptionsStepView()
    {
        this.InitializeComponent();
    }
}
