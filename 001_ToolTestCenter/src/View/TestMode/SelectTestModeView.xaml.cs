using System.Windows.Controls;

namespace Tool.TestCenter.View.TestMode
{
    /// <summary>
    ///     Interaction logic for SelectTestModeView.xaml
    /// </summary>
    public partial class SelectTestModeView : UserControl
    {
        /// <summary>
        /// UserControl whose content is defined in its XAML.
        /// </summary>
        public SelectTestModeView()
        {
            InitializeComponent();
        }
    }
}
