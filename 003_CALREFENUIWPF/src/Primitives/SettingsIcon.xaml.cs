using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Primitives
{
    /// <summary>
    /// Interaction logic for SettingsIcon.xaml
    /// </summary>
    public partial class SettingsIcon : UserControl
    {
        /// <summary>
        /// The content is defined entirely in the matching XAML file.
        /// </summary>
        public SettingsIcon()
        {
            InitializeComponent();
        }
    }
}
