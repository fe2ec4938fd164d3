using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Primitives
{
    /// <summary>
    /// Interaction logic for StencilIcon.xaml
    /// </summary>
    public partial class StencilIcon : UserControl
	{
		/// <summary>
		/// The content is defined in the matching XAML file.
		/// </summary>
		public StencilIcon()
		{
			InitializeComponent();
		}
	}
}
