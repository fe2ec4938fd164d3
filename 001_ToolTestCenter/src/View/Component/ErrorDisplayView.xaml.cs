/*
 * Code-behind for an error display view; the constructor only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace Tool.TestCenter.View.Component
{
    /// <summary>
    /// Interaktionslogik für ErrorDisplayView.xaml
    /// </summary>
    public partial class ErrorDisplayView : UserControl
    {
        public ErrorDisplayView()
        {
            InitializeComponent();
        }
    }
}
