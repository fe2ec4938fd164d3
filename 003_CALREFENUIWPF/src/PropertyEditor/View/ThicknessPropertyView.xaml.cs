/*
 * Code-behind for a thickness property editor control; all it does is load its XAML content.
 */
using CALREFEN.UI.WPF.Views;
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View;

/// <summary>
/// Interaction logic for ThicknessPropertyView.xaml
/// </summary>
public partial class ThicknessPropertyView : UserControl
{
    public ThicknessPropertyView()
    {
        InitializeComponent();
    }
}
