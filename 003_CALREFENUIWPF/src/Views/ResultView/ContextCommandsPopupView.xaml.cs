/*
 * Code-behind without behaviour of its own; the constructor just builds the popup from its XAML
 * markup.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views.ResultView
{
    /// <summary>
    ///     Interaction logic for ContextCommandsPopupView.xaml
    /// </summary>
    public partial class ContextCommandsPopupView : UserControl
    {
        public ContextCommandsPopupView()
        {
            InitializeComponent();
        }
    }
}
