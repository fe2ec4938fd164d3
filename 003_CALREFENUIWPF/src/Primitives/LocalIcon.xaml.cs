using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Primitives
{
    /// <summary>
    /// Interaction logic for LocalIcon.xaml
    /// </summary>
    public partial class LocalIcon : UserControl
	{
		/// <summary>
		/// The content is defined in the matching XAML file.
		/// </summary>
		public LocalIcon()
		{
			InitializeComponent();
		}
	}
}
