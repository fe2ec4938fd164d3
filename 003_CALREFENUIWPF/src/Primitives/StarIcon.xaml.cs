using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Primitives
{
    /// <summary>
    /// Interaction logic for StarIcon.xaml
    /// </summary>
    public partial class StarIcon : UserControl
	{
		/// <summary>
		/// The content is defined in the matching XAML file.
		/// </summary>
		public StarIcon()
		{
			InitializeComponent();
		}
	}
}
