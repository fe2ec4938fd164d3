using System.Windows.Controls;
using CALREFEN.UI.Commands;
using Tool.TestCenter.Common;
using Tool.TestCenter.TestLogic.Navigation;
using Tool.TestCenter.View.Base;

namespace Tool.TestCenter.View.Navigation
{
    /// <summary>
    /// Interaction logic for FindAndAppendTestCasesView.xaml
    /// </summary>
    public partial class FindAndAppendTestCasesView : UserControl
    {
        /// <summary>
        /// Only the generated initialisation runs here; all behaviour is defined in the XAML.
        /// </summary>
        public FindAndAppendTestCasesView()
        {
            InitializeComponent();
        }
    }
}
