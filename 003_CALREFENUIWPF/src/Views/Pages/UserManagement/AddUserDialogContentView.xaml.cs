using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.UserManagement
{
	/// <summary>
	/// Interaction logic for AddUserDialogContentView.xaml
	/// </summary>
	public partial class AddUserDialogContentView : UserControl
	{
		public AddUserDialogContentView()
		{
			this.InitializeComponent();
		}
	}
}
