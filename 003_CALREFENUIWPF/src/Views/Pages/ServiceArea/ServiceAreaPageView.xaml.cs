/*
 * Code-behind for a user control that only loads its XAML content.
 */
using System.Windows.Controls;
using CALREFEN.UI.WPF.Localization;

namespace CALREFEN.UI.WPF.Views.Pages.ServiceArea {
	public partial class ServiceAreaPageView : UserControl {
		public ServiceAreaPageView() {
			InitializeComponent();
		}
	}
}
