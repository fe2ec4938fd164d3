/*
 * Code-behind for a time-span input control; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Controls
{
    /// <summary>
    ///     Interaction logic for TimeSpanInputView.xaml
    /// </summary>
    public partial class TimeSpanInputView : UserControl
    {
        public TimeSpanInputView()
        {
            InitializeComponent();
        }
    }
}
