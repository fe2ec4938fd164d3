/*
 * Code-behind for a user control whose constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.ProductSetup.ProductPageViewStep {
	public partial class ViewTemplateSelectorView : UserControl {
		public ViewTemplateSelectorView() {
			InitializeComponent();
		}
	}
}
