using System.Windows.Controls;

namespace Tool.TestCenter.View
{
    /// <summary>
    /// Interaction logic for GlyphIconPresenterView.xaml
    /// </summary>
    public partial class GlyphIconPresenterView : UserControl
    {
        /// <summary>
        /// UserControl whose content is defined in its XAML.
        /// </summary>
        public GlyphIconPresenterView()
        {
            InitializeComponent();
        }
    }
}
