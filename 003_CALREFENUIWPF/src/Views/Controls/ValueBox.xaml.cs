using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Controls
{
    /// <summary>
    ///     Interaction logic for ValueBox.xaml
    /// </summary>
    public partial class ValueBox : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML markup and assigns its named elements.
        /// </summary>
        public ValueBox()
        {
            InitializeComponent();
        }
    }
}
