/*
 * Code-behind with no logic of its own: the constructor calls InitializeComponent, which builds
 * the control from its XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.DataDisplay
{
    /// <summary>
    ///     Interaction logic for DataHistorySelectorView.xaml
    /// </summary>
    public partial class DataHistorySelectorView : UserControl
    {
        public DataHistorySelectorView()
        {
            InitializeComponent();
        }
    }
}
