/*
 * Code-behind for the product selector view; it only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.ResultView;

public partial class ProductSelectorView
{
    public ProductSelectorView()
    {
        InitializeComponent();
    }
}
