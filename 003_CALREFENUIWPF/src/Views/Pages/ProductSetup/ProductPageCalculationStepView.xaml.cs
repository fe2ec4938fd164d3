/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;
using CALREFEN.UI.WPF.Localization;

namespace CALREFEN.UI.WPF.Views.Pages.ProductSetup {
	public partial class ProductPageCalculationStepView : UserControl {
		public ProductPageCalculationStepView() {
			InitializeComponent();
		}
	}
}
