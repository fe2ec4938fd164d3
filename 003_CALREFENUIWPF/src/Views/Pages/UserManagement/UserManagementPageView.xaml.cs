using System.Windows.Controls;
using CALREFEN.UI.WPF.Localization;

namespace CALREFEN.UI.WPF.Views.Pages.UserManagement {
	public partial class UserManagementPageView : UserControl {
		/// <summary>
		/// Layout and bindings come from the XAML; no code-behind behaviour here.
		/// </summary>
		public UserManagementPageView() {
			InitializeComponent();
		}
	}
}
