/*
 * Code-behind for the production order ID scan view that derives from FocusElementUserControl and
 * adds no logic beyond loading its XAML.
 */
using System.Collections.Immutable;
using System.Windows;
using System.Windows.Controls;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.Core.ProductionOrder;
using Tool.TestCenter.View.Controls;

namespace Tool.TestCenter.View.DeliveryTest.Manual
{
    /// <summary>
    /// Interaction logic for ScanProductionOrderIdView.xaml
    /// </summary>
    public partial class ScanProductionOrderIdView : FocusElementUserControl
    {
        public ScanProductionOrderIdView()
        {
            // InitializeComponent builds the elements declared in the XAML.
            InitializeComponent();
        }
    }
}
