/*
 * Code-behind for a split-button control; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Controls
{
    /// <summary>
    ///     Interaction logic for SplitButtonView.xaml
    /// </summary>
    public partial class SplitButtonView : UserControl
    {
        public SplitButtonView()
        {
            InitializeComponent();
        }
    }
}
