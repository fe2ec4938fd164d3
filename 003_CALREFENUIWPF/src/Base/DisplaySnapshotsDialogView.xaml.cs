/*
 * Code-behind for a message-dialog view whose only logic is loading its XAML-defined components.
 */
using System.Windows.Controls;
using CALREFEN.UI.WPF.ViewModels;
using CALREFEN.UI.WPF.Views;

namespace CALREFEN.UI.WPF.Base
{
    public partial class DisplaySnapshotsDialogView : MessageDialogView
    {
        public DisplaySnapshotsDialogView()
        {
            InitializeComponent();
        }
    }
}
