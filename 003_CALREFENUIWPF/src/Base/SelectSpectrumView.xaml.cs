/*
 * Code-behind for the spectrum selection user control; its constructor only loads the XAML-defined
 * component tree.
 */
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.ViewModels.Result;
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Base;

/// <summary>
/// Interaction logic for SelectSpectrumView.xaml
/// </summary>
public partial class SelectSpectrumView : UserControl
{
    public SelectSpectrumView()
    {
        InitializeComponent();
    }
}
