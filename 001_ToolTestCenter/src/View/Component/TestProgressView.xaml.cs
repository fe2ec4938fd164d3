/*
 * Test progress view code-behind; the base type comes from the XAML root element, and the
 * constructor only loads that layout.
 */
using System.Windows;
using System.Windows.Controls;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.View.Component
{
    /// <summary>
    /// Interaction logic for TestProgressView.xaml
    /// </summary>
    public partial class TestProgressView
    {
        public TestProgressView()
        {
            InitializeComponent();
        }
    }
}
