using System.Windows;
using System.Windows.Controls;
using CALREFEN.UI.Commands;
using Tool.TestCenter.Common;
using Tool.TestCenter.Common.Services;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.Misc;
using Tool.TestCenter.Core.StartUp;
using Tool.TestCenter.Core.TestPlan;
using Tool.TestCenter.TestLogic.FieldService;
using Tool.TestCenter.TestRunner;
using Tool.TestCenter.View.Base;
using Tool.TestCenter.View.Controls;

namespace Tool.TestCenter.View.FieldService
{
    /// <summary>
    /// Interaction logic for SelectTestBlockView.xaml
    /// </summary>
    public partial class SelectTestBlockView : FocusElementUserControl
    {
        /// <summary>
        /// Besides the generated initialisation, this view relies on focus handling from
        /// FocusElementUserControl.
        /// </summary>
        public SelectTestBlockView()
        {
            InitializeComponent();
        }
    }
}
