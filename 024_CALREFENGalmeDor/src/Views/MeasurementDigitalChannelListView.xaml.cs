/*
 * Code-behind for a user control that only loads its XAML layout for the digital channel list.
 */
using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Views
{
    /// <summary>
    /// Interaction logic for MeasurementDigitalChannelListView.xaml
    /// </summary>
    public partial class MeasurementDigitalChannelListView : UserControl
    {
        public MeasurementDigitalChannelListView()
        {
            InitializeComponent();
        }
    }
}
