using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Primitives
{
    /// <summary>
    /// Interaction logic for TrashcanIcon.xaml
    /// </summary>
    public partial class TrashcanIcon : UserControl
	{
		/// <summary>
		/// The content is defined in the matching XAML file.
		/// </summary>
		public TrashcanIcon()
		{
			InitializeComponent();
		}
	}
}
