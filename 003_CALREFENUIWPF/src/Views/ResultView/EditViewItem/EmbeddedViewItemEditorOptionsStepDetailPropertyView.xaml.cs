/*
 * Code-behind for the detail property view of the embedded editor's options step; the constructor
 * only calls InitializeComponent, with no other logic.
 */
namespace CALREFEN.UI.WPF.Views.ResultView.EditViewItem;

using System.Windows.Controls;
using System.Windows;

using CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem;

/// <summary>
/// Interaction logic for EmbeddedViewItemEditorOptionsStepDetailPropertyView.xaml
/// </summary>
public partial class EmbeddedViewItemEditorOptionsStepDetailPropertyView
{
    public EmbeddedViewItemEditorOptionsStepDetailPropertyView()
    {
        this.InitializeComponent();
    }
}
