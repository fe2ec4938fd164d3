/*
 * Editor view code-behind that takes keyboard focus whenever a mouse button is pressed inside it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CALREFEN.UI.WPF.Views.ResultView;

public partial class ResultViewEditorView : UserControl
{
    public ResultViewEditorView()
    {
        InitializeComponent();
    }

    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseDown(e);
        // The preview event runs before child elements handle the press.
        Focus();
    }
}
