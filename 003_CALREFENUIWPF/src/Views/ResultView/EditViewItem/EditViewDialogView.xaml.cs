/*
 * Code-behind for the dialog view itself; the constructor only calls InitializeComponent to build
 * its markup-defined content, with no further logic.
 */
namespace CALREFEN.UI.WPF.Views.ResultView.EditViewItem;

using System.Windows.Controls;
using System.Windows;

using CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem;

/// <summary>
/// Interaction logic for EditViewDialogView.xaml
/// </summary>
public partial class EditViewDialogView
{
    public EditViewDialogView()
    {
        this.InitializeComponent();
    }
}
