using System.Windows;
using System.Windows.Controls;
using Tool.TestCenter.TestLogic.Generic;

namespace Tool.TestCenter.View.Generic
{
    /// <summary>
    /// Interaction logic for ProgressMessageView.xaml
    /// </summary>
    public partial class ProgressMessageView : UserControl
    {
        /// <summary>
        /// Only the generated initialisation runs here; all behaviour is defined in the XAML.
        /// </summary>
        public ProgressMessageView()
        {
            InitializeComponent();
        }
    }
}
