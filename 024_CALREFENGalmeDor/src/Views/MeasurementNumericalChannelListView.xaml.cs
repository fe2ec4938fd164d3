/*
 * Code-behind for a user control that only loads its XAML layout for the numerical channel list.
 */
using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    /// <summary>
    /// Interaction logic for MeasurementNumericalChannelListView.xaml
    /// </summary>
    public partial class MeasurementNumericalChannelListView : UserControl
    {
        public MeasurementNumericalChannelListView()
        {
            InitializeComponent();
        }
    }
}
