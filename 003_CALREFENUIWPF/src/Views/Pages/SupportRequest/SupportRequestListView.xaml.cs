/*
 * Code-behind for a user control that only loads its XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.SupportRequest {
	public partial class SupportRequestListView : UserControl {
		public SupportRequestListView() {
			InitializeComponent();
		}
	}
}
