/*
 * Code-behind of the generic chart view. Its constructor just calls InitializeComponent, so
 * layout, bindings and behaviour all come from the matching XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Microsoft.Win32;
using CALREFEN.UI.WPF.Converters;
using CALREFEN.UI.WPF.ViewModels.Result;
using Telerik.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Result {
    /// <summary>
    /// Interaction logic for GenericChartView.xaml
    /// </summary>
    public partial class GenericChartView : UserControl {
        public GenericChartView() {
            InitializeComponent();
        }
    }
}
