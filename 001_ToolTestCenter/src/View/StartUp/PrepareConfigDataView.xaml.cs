using System.Windows.Controls;
using CALREFEN.UI.Commands;
using Tool.TestCenter.Common;
using Tool.TestCenter.TestLogic.StartUp;
using Tool.TestCenter.View.Base;

namespace Tool.TestCenter.View.StartUp
{
    /// <summary>
    /// Interaction logic for PrepareConfigDataView.xaml
    /// </summary>
    public partial class PrepareConfigDataView : UserControl
    {
        /// <summary>
        /// Only the generated initialisation runs here; all behaviour is defined in the XAML.
        /// </summary>
        public PrepareConfigDataView()
        {
            InitializeComponent();
        }
    }
}
