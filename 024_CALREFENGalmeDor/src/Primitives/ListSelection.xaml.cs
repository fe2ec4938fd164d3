/*
 * A user control exposing a bindable IsChecked flag, false by default, for its checkActive element
 * to bind to.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Primitives;

/// <summary>
/// Interaction logic for ListSelection.xaml
/// </summary>
public partial class ListSelection : UserControl
{
    public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
        "IsChecked", typeof (bool), typeof (ListSelection), new FrameworkPropertyMetadata(false));

    public bool IsChecked
    {
        get => (bool) GetValue(IsCheckedProperty);
        set => SetValue(IsCheckedProperty, value);
    }

    public ListSelection()
    {
        InitializeComponent();
        // Pointing checkActive's DataContext at the control lets its bindings read IsChecked while
        // the control keeps its own inherited DataContext.
        checkActive.DataContext = this;
    }
}
