using System.Windows.Controls;

namespace Tool.TestCenter.View
{
    /// <summary>
    /// Interaction logic for GenericTestCenterView.xaml
    /// </summary>
    public partial class GenericTestCenterView : UserControl
    {
        /// <summary>
        /// UserControl whose content is defined in its XAML.
        /// </summary>
        public GenericTestCenterView()
        {
            InitializeComponent();
        }
    }
}
