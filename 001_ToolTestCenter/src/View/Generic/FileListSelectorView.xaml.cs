/*
 * Code-behind for the file list selector view, whose constructor only loads its XAML.
 */
using System.Windows.Controls;
using Microsoft.Win32;

namespace Tool.TestCenter.View.Generic
{
    /// <summary>
    /// Interaction logic for FileListSelectorView.xaml
    /// </summary>
    public partial class FileListSelectorView : UserControl
    {
        public FileListSelectorView()
        {
            InitializeComponent();
        }
    }
}
