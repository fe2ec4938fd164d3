/*
 * Code-behind for the embedded editor's options step view; the constructor only calls
 * InitializeComponent to load markup content, with no other logic.
 */
namespace CALREFEN.UI.WPF.Views.ResultView.EditViewItem;

using System.Windows.Controls;
using System.Windows;

using CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem;

/// <summary>
/// Interaction logic for EmbeddedViewItemEditorOptionsStepView.xaml
/// </summary>
public partial class EmbeddedViewItemEditorOptionsStepView
{
    public EmbeddedViewItemEditorOptionsStepView()
    {
        this.InitializeComponent();
    }
}
