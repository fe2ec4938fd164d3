/*
 * Code-behind for an info field control; the constructor only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace Tool.TestCenter.View.Component
{
    /// <summary>
    /// Interaction logic for InfoFieldUserControl.xaml
    /// </summary>
    public partial class InfoFieldUserControl : UserControl
    {
        public InfoFieldUserControl()
        {
            InitializeComponent();
        }
    }
}
