using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Primitives
{
    /// <summary>
    /// Interaction logic for XIcon2.xaml
    /// </summary>
    public partial class XIcon2 : UserControl
	{
		/// <summary>
		/// The content is defined in the matching XAML file.
		/// </summary>
		public XIcon2()
		{
			InitializeComponent();
		}
	}
}
