/*
 * Code-behind for a user control that only loads its XAML.
 */
using System.Windows.Controls;
using CALREFEN.UI.WPF.Localization;

namespace CALREFEN.UI.WPF.Views.Pages.ProductSetup {
	public partial class TagListView : UserControl {
		public TagListView() {
			InitializeComponent();
		}
	}
}
