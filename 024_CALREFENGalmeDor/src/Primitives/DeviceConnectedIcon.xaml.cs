using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.GalmeDor.Primitives
{
	/// <summary>
	/// Interaction logic for DeviceConnectedIcon.xaml
	/// </summary>
	public partial class DeviceConnectedIcon : UserControl
	{
		/// <summary>
		/// Visual content comes from the XAML.
		/// </summary>
		public DeviceConnectedIcon()
		{
			InitializeComponent();
		}
	}
}
