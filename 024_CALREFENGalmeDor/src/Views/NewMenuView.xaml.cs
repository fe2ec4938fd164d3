/*
 * Code-behind for a menu control that only loads its XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    public partial class NewMenuView : UserControl
    {
        public NewMenuView()
        {
            InitializeComponent();
        }
    }
}
