using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Primitives
{
    /// <summary>
    /// Interaction logic for TargetIcon.xaml
    /// </summary>
    public partial class TargetIcon : UserControl
	{
		/// <summary>
		/// The content is defined in the matching XAML file.
		/// </summary>
		public TargetIcon()
		{
			InitializeComponent();
		}
	}
}
