/*
 * Code-behind for a user control that only loads its XAML layout for the measurement result list.
 */
using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    /// <summary>
    /// Interaction logic for MeasurementResultListView.xaml
    /// </summary>
    public partial class MeasurementResultListView : UserControl
    {
        public MeasurementResultListView()
        {
            InitializeComponent();
        }

       
    }
}
