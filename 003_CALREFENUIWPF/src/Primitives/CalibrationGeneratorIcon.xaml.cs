/*
 * Code-behind for a user control whose whole look comes from its XAML; the constructor only loads
 * that markup.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Primitives
{
    /// <summary>
    /// Interaction logic for CalibrationGeneratorIcon.xaml
    /// </summary>
    public partial class CalibrationGeneratorIcon : UserControl
    {
        public CalibrationGeneratorIcon()
        {
            InitializeComponent();
        }
    }
}
