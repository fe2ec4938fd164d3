/*
 * Code-behind of the CIE chart view; the constructor only loads the XAML-defined content through
 * InitializeComponent.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Charting;

namespace CALREFEN.UI.WPF.Views.Result {
    /// <summary>
    /// Interaction logic for CieChartView.xaml
    /// </summary>
    public partial class CieChartView : UserControl {
        public CieChartView() {
            InitializeComponent();
        }
    }
}
