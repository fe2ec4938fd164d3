/*
 * Code-behind for a simple value choice property editor; the constructor only loads the control's
 * XAML layout.
 */
using CALREFEN.UI.WPF.Views;
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Interaction logic for SimpleValueChoicePropertyView.xaml
/// </summary>
public partial class SimpleValueChoicePropertyView : UserControl
{
    public SimpleValueChoicePropertyView()
    {
        InitializeComponent();
    }
}
