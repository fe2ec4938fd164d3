/*
 * Code-behind for a progress view based on FocusElementUserControl, so once loaded it moves
 * keyboard focus to the control named by FocusElementName.
 */
using System.Windows.Controls;
using CALREFEN.Driver.Constants;
using Tool.TestCenter.View.Controls;

namespace Tool.TestCenter.View.CheckProtocolProgress
{
    /// <summary>
    /// Interaction logic for CheckProtocolProgressView.xaml
    /// </summary>
    public partial class CheckProtocolProgressView : FocusElementUserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CheckProtocolProgressView()
        {
            InitializeComponent();
        }
    }
}
