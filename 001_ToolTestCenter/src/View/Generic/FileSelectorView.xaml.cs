/*
 * Code-behind for the single file selector view; the constructor only loads its XAML.
 */
using System.Windows.Controls;
using Microsoft.Win32;

namespace Tool.TestCenter.View.Generic
{
    /// <summary>
    /// Interaction logic for FileSelectorView.xaml
    /// </summary>
    public partial class FileSelectorView : UserControl
    {
        public FileSelectorView()
        {
            InitializeComponent();
        }
    }
}
