/*
 * Code-behind for the embedded editor's type step view; the constructor only calls
 * InitializeComponent to load its markup content, nothing else.
 */
namespace CALREFEN.UI.WPF.Views.ResultView.EditViewItem;

using System.Windows.Controls;
using System.Windows;

using CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem;

/// <summary>
/// Interaction logic for EmbeddedViewItemEditorTypeStepView.xaml
/// </summary>
public partial class EmbeddedViewItemEditorTypeStepView
{
    public EmbeddedViewItemEditorTypeStepView()
    {
        this.InitializeComponent();
    }
}
