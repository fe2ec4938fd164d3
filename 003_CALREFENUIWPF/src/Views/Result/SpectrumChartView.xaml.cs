/*
 * Code-behind of the spectrum chart view; the constructor only loads the content defined in the
 * XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using CALREFEN.UI.WPF.Converters;

namespace CALREFEN.UI.WPF.Views.Result {
    /// <summary>
    /// Interaction logic for SpectrumChartView.xaml
    /// </summary>
    public partial class SpectrumChartView : UserControl {
        public SpectrumChartView() {
            InitializeComponent();
        }
    }
}
