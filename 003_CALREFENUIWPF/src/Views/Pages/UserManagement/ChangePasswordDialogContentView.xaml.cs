/*
 * Code-behind that only builds the control's XAML-declared content through InitializeComponent in
 * its constructor.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.UserManagement
{
	/// <summary>
	/// Interaction logic for ChangePasswordDialogContentView.xaml
	/// </summary>
	public partial class ChangePasswordDialogContentView : UserControl
	{
		public ChangePasswordDialogContentView()
		{
			this.InitializeComponent();
		}
	}
}
