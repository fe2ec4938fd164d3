/*
 * Code-behind for the progress message view; its constructor only loads the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tool.TestCenter.View.Generic
{
    /// <summary>
    /// Interaction logic for ProgressMessageView.xaml
    /// </summary>
    public partial class ProgressMessageView : UserControl
    {
        public ProgressMessageView()
        {
            InitializeComponent();
        }
    }
}
