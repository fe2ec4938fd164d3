/*
 * Code-behind of the plate subsumption chart view, whose constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Result {
    /// <summary>
    /// Interaction logic for PlateSubsumptionChartView.xaml
    /// </summary>
    public partial class PlateSubsumptionChartView : UserControl {
        public PlateSubsumptionChartView() {
            InitializeComponent();
        }
    }
}
