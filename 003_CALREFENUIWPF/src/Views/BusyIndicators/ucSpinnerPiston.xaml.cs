/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content, adding no
 * logic.
 */
using System.Windows;
using System.Windows.Controls;
using CALREFEN.UI.Base;
using CALREFEN.UI.WPF.Extensions;

namespace CALREFEN.UI.WPF.Views.BusyIndicators;

/// <summary>
/// Interaktionslogik für ucSpinnerPiston.xaml
/// </summary>

public partial class ucSpinnerPiston : UserControl
{
    public ucSpinnerPiston()
    {
        InitializeComponent();
    }
}
