/*
 * Code-behind for a WPF user control with no logic of its own. Its constructor only loads the
 * control's markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

using CALREFEN.UI.WPF.ViewModels;
using CALREFEN.UI.WPF.PropertyEditor.ViewModel;

namespace CALREFEN.UI.WPF.PropertyEditor.View
{
    /// <summary>
    /// Interaction logic for TrendFilterModePointTagDetailsView.xaml
    /// </summary>
    public partial class TrendFilterModePointTagDetailsView : UserControl
    {
        public TrendFilterModePointTagDetailsView()
        {
            InitializeComponent();
        }
    }
}
