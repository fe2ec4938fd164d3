/*
 * Code-behind for a WPF user control; the constructor only calls InitializeComponent to build the
 * XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Resources.Icons
{
    /// <summary>
    /// Interaction logic for GlyphIconsPreview.xaml
    /// </summary>
    public partial class GlyphIconsPreview : UserControl
    {
        public GlyphIconsPreview()
        {
            InitializeComponent();
        }
    }
}
