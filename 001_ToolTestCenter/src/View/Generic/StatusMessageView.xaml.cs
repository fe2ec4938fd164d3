/*
 * Code-behind for the status message view; its constructor only loads the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tool.TestCenter.View.Generic
{
    /// <summary>
    /// Interaction logic for StatusMessageView.xaml
    /// </summary>
    public partial class StatusMessageView : UserControl
    {
        public StatusMessageView()
        {
            InitializeComponent();
        }
    }
}
