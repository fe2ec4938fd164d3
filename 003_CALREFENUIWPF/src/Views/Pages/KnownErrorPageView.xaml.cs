using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages
{


	/// <summary>
	/// Interaction logic for KnownErrorPageView.xaml
	/// </summary>
	public partial class KnownErrorPageView : UserControl
	{
		public KnownErrorPageView()
		{
			this.InitializeComponent();
		}
	}
}
