/*
 * Code-behind for the configuration data preparation view; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace Tool.TestCenter.View.StartUp
{
    /// <summary>
    /// Interaction logic for PrepareConfigDataView.xaml
    /// </summary>
    public partial class PrepareConfigDataView : UserControl
    {
        public PrepareConfigDataView()
        {
            InitializeComponent();
        }
    }
}
