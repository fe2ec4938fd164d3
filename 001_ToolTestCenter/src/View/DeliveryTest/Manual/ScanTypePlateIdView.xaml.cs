/*
 * Code-behind for the type plate ID scan view, built on FocusElementUserControl, whose constructor
 * only loads the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.MaterialNumber;
using Tool.TestCenter.View.Controls;

namespace Tool.TestCenter.View.DeliveryTest.Manual
{
    /// <summary>
    /// Interaction logic for ScanTypePlateIdView.xaml
    /// </summary>
    public partial class ScanTypePlateIdView : FocusElementUserControl
    {
        public ScanTypePlateIdView()
        {
            InitializeComponent();
        }
    }
}
