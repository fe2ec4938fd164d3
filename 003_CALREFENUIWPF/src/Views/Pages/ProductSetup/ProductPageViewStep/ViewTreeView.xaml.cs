/*
 * Code-behind for a user control that only loads its XAML content.
 */
using System.Windows.Controls;
using CALREFEN.UI.WPF.Localization;

namespace CALREFEN.UI.WPF.Views.Pages.ProductSetup.ProductPageViewStep {
	public partial class ViewTreeView : UserControl {
		public ViewTreeView() {
			InitializeComponent();
		}
	}
}
