/*
 * Code-behind for a list-box popup control; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Controls
{
    /// <summary>
    ///     Interaction logic for SimpleListBoxPopupView.xaml
    /// </summary>
    public partial class SimpleListBoxPopupView : UserControl
    {
        public SimpleListBoxPopupView()
        {
            InitializeComponent();
        }
    }
}
