using System.Windows;
using System.Windows.Controls;
using CALREFEN.UI.Commands;
using Tool.TestCenter.Common;
using Tool.TestCenter.Core;
using Tool.TestCenter.TestLogic.Production;
using Tool.TestCenter.View.Base;
using Tool.TestCenter.View.Controls;

namespace Tool.TestCenter.View.Production
{
    /// <summary>
    /// Interaction logic for EquipmentListView.xaml
    /// </summary>
    public partial class EquipmentListView : FocusElementUserControl
    {
        /// <summary>
        /// Besides the generated initialisation, this view relies on focus handling from
        /// FocusElementUserControl.
        /// </summary>
        public EquipmentListView()
        {
            InitializeComponent();
        }
    }
}
