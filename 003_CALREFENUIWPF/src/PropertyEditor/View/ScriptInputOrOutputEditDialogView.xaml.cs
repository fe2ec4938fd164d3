/*
 * Code-behind for a dialog derived from MessageDialogView that does nothing beyond loading its
 * XAML-defined content.
 */
using CALREFEN.UI.WPF.Views;
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Interaction logic for ScriptInputOrOutputEditDialogView.xaml
/// </summary>
public partial class ScriptInputOrOutputEditDialogView : MessageDialogView
{
    public ScriptInputOrOutputEditDialogView()
    {
        InitializeComponent();
    }
}
