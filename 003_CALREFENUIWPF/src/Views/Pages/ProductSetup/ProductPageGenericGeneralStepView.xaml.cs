/*
 * Code-behind for a user control that only initializes its XAML-defined content.
 */
using System.Windows.Controls;
using CALREFEN.UI.WPF.Localization;

namespace CALREFEN.UI.WPF.Views.Pages.ProductSetup {
	public partial class ProductPageGenericGeneralStepView : UserControl {
		public ProductPageGenericGeneralStepView() {
			InitializeComponent();
		}
	}
}
