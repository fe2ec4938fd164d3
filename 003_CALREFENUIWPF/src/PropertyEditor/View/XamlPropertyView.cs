/*
 * Code-behind for a WPF user control whose constructor only loads the associated markup through
 * InitializeComponent. It adds no behaviour of its own.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.PropertyEditor.View
{
    /// <summary>
    /// Interaction logic for XamlPropertyView.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class XamlPropertyView : UserControl
    {
        public XamlPropertyView()
        {
            InitializeComponent();
        }
    }
}
