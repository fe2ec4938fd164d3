using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Controls
{
    /// <summary>
    /// Default content of the popup view of a <see cref="ModelCheckResultDetailsButton"/>.
    /// </summary>
    public partial class ModelCheckResultDetailsButtonPopupContentView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ModelCheckResultDetailsButtonPopupContentView"/>.
        /// </summary>
        public ModelCheckResultDetailsButtonPopupContentView()
        {
            // Loads the XAML markup that makes up the popup's default content.
            InitializeComponent();
        }
    }
}
