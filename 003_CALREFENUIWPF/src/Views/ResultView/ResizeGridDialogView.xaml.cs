/*
 * Code-behind for the grid resize dialog, a MessageDialogView; it only loads its markup.
 */
using CALREFEN.UI.WPF.Controls;

namespace CALREFEN.UI.WPF.Views.ResultView;

public partial class ResizeGridDialogView : MessageDialogView
{
    public ResizeGridDialogView()
    {
        InitializeComponent();
    }
}
