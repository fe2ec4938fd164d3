using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Primitives
{
	/// <summary>
	/// Interaction logic for CheckMarkIcon.xaml
	/// </summary>
	public partial class CheckMarkIcon : UserControl
	{
		/// <summary>
		/// Visual content is defined in the XAML.
		/// </summary>
		public CheckMarkIcon()
		{
			InitializeComponent();
		}
	}
}
