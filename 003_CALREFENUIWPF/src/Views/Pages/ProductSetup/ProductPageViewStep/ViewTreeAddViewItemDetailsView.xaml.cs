/*
 * Code-behind for a user control whose constructor only initializes its XAML-defined content.
 */
using System.Windows.Controls;
using CALREFEN.UI.WPF.Localization;

namespace CALREFEN.UI.WPF.Views.Pages.ProductSetup.ProductPageViewStep {
	public partial class ViewTreeAddViewItemDetailsView : UserControl {
		public ViewTreeAddViewItemDetailsView() {
			InitializeComponent();
		}
	}
}
