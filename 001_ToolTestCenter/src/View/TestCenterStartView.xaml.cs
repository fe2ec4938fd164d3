using System.Windows.Controls;

namespace Tool.TestCenter.View
{
    /// <summary>
    /// Interaction logic for TestCenterStartView.xaml
    /// </summary>
    public partial class TestCenterStartView : UserControl
    {
        /// <summary>
        /// UserControl whose content is defined in its XAML.
        /// </summary>
        public TestCenterStartView()
        {
            InitializeComponent();
        }
    }
}
