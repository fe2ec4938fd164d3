/*
 * Code-behind for a user control that only loads its XAML layout for the system status channel
 * list.
 */
using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    /// <summary>
    /// Interaction logic for MeasurementSystemStatusChannelListView.xaml
    /// </summary>
    public partial class MeasurementSystemStatusChannelListView : UserControl
    {
        public MeasurementSystemStatusChannelListView()
        {
            InitializeComponent();
        }
    }
}
