/*
 * Code-behind for a user control whose constructor only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Controls;

public partial class StepsView : UserControl
{
    /// <inheritdoc />
    public StepsView()
    {
        InitializeComponent();
    }
}
