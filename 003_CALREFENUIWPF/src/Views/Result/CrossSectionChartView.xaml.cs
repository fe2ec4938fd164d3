using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Result {
    /// <summary>
    /// Interaction logic for CrossSectionChartView.xaml
    /// </summary>
    public partial class CrossSectionChartView : UserControl {
        /// <summary>
        /// Only loads the XAML; no logic in code-behind.
        /// </summary>
        public CrossSectionChartView() {
            InitializeComponent();
        }
    }
}
