using System.Windows;

namespace CALREFEN.UI.WPF.Controls
{
    /// <summary>
    /// Defines a <see cref="ModelCheckResultDetailsButton">button for the detailed results of model checks</see>
    /// with an info glyph.
    /// </summary>
    public partial class ModelCheckResultInfoButton : ModelCheckResultDetailsButton
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ModelCheckResultInfoButton"/>.
        /// </summary>
        public ModelCheckResultInfoButton()
        {
            // Loads the XAML that sets the info glyph on top of the base button.
            InitializeComponent();
        }
    }
}
