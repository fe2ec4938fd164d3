/*
 * Code-behind for a user control that only initializes its XAML-defined content.
 */
using System.Windows.Controls;
using CALREFEN.UI.WPF.Localization;

namespace CALREFEN.UI.WPF.Views.Pages.ServiceSelection {
	public partial class ServiceSelectionPageView : UserControl {
		public ServiceSelectionPageView() {
			InitializeComponent();
		}
	}
}
