using System.Windows.Controls;
using CALREFEN.UI.WPF.Localization;

namespace CALREFEN.UI.WPF.Views.Pages.UserManagement {
	public partial class SetPasswordDialogContentView : UserControl {
		/// <summary>
		/// Layout and bindings live in the XAML; this view has no logic.
		/// </summary>
		public SetPasswordDialogContentView() {
			InitializeComponent();
		}
	}
}
