/*
 * Code-behind for the embedded editor's result group step view; the constructor only calls
 * InitializeComponent to load its markup, nothing else.
 */
namespace CALREFEN.UI.WPF.Views.ResultView.EditViewItem;

using System.Windows.Controls;
using System.Windows;

using CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem;

/// <summary>
/// Interaction logic for EmbeddedViewItemEditorResultGroupStepView.xaml
/// </summary>
public partial class EmbeddedViewItemEditorResultGroupStepView
{
    public EmbeddedViewItemEditorResultGroupStepView()
    {
        this.InitializeComponent();
    }
}
