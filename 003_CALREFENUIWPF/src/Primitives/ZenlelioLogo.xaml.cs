using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Primitives
{
    /// <summary>
    /// Interaction logic for ZenlelioLogo.xaml
    /// </summary>
    public partial class ZenlelioLogo : UserControl
	{
		/// <summary>
		/// The content is defined in the matching XAML file.
		/// </summary>
		public ZenlelioLogo()
		{
			InitializeComponent();
		}
	}
}
