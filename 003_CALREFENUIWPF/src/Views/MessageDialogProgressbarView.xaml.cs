/*
 * Code-behind whose constructor only loads the control's XAML through InitializeComponent.
 */
using System.Windows.Controls;

namespace CALREFEN.UI.WPF.Views
{
    public partial class MessageDialogProgressbarView : UserControl
    {
        public MessageDialogProgressbarView()
        {
            InitializeComponent();
        }
    }
}
