/*
 * Code-behind for the equipment list view, derived from FocusElementUserControl, whose constructor
 * only loads the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using Tool.TestCenter.Core;
using Tool.TestCenter.View.Controls;

namespace Tool.TestCenter.View.Production
{
    /// <summary>
    /// Interaction logic for EquipmentListView.xaml
    /// </summary>
    public partial class EquipmentListView : FocusElementUserControl
    {
        public EquipmentListView()
        {
            InitializeComponent();
        }
    }
}
