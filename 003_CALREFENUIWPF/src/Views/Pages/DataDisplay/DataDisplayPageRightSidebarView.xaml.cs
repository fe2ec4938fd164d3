/*
 * Code-behind for a sidebar view that only loads its XAML-defined content.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.Pages.DataDisplay
{
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class DataDisplayPageRightSidebarView
    {
        public DataDisplayPageRightSidebarView()
        {
            InitializeComponent();
        }
    }
}
