/*
 * Code-behind for the view that finds and appends test cases; it only loads XAML.
 */
using System.Windows.Controls;

namespace Tool.TestCenter.View.Navigation
{
    /// <summary>
    /// Interaction logic for FindAndAppendTestCasesView.xaml
    /// </summary>
    public partial class FindAndAppendTestCasesView : UserControl
    {
        public FindAndAppendTestCasesView()
        {
            InitializeComponent();
        }
    }
}
