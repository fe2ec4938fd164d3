/*
 * Code-behind for the test block selection view, derived from FocusElementUserControl, with a
 * constructor that only loads the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using Tool.TestCenter.Core;
using Tool.TestCenter.View.Controls;

namespace Tool.TestCenter.View.FieldService
{
    /// <summary>
    /// Interaction logic for SelectTestBlockView.xaml
    /// </summary>
    public partial class SelectTestBlockView : FocusElementUserControl
    {
        public SelectTestBlockView()
        {
            InitializeComponent();
        }
    }
}
