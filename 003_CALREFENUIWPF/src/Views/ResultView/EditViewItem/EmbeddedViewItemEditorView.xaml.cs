/*
 * Code-behind for the embedded view item editor view; the constructor only calls
 * InitializeComponent to load its markup content, nothing else.
 */
namespace CALREFEN.UI.WPF.Views.ResultView.EditViewItem;

using System.Windows.Controls;
using System.Windows;

using CALREFEN.UI.WPF.Views;

using CALREFEN.UI.WPF.ViewModels.ResultView.EditViewItem;

/// <summary>
/// Interaction logic for EmbeddedViewItemEditorView.xaml
/// </summary>
public partial class EmbeddedViewItemEditorView
{
    public EmbeddedViewItemEditorView()
    {
        this.InitializeComponent();
    }
}
