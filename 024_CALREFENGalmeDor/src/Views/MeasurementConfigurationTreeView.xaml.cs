/*
 * Code-behind for a user control that only loads its XAML-defined configuration tree layout.
 */
using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    /// <summary>
    /// Interaction logic for MeasurementConfigurationTreeView.xaml
    /// </summary>
    public partial class MeasurementConfigurationTreeView : UserControl
    {
        public MeasurementConfigurationTreeView()
        {
            InitializeComponent();

        }
    }
}
