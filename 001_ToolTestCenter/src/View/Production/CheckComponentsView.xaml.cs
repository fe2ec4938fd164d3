/*
 * Code-behind for the component check view, derived from FocusElementUserControl instead of
 * UserControl, with a constructor that only loads its XAML.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using Tool.TestCenter.Core;
using Tool.TestCenter.View.Controls;

namespace Tool.TestCenter.View.Production
{
    /// <summary>
    /// Interaction logic for CheckComponentsView.xaml
    /// </summary>
    public partial class CheckComponentsView : FocusElementUserControl
    {
        public CheckComponentsView()
        {
            InitializeComponent();
        }
    }
}
