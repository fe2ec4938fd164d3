using System.Windows.Controls;

namespace Tool.TestCenter.View.Generic
{
    /// <summary>
    /// Interaction logic for TestSpecTestDataView.xaml
    /// </summary>
    public partial class TestSpecTestDataView : UserControl
    {
        /// <summary>
        /// Only the generated initialisation runs here; all behaviour is defined in the XAML.
        /// </summary>
        public TestSpecTestDataView()
        {
            InitializeComponent();
        }
    }
}
