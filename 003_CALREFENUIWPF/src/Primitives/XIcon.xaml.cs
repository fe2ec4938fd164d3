using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Primitives
{
    /// <summary>
    /// Interaction logic for XIcon.xaml
    /// </summary>
    public partial class XIcon : UserControl
	{
		/// <summary>
		/// The content is defined in the matching XAML file.
		/// </summary>
		public XIcon()
		{
			InitializeComponent();
		}
	}
}
